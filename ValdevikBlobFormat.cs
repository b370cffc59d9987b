using System;
using System.Text;
using Newtonsoft.Json.Linq;

public static class ValdevikBlobFormat
{
    private static JObject Envelope(string json)
    {
        try
        {
            JObject value = JObject.Parse(json);
            return value["productName"] != null && value["productName"].Type == JTokenType.String &&
                   !string.IsNullOrWhiteSpace((string)value["productName"]) &&
                   value["token"] != null && value["token"].Type == JTokenType.String &&
                   !string.IsNullOrWhiteSpace((string)value["token"]) ? value : null;
        }
        catch { return null; }
    }
    private static string Decode(string value)
    {
        // The throwing decoder makes invalid UTF-8 return null, like bad Base64.
        try { return new UTF8Encoding(false,true).GetString(Convert.FromBase64String(value)); }
        catch { return null; }
    }
    public static string NormalizeJson(string json)
    {
        if (string.IsNullOrWhiteSpace(json) || json.Length > 1048576) return json;
        string current=json;
        for (int depth=0;depth<4;depth++)
        {
            JObject value=Envelope(current);
            if (value==null) return current;
            string token=(string)value["token"];
            string nested=Decode(token);
            // A token that is not Base64 but starts like a JSON object is tried as a directly
            // embedded envelope.
            if (nested==null) nested=(token.TrimStart().StartsWith("{")?token:null);
            if (nested==null || Envelope(nested)==null) return current;
            current=nested;
        }
        // Reached only when four unwraps in a row each still yielded a valid envelope; deeper
        // nesting throws instead of passing through.
        throw new InvalidOperationException("The device token contains too many nested envelopes.");
    }
    public static string NormalizeBase64(string blob)
    {
        if (string.IsNullOrWhiteSpace(blob) || blob.Length > 1500000) return blob;
        string json=Decode(blob);
        if (json==null || Envelope(json)==null) return blob;
        string normalized=NormalizeJson(json);
        // An unchanged result returns the original blob, keeping its exact Base64 text.
        return normalized==json?blob:Convert.ToBase64String(Encoding.UTF8.GetBytes(normalized));
    }
    public static string NormalizeForService(string service,string blob)
    {
        return service=="2" || service=="4" ? NormalizeBase64(blob) : blob;
    }
}
