// Stand-in only (no SDK counterpart): the newsletter list server (Mailchimp's API at api.mailchimp.com), in process, in place of the outside server.
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Mailchimp.Internal
{
    // The members of each list, as the posts to its members path (/3.0/lists/{list_id}/members) add them.
    public static class MailchimpServer
    {
        public const string Host = "api.mailchimp.com";

        public static Dictionary<string, List<JObject>> Lists = new Dictionary<string, List<JObject>>();

        // Records the posted member and answers 200; an address already on the list is refused with 400 ("Member Exists").
        public static int Post(string path, string json)
        {
            JObject member = JObject.Parse(json);
            List<JObject> list;
            if (!Lists.TryGetValue(path, out list)) Lists[path] = list = new List<JObject>();
            if (list.Exists(m => string.Equals((string)m["email_address"], (string)member["email_address"], StringComparison.OrdinalIgnoreCase))) return 400;
            list.Add(member);
            return 200;
        }
    }
}
