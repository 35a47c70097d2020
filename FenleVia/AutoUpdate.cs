/*
 * Compares the server's version manifest with this assembly's version and, when the server's is
 * newer, downloads and unpacks a package and hands off to an external updater. Update and
 * CheckVersion both fetch version/ver.json under the trimmed ServerUrl and parse it into VerInfo.
 * CheckVersion swallows any failure and reports false, while Update lets exceptions escape. When
 * Update finds a newer version, it rebuilds the Download and Update folders, saves and extracts
 * the zip, starts update.exe and ends the process. Save writes a ver.json with fixed values in the
 * manifest's format beside the executable.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Net.Http;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace FenleVia
{
    public class AutoUpdate
    {
        public static void Update()
        {
            var serverUrl = AppContext.ServerUrl;
            // Every request blocks on .Result, so the calling thread waits and HTTP failures
            // surface wrapped in AggregateException.
            using var httpClient = new HttpClient(new HttpClientHandler());

            serverUrl = serverUrl.Trim('/');
            var url = serverUrl + "/version/ver.json?t=" + DateTime.Now.ToString("yyyyMMddHHmmssfff");
            var str = httpClient.GetStringAsync(url).Result;
            var verInfo = JsonConvert.DeserializeObject<VerInfo>(str);

            var newVer = new Version(verInfo.Ver);
            var oldVer = typeof(AutoUpdate).Assembly.GetName().Version;

            if (newVer > oldVer)
            {
                //更新文件
                var downUrl = verInfo.FileUrl;
                // A FileUrl that is not absolute http or https is resolved under the server's
                // /version/ folder. For example, "pkg.zip" becomes ServerUrl/version/pkg.zip.
                if (!verInfo.FileUrl.StartsWith("https://") && !verInfo.FileUrl.StartsWith("http://"))
                {
                    downUrl = serverUrl + "/version/" + verInfo.FileUrl;
                }
                using var downStream = httpClient.GetStreamAsync(downUrl).Result;

                var downDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Download");
                var zipPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Download", DateTime.Now.ToString("yyyyMMddhhmmss") + ".zip");
                var updateDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Update");

                //删除下载目录，重新下载
                if (Directory.Exists(downDir))
                {
                    // Both folders are wiped recursively first. ExtractToDirectory throws if a
                    // target file already exists, and old files would otherwise mix with the new
                    // package.
                    var downDirInfo = new DirectoryInfo(downDir);
                    downDirInfo.Delete(true);
                }
                if (Directory.Exists(updateDir))
                {
                    var updateDirInfo = new DirectoryInfo(updateDir);
                    updateDirInfo.Delete(true);
                }

                //创建更新目录
                Directory.CreateDirectory(updateDir);

                //创建下载目录
                Directory.CreateDirectory(downDir);

                //保存更新包
                using (var fileStream = File.Create(zipPath))
                {
                    // The package is fully written and its file closed by the using block before
                    // extraction opens it.
                    downStream.CopyToAsync(fileStream).Wait();
                }

                //解压更新包到更新目录
                ZipFile.ExtractToDirectory(zipPath, updateDir);

                //关闭程序并调用替换程序，执行更新
                System.Diagnostics.Process.Start(Path.Combine(updateDir, "update.exe"));
                // The process exits right after launching update.exe without waiting for it, which
                // leaves the updater free to replace the application's files.
                Environment.Exit(0);
            }
        }

        public static bool CheckVersion()
        {
            bool isNewer = false;
            try
            {
                var serverUrl = AppContext.ServerUrl;
                using var httpClient = new HttpClient(new HttpClientHandler());
                serverUrl = serverUrl.Trim('/');
                var url = serverUrl + "/version/ver.json?t=" + DateTime.Now.ToString("yyyyMMddHHmmssfff");
                var str = httpClient.GetStringAsync(url).Result;
                var verInfo = JsonConvert.DeserializeObject<VerInfo>(str);
                var newVer = new Version(verInfo.Ver);
                var oldVer = typeof(AutoUpdate).Assembly.GetName().Version;
                isNewer = newVer > oldVer;
            }
            catch
            {

            }
            // Returns false for any failure, including an unreachable server, a malformed manifest
            // or an unparsable version.
            return isNewer;
        }

        public static void Save()
        {
            VerInfo ver = new VerInfo();
            ver.Ver = "1.1.1.1";
            ver.FileUrl = "Update.exe";
            ver.Desc = "升级包";
            ver.UpdateDate = DateTime.Now;

            var ioc = new IsoDateTimeConverter();
            ioc.DateTimeFormat = "yyyy-MM-dd HH:mm:ss";

            // Dates are written as yyyy-MM-dd HH:mm:ss and the output is indented.
            var serializedResult = JsonConvert.SerializeObject(ver, Newtonsoft.Json.Formatting.Indented, ioc);

            File.WriteAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ver.json"), serializedResult);
        }
    }

    /// <summary>
    /// VerInfo is the shape of ver.json. Json.NET matches its property names when it reads the
    /// manifest.
    /// </summary>
    public class VerInfo
    {
        public string Ver { get; set; }

        public string FileUrl { get; set; }

        public string Desc { get; set; }

        public DateTime UpdateDate { get; set; }
    }
}
