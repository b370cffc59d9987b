using System;
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json.Linq;

// For service id 8, forces projectname and platformname to "none" in filter data.
public static class ValdevikService8Fields
{
    // Normalize a parsed key/value dictionary (e.g. FilterDataElement set).
    public static IDictionary<string, string> Normalize(IDictionary<string, string> fields)
    {
        string sid;
        if (fields != null && fields.TryGetValue("serviceid", out sid) && sid == "8")
        {
            // Copies so the caller's dictionary stays untouched; the copy uses the default key
            // comparer.
            var copy = new Dictionary<string, string>(fields);
            copy["projectname"] = "none";
            copy["platformname"] = "none";
            return copy;
        }
        return fields;
    }

    // Normalize a Base64-encoded JSON envelope (FilterData.Filter).
    public static string NormalizeEnvelope(string envelope)
    {
        string json = Encoding.UTF8.GetString(Convert.FromBase64String(envelope));
        var obj = JObject.Parse(json);
        // A missing serviceid casts to null and returns the envelope unchanged; a numeric 8 also
        // reads as "8".
        if ((string)obj["serviceid"] != "8") return envelope;
        obj["projectname"] = "none";
        obj["platformname"] = "none";
        return Convert.ToBase64String(Encoding.UTF8.GetBytes(obj.ToString(Newtonsoft.Json.Formatting.None)));
    }
}
