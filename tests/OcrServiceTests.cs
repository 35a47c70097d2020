/*
 * Runs the OCR service, a copy of DaltaVel.exe under mono, against a borderless window that shows
 * two known lines of text. It then checks the HTTP answers for a given rectangle, for positioned
 * blocks, for a region picked with the mouse, for the debug image and for the memory-limit exit.
 * Each test gets its own temp folder from the constructor, and Dispose stops the service and
 * deletes that folder. The assembly attribute turns off parallel test runs, so only one service
 * holds port 18668 and the shared screen at a time. The last test calls DaltaVel.OCR in-process,
 * with no service.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// The OCR service as the client starts it: OCR/DaltaVel.exe below a folder holding config.json,
    /// answering on localhost:18668/api/.
    /// </summary>
    public class OcrServiceTests : IDisposable
    {
        /// <summary>
        /// A GUID in "N" format gives 32 hex digits with no hyphens, a separate folder for each
        /// test instance.
        /// </summary>
        readonly string app = Path.Combine(Path.GetTempPath(), "ocr-" + Guid.NewGuid().ToString("N"));
        readonly string ocrDir;
        Process service;

        public OcrServiceTests()
        {
            // The service looks for config.json in the folder above OCR, which is where Start
            // writes it.
            ocrDir = Path.Combine(app, "OCR");
            CopyService(ocrDir);
            // Only the first call creates the window; later test instances reuse it.
            Screen.ShowText();
        }

        /// <summary>DaltaVel.exe with every library beside it, into ocrDir.</summary>
        internal static void CopyService(string ocrDir)
        {
            Directory.CreateDirectory(ocrDir);
            foreach (var f in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory))
            {
                // The StartsWith match also copies files named after the exe, such as a
                // DaltaVel.exe.config, along with every .dll.
                if (f.EndsWith(".dll") || Path.GetFileName(f).StartsWith("DaltaVel.exe"))
                    File.Copy(f, Path.Combine(ocrDir, Path.GetFileName(f)));
            }
        }

        void Start(string maxMem = "1.5")
        {
            // MaxMem is written as a JSON string in gigabytes; the default is "1.5".
            File.WriteAllText(Path.Combine(app, "config.json"), "{ \"MaxMem\": \"" + maxMem + "\" }");
            // With ocrDir as the working folder, files such as ocr.log, ocrPath.cfg and dimg.png
            // are expected there.
            service = Process.Start(new ProcessStartInfo("mono", Path.Combine(ocrDir, "DaltaVel.exe"))
                { UseShellExecute = false, WorkingDirectory = ocrDir });
            Assert.True(ClientStartTests.WaitForPort(18668), "the OCR service did not start");
        }

        static string Get(string query)
        {
            using var client = new HttpClient { Timeout = TimeSpan.FromSeconds(60) };
            // The 60-second timeout covers the calls that wait while a region is dragged on
            // screen; .Result blocks the test thread until the answer arrives.
            return client.GetStringAsync("http://localhost:18668/api/" + query).Result;
        }

        public void Dispose()
        {
            // Kill runs only on a live process, and WaitForExit makes sure the files are released
            // before the folder is deleted recursively.
            if (service != null && !service.HasExited) service.Kill();
            service?.WaitForExit();
            Directory.Delete(app, true);
        }

        [Fact]
        public void RectangleIsReadInReadingOrder()
        {
            Start();
            // rect is x,y,width,height and matches Screen.TextArea; the two drawn lines come back
            // joined by CRLF.
            Assert.Equal("HELLO WORLD\r\nOCR 2026", Get("?rect=0,0,640,200"));
            // With pos=1 the answer is a JSON array with one block per line, and each block has a
            // Text field.
            var blocks = Newtonsoft.Json.Linq.JArray.Parse(Get("?pos=1&rect=0,0,640,200"));
            Assert.Equal(2, blocks.Count);
            Assert.Equal("OCR 2026", (string)blocks[1]["Text"]);
            // A rect with only two numbers gives an empty answer rather than an error.
            Assert.Equal("", Get("?rect=1,2"));
            Assert.True(File.Exists(Path.Combine(ocrDir, "ocr.log")));

            // A caller that goes away before its answer leaves the service answering the next one.
            using (var gone = new TcpClient("localhost", 18668) { LingerState = new LingerOption(true, 0) })
            {
                // A raw HTTP request. With linger set to zero, closing the client resets the
                // connection instead of ending it normally, and the 100 ms pause lets the service
                // receive the request first.
                var request = System.Text.Encoding.ASCII.GetBytes("GET /api/?rect=0,0,640,200 HTTP/1.1\r\nHost: localhost\r\n\r\n");
                gone.GetStream().Write(request, 0, request.Length);
                Thread.Sleep(100);
            }
            Assert.Equal("HELLO WORLD\r\nOCR 2026", Get("?rect=0,0,640,200"));
        }

        [Fact]
        public async Task RecordedRegionIsChosenOnceThenReused()
        {
            Start();
            // Without a rect the service waits for a region to be picked, so the call runs on
            // another task, and the 3-second pause gives the picker time to appear.
            var first = Task.Run(() => Get(""));
            Thread.Sleep(3000);
            // Drags from (5,5) to (630,190), which covers both lines of text in the 640x200
            // window.
            Screen.Xdotool("mousemove 5 5 mousedown 1 mousemove 300 90 mousemove 630 190 mouseup 1");
            Assert.Equal("HELLO WORLD\r\nOCR 2026", await first);
            // The picked region is saved to ocrPath.cfg, and the next plain call reuses it with no
            // drag.
            Assert.True(File.Exists(Path.Combine(ocrDir, "ocrPath.cfg")));
            Assert.Equal("HELLO WORLD\r\nOCR 2026", Get(""));

            // flag=n asks for a new region; pressing Escape cancels it, and the test expects the
            // fixed answer "PelneTec".
            var renewed = Task.Run(() => Get("?flag=n"));
            Thread.Sleep(3000);
            Screen.Xdotool("key Escape");
            Assert.Equal("PelneTec", await renewed);
        }

        [Fact]
        public void DebugFileAndMemoryLimitFromConfig()
        {
            // An empty rdebug.txt beside the exe at start makes the service write the dimg.png
            // checked below.
            File.WriteAllText(Path.Combine(ocrDir, "rdebug.txt"), "");
            Start();
            Assert.Equal("HELLO WORLD\r\nOCR 2026", Get("?rect=0,0,640,200"));
            Assert.True(File.Exists(Path.Combine(ocrDir, "dimg.png")));
            Assert.False(service.HasExited);
            service.Kill();
            service.WaitForExit();

            // Past MaxMem (in GB) this instance ends once it has answered, to be started anew.
            Start("0.000001");
            Get("?rect=0,0,640,200");
            // Waits up to 10 seconds for the service to exit by itself.
            Assert.True(service.WaitForExit(10000));
        }

        [Fact]
        public void RowHeightGroupsBlocksIntoLines()
        {
            // FIRST is drawn at x 300, y 10 and SECOND at x 20, y 50, so their tops are 40 pixels
            // apart.
            using var img = new Bitmap(600, 120);
            using (var g = Graphics.FromImage(img))
            using (var font = new Font(FontFamily.GenericSansSerif, 20))
            {
                g.Clear(Color.White);
                g.DrawString("FIRST", font, Brushes.Black, 300, 10);
                g.DrawString("SECOND", font, Brushes.Black, 20, 50);
            }
            var ocr = new DaltaVel.OCR();
            // With a row height of 20 the 40-pixel gap splits the blocks into two lines, top
            // first. With 60 they share one line and are ordered by x, so SECOND comes first.
            Assert.Equal("FIRST\r\nSECOND", ocr.DetectText(img, 20, false));
            Assert.Equal("SECOND\r\nFIRST", ocr.DetectText(img, 60, false));
        }
    }
}
