using System;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

/// <summary>
/// Formatting helpers for device model labels.
/// </summary>
public static class ValdevikModelDisplayFix
{
    /// <summary>
    /// Builds display text from a data row (must expose Type and optionally project).
    /// </summary>
    public static string Format(JObject row, Assembly assembly)
    {
        var proj = ((string)row["project"] ?? "").Trim().ToLowerInvariant();
        var raw = ((string)row["Type"] ?? "").Trim();

        using (var s = assembly.GetManifestResourceStream("ValdevikModelLabels"))
        {
            if (s != null)
            {
                using (var sr = new StreamReader(s))
                {
                    var labels = JObject.Parse(sr.ReadToEnd());
                    var hit = (string)labels[raw];
                    // A blank entry or one holding empty parentheses counts as no override, so the
                    // label is derived instead.
                    if (!string.IsNullOrWhiteSpace(hit) &&
                        !Regex.IsMatch(hit, @"\(\s*\)"))
                        return hit;
                }
            }
        }

        if (proj.Length == 0)
        {
            // With no project in the row, the first parenthesised token starting with a letter
            // becomes the project code.
            var projectMatch = Regex.Match(raw, @"\((?<code>[a-z][a-z0-9_-]*)\)", RegexOptions.IgnoreCase);
            if (projectMatch.Success)
                proj = projectMatch.Groups["code"].Value.ToLowerInvariant();
        }

        // Only text before the first "||" forms the name, but the suffix checks below still scan
        // the whole raw string.
        var name = raw.Split(new[] { "||" }, StringSplitOptions.None)[0].Trim();
        var os = Regex.Match(raw, @"OS\s*\d+(?:\.\d+)*", RegexOptions.IgnoreCase);

        if (proj.Length > 0)
        {
            name = Regex.Replace(name, @"\(\s*" + Regex.Escape(proj) + @"\s*\)", "", RegexOptions.IgnoreCase);
            name = Regex.Replace(name, @"\b" + Regex.Escape(proj) + @"\b", "", RegexOptions.IgnoreCase);
        }
        name = Regex.Replace(name, @"\b(?:OS\s*\d+(?:\.\d+)*|V2|NEW|LATEST|OLD|ENG DA)\b", "", RegexOptions.IgnoreCase);
        name = Regex.Replace(name, @"\(\s*\)", "");
        name = Regex.Replace(name, @"\s+", " ").Trim().ToUpperInvariant();

        if (proj == "klimt")
            name = "XIAOMI 15T PRO";

        var suf = "";
        // Suffixes are exclusive, in this order: OLD, V2/NEW, ENG, OS. ENG matches anywhere in the
        // text, not only as a whole word.
        if (Regex.IsMatch(raw, @"\bOLD\b", RegexOptions.IgnoreCase))
            suf = " OLD";
        else if (Regex.IsMatch(raw, @"\b(?:V2|NEW)\b", RegexOptions.IgnoreCase))
        {
            suf = " — V2" + (proj == "klimt" || proj == "goya" ? " DUAL AUTH" : "");
            if (os.Success)
                suf += " LATEST VERSION";
        }
        else if (raw.IndexOf("ENG", StringComparison.OrdinalIgnoreCase) >= 0)
            suf = " — ENG DA";
        else if (os.Success)
            suf = " " + Regex.Replace(os.Value, @"\s+", "").ToUpperInvariant();

        // For example, "Phone X (abc) OS 2.0" with no project gives "PHONE X (abc) OS2.0".
        return name + (proj.Length > 0 ? " (" + proj + ")" : "") + suf;
    }
}
