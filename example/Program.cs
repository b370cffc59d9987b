using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using ValdevikAuthUi;

// Runs one job of the library on its arguments and prints what the library returns.
static class Program
{
    [STAThread]
    private static int Main(string[] args)
    {
        try
        {
            switch (args[0])
            {
                case "blob":
                    Console.WriteLine(ValdevikBlobFormat.NormalizeForService(args[1], args[2]));
                    break;
                case "service8":
                    Console.WriteLine(ValdevikService8Fields.NormalizeEnvelope(args[1]));
                    break;
                case "model":
                    Console.WriteLine(ValdevikModelDisplayFix.Format(JObject.Parse(args[1]), typeof(Program).Assembly));
                    break;
                case "firmware":
                    string root = LorvaTec.PreviewRoot(args[1]);
                    var keys = new HashSet<string>(args.Skip(2));
                    LorvaTec.ValidateUnique(root, keys);
                    Console.WriteLine("root: " + root);
                    foreach (string file in LorvaTec.RawPrograms(root, "rawprogram*.xml", SearchOption.TopDirectoryOnly))
                        Console.WriteLine("rawprogram: " + file);
                    foreach (string file in LorvaTec.SelectedPatches(root, "patch*.xml", SearchOption.TopDirectoryOnly, keys))
                        Console.WriteLine("patch: " + file);
                    break;
                case "dialog":
                    Console.WriteLine(ValdevikDialog.ShowWarning(null, args[1]));
                    break;
                default:
                    throw new ArgumentException("Unknown job: " + args[0]);
            }
            return 0;
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.Message);
            return 1;
        }
    }
}
