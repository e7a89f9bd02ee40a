/*
 * End-to-end tests that run the built LanriNex program as a separate dotnet process and check its
 * console output and the files it leaves. Serve hosts a zip, or a 404 when given null, on a local
 * port. Zip builds that archive in memory. Ini writes a config that points the program at the URL
 * and at the work folder's dest directory. Each test starts the server before RunProgram, because
 * the program downloads while it runs.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace LanriNex.Tests
{
    public class UpdateTests
    {
        /// <summary>
        /// xUnit creates a new class instance for every test, so this initializer gives each test
        /// its own temp folder.
        /// </summary>
        private readonly string work = Directory.CreateTempSubdirectory("lanrinex").FullName;

        // Copies the built program into a fresh folder, as its users install it, and runs it there.
        private string RunProgram(string ini)
        {
            var programDir = Directory.CreateDirectory(Path.Combine(work, "program")).FullName;
            foreach (var name in new[] { "LanriNex.dll", "LanriNex.runtimeconfig.json" })
                File.Copy(Path.Combine(AppContext.BaseDirectory, name), Path.Combine(programDir, name));
            if (ini != null)
                File.WriteAllText(Path.Combine(programDir, "LanriNex.ini"), ini);

            var start = new ProcessStartInfo("dotnet", "LanriNex.dll")
            {
                WorkingDirectory = programDir,
                RedirectStandardInput = true,
                RedirectStandardOutput = true
            };
            using var program = Process.Start(start);
            // Closing input means any read the program makes from the console hits end of stream
            // rather than waiting.
            program.StandardInput.Close();
            var output = program.StandardOutput.ReadToEnd();
            program.WaitForExit();
            return output;
        }

        // Serves one answer on a free 127.0.0.1 port and returns the URL of update.zip there.
        private static string Serve(byte[] zip)
        {
            // Binding port 0 makes the OS choose a free port; its number is read and the listener
            // stopped so HttpListener can take it.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            listener.Start();
            // Only one request is ever accepted, which is all a single program run needs.
            listener.BeginGetContext(result =>
            {
                var response = listener.EndGetContext(result).Response;
                if (zip == null)
                    response.StatusCode = 404;
                else
                    response.OutputStream.Write(zip);
                response.Close();
            }, null);
            return $"http://127.0.0.1:{port}/update.zip";
        }

        private static byte[] Zip(params (string Name, string Text)[] entries)
        {
            var buffer = new MemoryStream();
            // The archive is disposed before ToArray because its central directory is only written
            // on dispose.
            using (var archive = new ZipArchive(buffer, ZipArchiveMode.Create))
                foreach (var (name, text) in entries)
                    using (var writer = new StreamWriter(archive.CreateEntry(name).Open()))
                        writer.Write(text);
            return buffer.ToArray();
        }

        /// <summary>
        /// OTHER comes first with its own REMOTEFILENAME, so only a read of the DEFAULT section
        /// reaches the served URL; the spaces around = in DESTINATIONFOLDER check that key and
        /// value are trimmed.
        /// </summary>
        private string Ini(string url) =>
            $"[OTHER]\nREMOTEFILENAME=http://127.0.0.1:1/other.zip\n\n[DEFAULT]\nREMOTEFILENAME={url}\n" +
            $"DESTINATIONFOLDER = {Path.Combine(work, "dest")}\nDESTINATIONFILENAME={Path.Combine(work, "update.zip")}\n";

        [Fact]
        public void UpdateExtractsOverOldFilesAndClosesBelsania()
        {
            var dest = Directory.CreateDirectory(Path.Combine(work, "dest")).FullName;
            File.WriteAllText(Path.Combine(dest, "readme.txt"), "old");
            var standIn = Path.Combine(dest, "BelsaniaHR");
            File.Copy("/bin/sleep", standIn);
            // This sleep copy runs for 60 seconds inside dest under the name BelsaniaHR, which the
            // zip also contains; the test expects it to exit within a second and its file to hold
            // v2.
            using var belsania = Process.Start(standIn, "60");
            var url = Serve(Zip(("readme.txt", "new"), ("data/version.txt", "2"), ("BelsaniaHR", "v2")));

            var output = RunProgram(Ini(url));

            Assert.Contains("Update successful", output);
            Assert.Equal("new", File.ReadAllText(Path.Combine(dest, "readme.txt")));
            Assert.Equal("2", File.ReadAllText(Path.Combine(dest, "data", "version.txt")));
            Assert.True(belsania.WaitForExit(1000));
            Assert.Equal("v2", File.ReadAllText(standIn));
        }

        [Fact]
        public void MissingIniIsReported()
        {
            Assert.Contains("Please make sure LanriNex.INI file is located in the program folder", RunProgram(null));
        }

        [Fact]
        public void FailedDownloadExtractsNothing()
        {
            var output = RunProgram(Ini(Serve(null)));

            Assert.Contains("Update Failed:", output);
            // Nothing may appear in dest when the server answers 404.
            Assert.Empty(Directory.GetFileSystemEntries(Path.Combine(work, "dest")));
        }
    }
}
