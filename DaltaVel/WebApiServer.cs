/*
 * Serves a blocking HTTP loop on localhost that captures a screen region, runs OCR on it and
 * answers with the text. The constructor starts the listener and then stays inside WaitForRequest,
 * which handles one request at a time. Each request takes its region from the rect query value, or
 * else from the saved rectangle file, or else from an interactive capture dialog (the dialog is
 * also used when flag=n). The pos and h values are passed to OCR.DetectText. After each reply, if
 * memory use exceeds Program.MaxMem, the process starts a fresh copy of itself and exits.
 */
using System;
using System.Net;
using System.Drawing;
using System.Linq;
using System.Text.Json;
using System.IO;
using System.Windows.Forms;

namespace DaltaVel
{
    public class WebApiServer
    {
        /// <summary>
        /// A request that finds this set gets an empty response.
        /// </summary>
        static bool isBusy;
        private readonly HttpListener _listener = new HttpListener();
        private OCR ocr = new OCR();
        /// <summary>
        /// This file holds a JSON Rectangle that is reused as the capture region when neither rect
        /// nor flag=n is given.
        /// </summary>
        private string recordPath =  Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ocrPath.cfg");
        /// <summary>
        /// Only the last exception message is kept, because each write replaces the file.
        /// </summary>
        private string logPath =  Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ocr.log");
        /// <summary>
        /// While this file exists, captured images are saved as dimg.png in the current working
        /// directory and each result is copied to the clipboard.
        /// </summary>
        private string debugPath =  Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "rdebug.txt");
        public WebApiServer()
        {
            try
            {
             // One-hour limits keep slow callers and long dialog waits from being cut off.
             _listener.TimeoutManager.IdleConnection = TimeSpan.FromHours(1);
            _listener.TimeoutManager.HeaderWait = TimeSpan.FromHours(1);
            _listener.TimeoutManager.EntityBody = TimeSpan.FromHours(1);
            _listener.TimeoutManager.DrainEntityBody = TimeSpan.FromHours(1);
            _listener.TimeoutManager.RequestQueue = TimeSpan.FromHours(1);
            }
            catch (NotImplementedException) { } // Mono's HttpListener has no timeout settings
            _listener.Prefixes.Add("http://localhost:18668/api/");
            _listener.IgnoreWriteExceptions = true;   // a caller that has gone away does not end the service
            _listener.Start();
            // This call loops for as long as the listener runs, so the constructor does not return
            // in the meantime.
            WaitForRequest();

        }
        void WaitForRequest()
        {
            while (_listener.IsListening)
            {
                // GetContext blocks until the next request arrives.
                HttpListenerContext context = _listener.GetContext();
                HttpListenerResponse hlrep = context.Response;
                HttpListenerRequest hlReq = context.Request;
                string result = "";
                bool isNew = false;
                int rowHeight = 20;
                bool pos=false;
                if(Array.Exists(hlReq.QueryString.AllKeys,x=>x=="pos"))
                {
                    // Positions are returned only when the value trims to exactly "1".
                    pos= hlReq.QueryString.Get("pos").Trim() == "1";
                }
                if(Array.Exists(hlReq.QueryString.AllKeys,x=>x=="h") )
                {
                    // A missing or non-integer h keeps the default row tolerance of 20 pixels.
                    rowHeight = int.TryParse(hlReq.QueryString.Get("h"), out int h) ? h : rowHeight;
                }
                if (isBusy)
                {
                    byte[] bts = System.Text.Encoding.UTF8.GetBytes(result);
                    hlrep.ContentEncoding = System.Text.Encoding.UTF8;
                    hlrep.ContentType = "text/html";
                    hlrep.ContentLength64 = bts.Length;
                    using (Stream stream = hlrep.OutputStream)
                    {
                        stream.Write(bts, 0, bts.Length);
                    }
                }
                else
                {
                    isBusy = true;
                    try
                    {
                        // The rect value is x,y,width,height in screen pixels; rect=100,200,300,50
                        // captures a 300×50 area at (100,200). Malformed values throw, the
                        // exception is logged, and the reply stays empty.
                        if (hlReq.QueryString.AllKeys.Contains("rect"))
                        {
                            string[] data = hlReq.QueryString.Get("rect").Split(",");
                            Rectangle rect = new Rectangle(int.Parse(data[0]), int.Parse(data[1]), int.Parse(data[2]), int.Parse(data[3]));
                            using Image img = new Bitmap(rect.Width, rect.Height);
                            using Graphics gImg = Graphics.FromImage(img);
                            // Copies the screen area into the bitmap starting at its origin.
                            gImg.CopyFromScreen(rect.Left, rect.Top, 0, 0, new Size(rect.Width, rect.Height));
                            if (File.Exists(debugPath))
                            {
                                img.Save("dimg.png", System.Drawing.Imaging.ImageFormat.Png);
                            }
                            result = ocr.DetectText(img, rowHeight, pos);
                        }
                        else
                        {
                            if (hlReq.QueryString.AllKeys.Contains("flag") && hlReq.QueryString.Get("flag") == "n")
                                {
                                    isNew = true;
                                }
                            if (!(File.Exists(recordPath)) | isNew)
                            {

                                using ScreenCapturer.ScreenCapturerTool frm = new ScreenCapturer.ScreenCapturerTool();
                                frm.TopMost=true;
                                frm.ShowToolBar = false;
                                frm.RecordLast = true;
                                frm.ReActive = true;

                                // The dialog's chosen image is recognised only on OK; any other
                                // result returns the fixed marker string below.
                                if (frm.ShowDialog() == DialogResult.OK)
                                {
                                result = ocr.DetectText(frm.Image, rowHeight, pos);
                                if (File.Exists(debugPath))
                                {
                                    frm.Image.Save("dimg.png", System.Drawing.Imaging.ImageFormat.Png);
                                }
                               }
                        else
                        {
                            result = "PelneTec";
                        }
                }
                else
                {
                    // A missing file, or bad JSON in it, throws and ends in the catch below.
                    Rectangle rect = JsonSerializer.Deserialize<System.Drawing.Rectangle>(File.ReadAllText(recordPath));
                    using Image img = new Bitmap(rect.Width, rect.Height);
                    using Graphics gImg = Graphics.FromImage(img);
                    gImg.CopyFromScreen(rect.Left, rect.Top, 0, 0, new Size(rect.Width, rect.Height));
                    if (File.Exists(debugPath))
                    {
                        img.Save("dimg.png", System.Drawing.Imaging.ImageFormat.Png);
                    }
                    result = ocr.DetectText(img, rowHeight, pos);
                }

            }
                if (File.Exists(debugPath))
                {
                    SafeClipBoard.SetText(result);
                }
            }
            catch (Exception e)
            {
                // The response is still sent afterwards, carrying whatever result held before the
                // exception.
                File.WriteAllText(logPath, e.Message);
            }
                    // Every reply, including an empty one, is sent as UTF-8 with an explicit
                    // length.
                    byte[] bts = System.Text.Encoding.UTF8.GetBytes(result);
                    hlrep.ContentEncoding = System.Text.Encoding.UTF8;
                    hlrep.ContentType = "text/html";
                    hlrep.ContentLength64 = bts.Length;
                    using (Stream stream = hlrep.OutputStream)
                    {
                        stream.Write(bts, 0, bts.Length);
                    }
                    hlrep.Close();
                    // The flag is cleared only after the reply is closed.
                    isBusy = false;
                    // MaxMem defaults to 1.5e9 bytes, or is set from MaxMem in config.json in
                    // units of 1e9, so a value of 2 gives 2,000,000,000.
                    if(System.Diagnostics.Process.GetCurrentProcess().WorkingSet64>Program.MaxMem)
                    {
                        // The new process sleeps 200 ms before claiming the single-instance mutex,
                        // so this process exits at once to release it.
                        System.Diagnostics.Process.Start(System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName);
                        Environment.Exit(0);
                    }
                }
            }

        }
    }
}
