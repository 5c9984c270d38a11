/*
 * Holds a subscriber payload for Mailchimp. The field names match that API's member keys, status
 * defaults to subscribed, and the player's name goes into the FNAME merge field.
 */
using System;


[Serializable]
public class MailchimpData
{
    public string email_address;
    public string language;
    public MailchimpMergeFields merge_fields;
    public string status = "subscribed";

    public MailchimpData(string email, string playerName, string languageCode)
    {
        email_address = email;
        merge_fields = new MailchimpMergeFields(playerName);
        language = languageCode;
    }
}

[Serializable]
public class MailchimpMergeFields
{
    public string FNAME;

    public MailchimpMergeFields(string playerName)
    {
        FNAME = playerName;
    }
}
