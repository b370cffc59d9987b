using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

/// <summary>Helpers that prepare a Qualcomm firmware folder for EDL flashing.</summary>
public static class LorvaTec
{
    /// <summary>Select the folder that contains the flash descriptors.</summary>
    public static string PreviewRoot(string root)
    {
        if (string.IsNullOrWhiteSpace(root)) return root;
        string nested = Path.Combine(root, "images");
        // The images subfolder wins whenever it exists, even if root holds descriptors too.
        return Directory.Exists(nested) ? nested : root;
    }

    /// <summary>Return the rawprogram files, without blank or wipe files, sorted by name.</summary>
    public static string[] RawPrograms(string root, string pattern, SearchOption ignored)
    {
        return Directory.GetFiles(root, pattern, SearchOption.TopDirectoryOnly)
            .Where(path => {
                string name = Path.GetFileName(path);
                // Substring match ignoring case, so a name containing "blank" or "wipe" anywhere
                // is dropped.
                return name.IndexOf("blank", StringComparison.OrdinalIgnoreCase) < 0 &&
                       name.IndexOf("wipe", StringComparison.OrdinalIgnoreCase) < 0;
            })
            .OrderBy(path => path, StringComparer.OrdinalIgnoreCase)
            .ToArray();
    }

    static IEnumerable<XElement> Entries(string file)
    {
        // With DTDs prohibited, a file containing a DOCTYPE throws XmlException.
        var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
        using (var reader = XmlReader.Create(file, settings))
            return XDocument.Load(reader).Descendants("program").ToArray();
    }

    static string Key(XElement e)
    {
        // Example: partition 0, label boot_a, sector 1024 gives "0|boot_a|1024". Selected keys
        // must use this format.
        return ((string)e.Attribute("physical_partition_number") ?? "") + "|" +
               ((string)e.Attribute("label") ?? "") + "|" +
               ((string)e.Attribute("start_sector") ?? "");
    }

    public static void ValidateUnique(string root, HashSet<string> selected)
    {
        // An empty selection skips every check.
        if (selected == null || selected.Count == 0) return;
        var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (string file in RawPrograms(root, "rawprogram*.xml", SearchOption.TopDirectoryOnly))
        foreach (XElement e in Entries(file))
        {
            string key = Key(e);
            // Contains runs before Add, so repeats of unselected entries are ignored and only a
            // second occurrence of a selected key throws.
            if (selected.Contains(key) && !seen.Add(key))
                throw new InvalidDataException("A selected partition appears more than once in firmware rawprogram files. Select a firmware folder with unambiguous rawprogram entries.");
        }
        // The returned list is discarded; the call only throws if patch files sit in more than one
        // location.
        if (selected.Any(key => key.IndexOf("gpt", StringComparison.OrdinalIgnoreCase) >= 0))
            SelectedPatches(root, "patch*.xml", SearchOption.TopDirectoryOnly, selected);
    }

    /// <summary>Return the LUN-local patch files for the selected partitions.</summary>
    public static string[] SelectedPatches(string root, string pattern, SearchOption ignored, HashSet<string> selected)
    {
        root = Path.GetFullPath(root);
        // Trailing separators are trimmed so root compares equal to the folder names taken from
        // file paths below. A drive root keeps its separator.
        if (root.Length > Path.GetPathRoot(root).Length)
            root = root.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
        // Patch files live in the same folder as the rawprogram entries that select them.
        var lunDirs = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (string file in RawPrograms(root, "rawprogram*.xml", SearchOption.TopDirectoryOnly))
            if (Entries(file).Any(e => selected.Contains(Key(e)) &&
                ((string)e.Attribute("label") ?? "").IndexOf("gpt", StringComparison.OrdinalIgnoreCase) >= 0))
                lunDirs.Add(Path.GetDirectoryName(file));

        var files = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (string dir in lunDirs)
            foreach (string f in Directory.GetFiles(dir, pattern, SearchOption.TopDirectoryOnly))
                files.Add(f);
        // Do not accept a second location silently.
        if (!lunDirs.Contains(root))
        {
            string[] direct = Directory.GetFiles(root, pattern, SearchOption.TopDirectoryOnly);
            // Only both locations being non-empty counts as ambiguous; either one alone is
            // accepted.
            if (direct.Length > 0 && files.Count > 0)
                throw new InvalidDataException("Patch files exist in multiple possible locations. Select the intended firmware images folder.");
            foreach (string f in direct)
                files.Add(f);
        }
        return files.OrderBy(path => path, StringComparer.OrdinalIgnoreCase).ToArray();
    }
}
