using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using Newtonsoft.Json.Linq;
using Xunit;

public class BlobFormatTests
{
    static string B64(string text) => Convert.ToBase64String(Encoding.UTF8.GetBytes(text));
    static string Envelope(string token) => new JObject { ["productName"] = "P", ["token"] = token }.ToString(Newtonsoft.Json.Formatting.None);

    [Fact]
    public void ServiceTwoUnwrapsBase64TokenAndOtherServicesPassThrough()
    {
        string blob = B64(Envelope(B64(Envelope("abc"))));
        Assert.Equal(B64(Envelope("abc")), ValdevikBlobFormat.NormalizeForService("2", blob));
        Assert.Same(blob, ValdevikBlobFormat.NormalizeForService("3", blob));
    }

    [Fact]
    public void EmbeddedJsonUnwrapsNonEnvelopePassesAndDeepNestingThrows()
    {
        Assert.Equal(B64(Envelope("abc")), ValdevikBlobFormat.NormalizeForService("4", B64(Envelope(Envelope("abc")))));
        string plain = B64("{\"a\":1}");
        Assert.Same(plain, ValdevikBlobFormat.NormalizeBase64(plain));
        Assert.Equal("not json", ValdevikBlobFormat.NormalizeJson("not json"));
        string deep = "x";
        for (int i = 0; i < 5; i++) deep = Envelope(B64(deep));
        Assert.Throws<InvalidOperationException>(() => ValdevikBlobFormat.NormalizeJson(deep));
    }
}

public class ModelLabelTests
{
    static string Label(string row) => ValdevikModelDisplayFix.Format(JObject.Parse(row), typeof(ModelLabelTests).Assembly);

    [Fact]
    public void FormatTakesProjectFromParenthesesAndAddsOsSuffix()
    {
        Assert.Equal("PHONE X (abc) OS2.0", Label("{\"Type\":\"Phone X (abc) OS 2.0\"}"));
    }

    [Fact]
    public void SuffixesFollowTheirOrder()
    {
        Assert.Equal("REDMI NOTE ENG OLD", Label("{\"Type\":\"Redmi Note OLD V2 ENG\"}"));
        Assert.Equal("XIAOMI 15T PRO (klimt) — V2 DUAL AUTH LATEST VERSION", Label("{\"Type\":\"Klimt NEW OS 2\",\"project\":\"klimt\"}"));
        Assert.Equal("PHONE ENGINEER — ENG DA", Label("{\"Type\":\"Phone ENGINEER OS 3\"}"));
    }

    [Fact]
    public void ResourceOverridesUnlessBlankOrEmptyParentheses()
    {
        Assert.Equal("CUSTOM LABEL", Label("{\"Type\":\"Custom Type\"}"));
        Assert.Equal("BLANK TYPE (x)", Label("{\"Type\":\"Blank Type (x)\"}"));
        Assert.Equal("EMPTY TYPE (y)", Label("{\"Type\":\"Empty Type (y)\"}"));
    }
}

public class FirmwareFolderTests
{
    const string Gpt = "<data><program physical_partition_number=\"0\" label=\"PrimaryGPT\" start_sector=\"0\"/></data>";
    static readonly HashSet<string> GptKey = new HashSet<string> { "0|PrimaryGPT|0" };

    static string Folder(params string[] namesAndTexts)
    {
        string root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        for (int i = 0; i < namesAndTexts.Length; i += 2)
        {
            string path = Path.Combine(root, namesAndTexts[i]);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, namesAndTexts[i + 1]);
        }
        return root;
    }

    [Fact]
    public void PreparesImagesFolderWithSortedRawProgramsAndSelectedPatches()
    {
        string root = Folder("rawprogram9.xml", Gpt, "images/rawprogram1.xml", "<data/>", "images/rawprogram0.xml", Gpt,
            "images/rawprogram0_BLANK_GPT.xml", Gpt, "images/Rawprogram_Wipe.xml", Gpt, "images/patch0.xml", "<patches/>");
        string images = LorvaTec.PreviewRoot(root);
        Assert.Equal(Path.Combine(root, "images"), images);
        LorvaTec.ValidateUnique(images, GptKey);
        Assert.Equal(new[] { Path.Combine(images, "rawprogram0.xml"), Path.Combine(images, "rawprogram1.xml") },
            LorvaTec.RawPrograms(images, "rawprogram*.xml", SearchOption.TopDirectoryOnly));
        Assert.Equal(new[] { Path.Combine(images, "patch0.xml") },
            LorvaTec.SelectedPatches(images, "patch*.xml", SearchOption.TopDirectoryOnly, GptKey));
    }

    [Fact]
    public void SelectedRepeatAndDoctypeThrow()
    {
        string root = Folder("rawprogram0.xml", Gpt, "rawprogram1.xml", Gpt);
        LorvaTec.ValidateUnique(root, new HashSet<string> { "1|other|5" });
        Assert.Throws<InvalidDataException>(() => LorvaTec.ValidateUnique(root, GptKey));
        string doctype = Folder("rawprogram0.xml", "<!DOCTYPE data []><data/>");
        Assert.Throws<XmlException>(() => LorvaTec.ValidateUnique(doctype, GptKey));
    }
}

public class Service8FieldsTests
{
    [Fact]
    public void NormalizeEnvelopeForcesNoneForServiceEight()
    {
        string envelope = Convert.ToBase64String(Encoding.UTF8.GetBytes("{\"serviceid\":8,\"projectname\":\"p\"}"));
        JObject json = JObject.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(ValdevikService8Fields.NormalizeEnvelope(envelope))));
        Assert.Equal("none", (string)json["projectname"]);
        Assert.Equal("none", (string)json["platformname"]);
        string other = Convert.ToBase64String(Encoding.UTF8.GetBytes("{\"serviceid\":\"7\",\"projectname\":\"p\"}"));
        Assert.Same(other, ValdevikService8Fields.NormalizeEnvelope(other));
    }

    [Fact]
    public void NormalizeCopiesTheDictionaryForServiceEightOnly()
    {
        var fields = new Dictionary<string, string> { ["serviceid"] = "8", ["projectname"] = "p" };
        IDictionary<string, string> result = ValdevikService8Fields.Normalize(fields);
        Assert.Equal("none", result["projectname"]);
        Assert.Equal("none", result["platformname"]);
        Assert.Equal("p", fields["projectname"]);
        var other = new Dictionary<string, string> { ["serviceid"] = "7" };
        Assert.Same(other, ValdevikService8Fields.Normalize(other));
    }
}
