/*
 * Holds one inbox message with its text and title in seven languages, its creation and expiry
 * times as millisecond offsets and a read flag. It can be built from a NewsPieceData, whose dates
 * are turned into those offsets; it converts the creation time back to local time and checks
 * whether a given server time falls inside the message's window.
 */
using System;
using UnityEngine;

[Serializable]

public class InboxMessageData
{
    public InboxMessageOrigin origin;
    public string id;
    public string messageEN;
    public string messageES;
    public string messageFR;
    public string messageDE;
    public string messagePT;
    public string messageRU;
    public string messageIT;

    public string titleEN;
    public string titleES;
    public string titleFR;
    public string titleDE;
    public string titlePT;
    public string titleRU;
    public string titleIT;

    /// <summary>
    /// Both are milliseconds counted from SupportMethods.GetUtcOriginDate(), the same base
    /// GetCreatedTimeLocal adds back.
    /// </summary>
    public long createdDate;
    public long expireDate;
    public int neededLevel;
    public bool alreadyRead;
    
    public InboxMessageData()
    {
        // do nothing
    }
    
    public InboxMessageData(NewsPieceData newsPieceData)
    {
        origin = InboxMessageOrigin.News;
        
        id = newsPieceData.MessageId;
        messageEN = newsPieceData.En;
        messageES = newsPieceData.Es;
        messageFR = newsPieceData.Fr;
        messageDE  = newsPieceData.De;
        messagePT = newsPieceData.Pt;
        messageRU = newsPieceData.Ru;
        messageIT = newsPieceData.It;
        
        // Only the English title is turned from null into an empty string; the other titles keep
        // whatever the news piece holds.
        titleEN = String.IsNullOrEmpty(newsPieceData.TitleEn)? String.Empty: newsPieceData.TitleEn;
        titleES = newsPieceData.TitleEs;
        titleFR = newsPieceData.TitleFr;
        titleDE = newsPieceData.TitleDe;
        titlePT = newsPieceData.TitlePt;
        titleRU = newsPieceData.TitleRu;
        titleIT = newsPieceData.TitleIt;
        
        DateTime auxCreatedDateTime = newsPieceData.StartDate.GetNormalDate();
        // A start date one day after the origin date gives 86,400,000 ms.
        TimeSpan createdTimeStamp = (auxCreatedDateTime - SupportMethods.GetUtcOriginDate());
        createdDate = (long) createdTimeStamp.TotalMilliseconds;

        DateTime auxExpireDateTime = newsPieceData.EndDate.GetNormalDate();
        TimeSpan expireTimeStamp = (auxExpireDateTime - SupportMethods.GetUtcOriginDate());
        expireDate = (long) expireTimeStamp.TotalMilliseconds;
        
        neededLevel = newsPieceData.lvl;
        alreadyRead = false;
    }

    public DateTime GetCreatedTimeLocal()
    {
        return SupportMethods.GetUtcOriginDate().AddMilliseconds(createdDate).ToLocalTime();
    }

    /// <summary>
    /// Both bounds are strict: a server time exactly equal to createdDate or expireDate returns
    /// false.
    /// </summary>
    public bool IsShowTime(long currentServerTime)
    {
        return createdDate < currentServerTime && expireDate > currentServerTime;
    }
}
