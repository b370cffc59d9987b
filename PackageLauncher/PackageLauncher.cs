/*
 * Unpacks an embedded zip payload into a per-user folder named by a hash of an embedded manifest,
 * then runs the extracted program and returns its exit code. Each manifest line gives a file's
 * SHA-256 and its path. Files that already match are left alone; the others are copied from the
 * zip, checked and moved into place. A named mutex keyed by the same hash keeps processes from
 * extracting at the same time, and the program is launched only after that mutex is released.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Windows.Forms;

static class PackageLauncher {
    /// <summary>
    /// Returns the SHA-256 of the stream's remaining bytes as 64 lowercase hex digits with no
    /// dashes, the form the manifest hashes are compared against.
    /// </summary>
    private static string Hash(Stream input) {
        using (SHA256 sha = SHA256.Create()) {
            return BitConverter.ToString(sha.ComputeHash(input)).Replace("-", "").ToLowerInvariant();
        }
    }

    [STAThread]
    private static int Main(string[] args) {
        try {
            Assembly assembly = Assembly.GetExecutingAssembly();
            string manifestText;
            using (StreamReader reader = new StreamReader(assembly.GetManifestResourceStream("manifest.txt")))
                manifestText = reader.ReadToEnd();

            // Only the first 20 hex digits are kept, so a changed manifest gives a new folder and
            // mutex name and packages don't share files.
            string manifestHash;
            using (MemoryStream bytes = new MemoryStream(Encoding.UTF8.GetBytes(manifestText)))
                manifestHash = Hash(bytes).Substring(0, 20);

            string applicationRoot = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "VALDEVIK", "ToolNew", manifestHash);
            using (Mutex mutex = new Mutex(false, "VALDEVIK_NEW_PACKAGE_" + manifestHash)) {
                try {
                    // Waits up to two minutes. An abandoned mutex is still acquired by this
                    // thread, so extraction goes on and the finally releases it.
                    if (!mutex.WaitOne(120000)) throw new IOException("Another copy is preparing the application. Please try again.");
                } catch (AbandonedMutexException) {}
                try {
                    Directory.CreateDirectory(applicationRoot);
                    using (Stream payloadStream = assembly.GetManifestResourceStream("payload.zip"))
                    using (ZipArchive archive = new ZipArchive(payloadStream, ZipArchiveMode.Read)) {
                        // Each nonempty line is "hash<TAB>zip path" with forward slashes, and a
                        // trailing carriage return is trimmed. A line with no tab fails on
                        // parts[1] and ends up in the outer catch.
                        string[] entries = manifestText.Split(new char[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
                        for (int i = 0; i < entries.Length; i++) {
                            string[] parts = entries[i].TrimEnd('\r').Split('\t');
                            string expectedHash = parts[0];
                            string relativePath = parts[1].Replace('/', Path.DirectorySeparatorChar);
                            string destination = Path.GetFullPath(Path.Combine(applicationRoot, relativePath));
                            // The resolved path must lie below the application root, so an entry
                            // that resolves outside it, for example through "..", is rejected.
                            if (!destination.StartsWith(applicationRoot + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase)) throw new IOException("Invalid package path.");

                            bool current = false;
                            if (File.Exists(destination)) {
                                using (FileStream fs = File.OpenRead(destination))
                                    current = Hash(fs) == expectedHash;
                            }
                            if (current) continue;

                            Directory.CreateDirectory(Path.GetDirectoryName(destination));
                            ZipArchiveEntry entry = archive.GetEntry(parts[1]);
                            if (entry == null) throw new IOException("Missing package file: " + parts[1]);
                            // Writing to a side file and hashing it before the move means a partly
                            // written or mismatched file never replaces the destination.
                            string temp = destination + ".extracting";
                            using (Stream input = entry.Open()) using (FileStream output = File.Create(temp))
                                input.CopyTo(output);
                            using (FileStream check = File.OpenRead(temp))
                                if (Hash(check) != expectedHash) throw new IOException("Package integrity check failed: " + parts[1]);
                            if (File.Exists(destination)) File.Delete(destination);
                            File.Move(temp, destination);
                        }
                    }
                } finally {
                    mutex.ReleaseMutex();
                }
            }

            // This switch stops after extraction without launching anything, returning 0.
            if (args.Length > 0 && args[0] == "--verify-package") return 0;
            ProcessStartInfo startInfo = new ProcessStartInfo(Path.Combine(applicationRoot, "VALDEVIK TOOL.exe")) {
                WorkingDirectory = applicationRoot, UseShellExecute = true
            };
            // These folders are created on every launch, outside the mutex.
            foreach (string directory in new string[] { "tmp", "data", "log", "Logs", "restore", "VALDEVIK LOADER/data" })
                Directory.CreateDirectory(Path.Combine(applicationRoot, directory));
            using (Process process = Process.Start(startInfo)) { process.WaitForExit(); return process.ExitCode; }
        } catch (Exception ex) {
            // The error dialog appears only when no arguments were given; any failure returns 1.
            if (args.Length == 0) MessageBox.Show(ex.Message, "VALDEVIK TOOL NEW", MessageBoxButtons.OK, MessageBoxIcon.Error);
            return 1;
        }
    }
}
