/*
 * xUnit tests that run the client as a separate mono process from a new temporary folder. The
 * constructor copies the OCR service and every dll and FenleVia.exe* file from the test output
 * into that folder. Each test then writes config.json, may serve a folder with python3 on port
 * 18080, and checks files, ports and the exit code. Dispose kills the server and every process
 * whose command line contains the folder path, then deletes the folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace Tests
{
    /// <summary>
    /// FenleVia.exe started as a user starts it, in a folder of its own with config.json, OCR/ and the
    /// server's static files served by python3 -m http.server.
    /// </summary>
    public class ClientStartTests : IDisposable
    {
        static readonly string bin = AppDomain.CurrentDomain.BaseDirectory;
        static readonly string serverFiles = Path.GetFullPath(Path.Combine(bin, "..", "..", "..", "..", "stubs", "server"));
        readonly string app = Path.Combine(Path.GetTempPath(), "fenlevia-" + Guid.NewGuid().ToString("N"));
        Process server;

        public ClientStartTests()
        {
            OcrServiceTests.CopyService(Path.Combine(app, "OCR"));
            foreach (var f in Directory.GetFiles(bin))
            {
                var name = Path.GetFileName(f);
                // StartsWith also picks up files such as FenleVia.exe.config that sit next to the
                // executable.
                if (name.EndsWith(".dll") || name.StartsWith("FenleVia.exe"))
                    File.Copy(f, Path.Combine(app, name));
            }
        }

        void Serve(string folder)
        {
            server = Process.Start(new ProcessStartInfo("python3", $"-m http.server 18080 --bind 127.0.0.1 --directory {folder}")
                { UseShellExecute = false, RedirectStandardError = true });
            Assert.True(WaitForPort(18080));
        }

        Process StartClient() => Process.Start(new ProcessStartInfo("mono", Path.Combine(app, "FenleVia.exe"))
            { UseShellExecute = false, WorkingDirectory = app });

        int RunClient(string config)
        {
            File.WriteAllText(Path.Combine(app, "config.json"), config);
            using var client = StartClient();
            // Allows sixty seconds for the client to exit on its own; if it is still running, the
            // assertion fails.
            Assert.True(client.WaitForExit(60000));
            return client.ExitCode;
        }

        internal static bool WaitForPort(int port)
        {
            // 100 tries 100 ms apart give roughly ten seconds, plus connect time, before it
            // returns false.
            for (int i = 0; i < 100; i++)
            {
                try { new TcpClient("localhost", port).Close(); return true; } catch (SocketException) { Thread.Sleep(100); }
            }
            return false;
        }

        public void Dispose()
        {
            server?.Kill();
            // The OCR service outlives the client here: the job object that ends it is Windows-only.
            Process.Start("pkill", "-f " + app).WaitForExit();
            Directory.Delete(app, true);
        }

        [Fact]
        public void StartUpFetchesTheDriverAndStartsTheOcrService()
        {
            Serve(serverFiles);
            RunClient("{ \"ServerUrl\": \"http://localhost:18080/\", \"Provider\": \"js\", \"OCR\": \"1\" }");
            Assert.Equal(File.ReadAllText(Path.Combine(serverFiles, "driver", "pacs-provider.js")),
                File.ReadAllText(Path.Combine(app, "pacs-provider.js")));
            Assert.Equal(40, Directory.GetFiles(Path.Combine(app, "destImg"), "d*.png").Length);
            // 18668 is the port the OCR service listens on, which the update test also relies on.
            Assert.True(WaitForPort(18668));
            // Every step ran up to the main window, which needs WPF.
            Assert.Contains("PresentationFramework", File.ReadAllText(Path.Combine(app, "log.txt")));
        }

        [Fact]
        public void NewerVersionIsDownloadedUnpackedAndStarted()
        {
            var site = Path.Combine(app, "site");
            Directory.CreateDirectory(Path.Combine(site, "version"));
            File.WriteAllText(Path.Combine(site, "version", "ver.json"), "{ \"Ver\": \"9.0.0.0\", \"FileUrl\": \"update.zip\" }");
            using (var zip = ZipFile.Open(Path.Combine(site, "version", "update.zip"), ZipArchiveMode.Create))
            {
                // The OCR service stands in for update.exe: that it listens shows that it was started.
                foreach (var f in Directory.GetFiles(Path.Combine(app, "OCR")))
                    zip.CreateEntryFromFile(f, f.EndsWith("DaltaVel.exe") ? "update.exe" : Path.GetFileName(f));
            }
            Serve(site);
            FenleVia.AppContext.ServerUrl = "http://localhost:18080/";
            Assert.True(FenleVia.AutoUpdate.CheckVersion());

            // Exit code 0, update.exe under Update, the service listening and no log.txt together
            // show that the client ran the update without going through start-up.
            Assert.Equal(0, RunClient("{ \"ServerUrl\": \"http://localhost:18080/\" }"));
            Assert.True(File.Exists(Path.Combine(app, "Update", "update.exe")));
            Assert.True(WaitForPort(18668));
            Assert.False(File.Exists(Path.Combine(app, "log.txt")));
        }

        [Fact]
        public void MissingConfigShowsItsMessageAndExits()
        {
            // No config.json is written, so the client starts without one.
            using var client = StartClient();
            // The message waits for the user.
            Assert.False(client.WaitForExit(4000));
            // Each round waits up to a second for exit. Then xdotool finds a visible window named
            // exactly OK and clicks at 20,10 inside it.
            for (int i = 0; i < 20 && !client.WaitForExit(1000); i++)
                Screen.Xdotool("search --onlyvisible --name ^OK$ mousemove --window %1 20 10 click 1");
            Assert.True(client.HasExited);
            Assert.Equal(0, client.ExitCode);
        }
    }
}
