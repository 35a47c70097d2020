/*
 * Runs an HTTP listener on localhost port 18669. For every request it copies the session and
 * xeguid query values into static properties and answers with the plain text ok. StartServer
 * returns at once. If Start throws Win32Exception it does nothing more; otherwise a background
 * thread serves one request at a time while the listener is listening.
 */
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace FenleVia
{
    /// <summary>
    /// 监听服务（其他方式）：PACS 以 http://localhost:18669/?session=...&amp;xeguid=... 送来登录信息，
    /// pacs-provider.js 以 session、xeguid 取用。
    /// </summary>
    public class WebApi
    {
        private const int Port = 18669;

        public static string Session { get; set; } = "";
        public static string Xeguid { get; set; } = "";

        public static void StartServer()
        {
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add($"http://localhost:{Port}/");
            try
            {
                listener.Start();
            }
            catch (Win32Exception)
            {
                return;   // 端口已由先开的实例监听，由它接收
            }
            Thread thread = new Thread(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context = listener.GetContext();
                    var query = context.Request.QueryString;
                    // Each value is replaced only when its parameter is present, so a request with
                    // just session keeps the earlier Xeguid.
                    if (query["session"] != null)
                    {
                        Session = query["session"];
                    }
                    if (query["xeguid"] != null)
                    {
                        Xeguid = query["xeguid"];
                    }
                    byte[] bts = Encoding.UTF8.GetBytes("ok");
                    context.Response.ContentType = "text/plain";
                    context.Response.ContentLength64 = bts.Length;
                    try
                    {
                        using (Stream stream = context.Response.OutputStream)
                        {
                            stream.Write(bts, 0, bts.Length);
                        }
                    }
                    catch (HttpListenerException)
                    {
                        // PACS 已断开
                    }
                }
            });
            // As a background thread it does not keep the process alive, even while it blocks in
            // GetContext waiting for the next request.
            thread.IsBackground = true;
            thread.Start();
        }
    }
}
