using System;
using System.IO;
using System.Net;

namespace FenleVia.Common
{
    public class Downloader
    {
        private static readonly string m_LogFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "log.txt");

        /// <summary>
        /// 同步下载 url 到 path；下载失败只记日志，原有文件不变
        /// </summary>
        public static void Get(string path, string url)
        {
            try
            {
                using (WebClient client = new WebClient())
                {
                    // The download finishes before WriteAllBytes opens the target, so a failed
                    // download leaves any existing file unchanged.
                    File.WriteAllBytes(path, client.DownloadData(url));
                }
            }
            catch (Exception ex)
            {
                // Failures are appended to log.txt and not rethrown, so callers cannot tell
                // whether the file was refreshed.
                File.AppendAllText(m_LogFile, "下载失败 " + url + " " + ex.Message + "\r\n");
            }
        }
    }
}
