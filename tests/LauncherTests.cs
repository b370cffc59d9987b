using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using Xunit;

public class LauncherTests
{
    static readonly string Launcher = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "VALDEVIK TOOL NEW.exe");
    // Each manifest line as { hash, relative path }.
    static readonly string[][] Manifest;
    static readonly string Hash20;

    static LauncherTests()
    {
        using (var reader = new StreamReader(Assembly.LoadFile(Launcher).GetManifestResourceStream("manifest.txt")))
        {
            string text = reader.ReadToEnd();
            Manifest = text.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries).Select(line => line.TrimEnd('\r').Split('\t')).ToArray();
            Hash20 = Sha(Encoding.UTF8.GetBytes(text)).Substring(0, 20);
        }
    }

    static string Sha(byte[] bytes)
    {
        using (SHA256 sha = SHA256.Create())
            return BitConverter.ToString(sha.ComputeHash(bytes)).Replace("-", "").ToLowerInvariant();
    }

    static string NewData() => Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
    static string RootOf(string data) => Path.Combine(data, "VALDEVIK", "ToolNew", Hash20);
    static string FirstFile(string data) => Path.Combine(RootOf(data), Manifest[0][1]);

    // Runs the launcher under Mono with LocalApplicationData in the given folder; returns what it printed.
    static string Run(string data, string args, int expectedExitCode)
    {
        var info = new ProcessStartInfo("mono", "\"" + Launcher + "\" " + args) { UseShellExecute = false, RedirectStandardOutput = true };
        info.EnvironmentVariables["XDG_DATA_HOME"] = data;
        using (Process process = Process.Start(info))
        {
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            Assert.Equal(expectedExitCode, process.ExitCode);
            return output;
        }
    }

    static void AssertUnpacked(string root)
    {
        foreach (string[] line in Manifest)
            Assert.Equal(line[0], Sha(File.ReadAllBytes(Path.Combine(root, line[1]))));
    }

    [Fact]
    public void VerifyPackageUnpacksAndReplacesChangedFiles()
    {
        string data = NewData();
        Run(data, "--verify-package", 0);
        AssertUnpacked(RootOf(data));
        File.WriteAllText(FirstFile(data), "changed");
        Run(data, "--verify-package", 0);
        AssertUnpacked(RootOf(data));
    }

    [Fact]
    public void StartRunsTheToolInTheUnpackedFolder()
    {
        string data = NewData(), root = RootOf(data);
        string output = Run(data, "", 0);
        AssertUnpacked(root);
        Assert.Equal(root, output.Trim());
        foreach (string directory in new[] { "tmp", "data", "log", "Logs", "restore", "VALDEVIK LOADER/data" })
            Assert.True(Directory.Exists(Path.Combine(root, directory)), directory);
    }

    [Fact]
    public void VerifyFailureExitsOne()
    {
        string data = NewData();
        Directory.CreateDirectory(FirstFile(data));
        Run(data, "--verify-package", 1);
    }
}
