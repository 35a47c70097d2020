using System;
using System.Windows.Forms;
using Newtonsoft.Json;
using System.IO;
using System.Diagnostics;
using System.Threading;
using Microsoft.Extensions.Configuration;
using System.Net;
using CefSharp;
using CefSharp.WinForms;
using System.Text.RegularExpressions;
using System.Security.Principal;
using FenleVia.Common;
using System.Security.AccessControl;
using System.Net.Sockets;

namespace FenleVia
{
    static class Program
    {
        private static readonly string m_LogFile = Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "log.txt");
        private static System.Timers.Timer timer;
        public static Mutex mutex;

        [STAThread]
        static void Main(string[] args)
        {
            //需要管理员权限
            if (!IsRunningAsAdministrator())
            {
                System.Diagnostics.Process app = new System.Diagnostics.Process
                {
                    StartInfo = new System.Diagnostics.ProcessStartInfo(System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName)
                    {
                        UseShellExecute = true,
                        Verb = "runas"
                    }
                };
                app.Start();

                System.Environment.Exit(0); //关闭自身进程
            }

            Thread.Sleep(200);//挂起当前线程的时间
            //应用程序唯一性
            mutex = new Mutex(true, "FenleViaClientWinForm", out bool createdNew);

            if (!createdNew)
            {
                Ipc.StartClient();
                Environment.Exit(0);//不再初始化
            }

            #region 获取配置文件
            string configName = "config.json";

            if (File.Exists(Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, configName)))
            {
                //创建IConfigurationBuilder类型实例来获取配置文件。
                IConfigurationBuilder builder = new ConfigurationBuilder()
                        .SetBasePath(AppDomain.CurrentDomain.BaseDirectory)
                        .AddJsonFile(configName);

                //构建配置
                IConfigurationRoot configuration = builder.Build();
                if (configuration["ServerUrl"] != null)
                {
                    AppContext.ServerUrl = configuration["ServerUrl"].Replace("：", ":");
                    AppContext.RndStr = DateTime.Now.ToString("yyyyMMddHHmmssfff");
                    UpdateApp();//更新程序

                    //获取OCR服务地址
                    Uri uri = new Uri(AppContext.ServerUrl);
                    AppContext.OcrHost = uri.Scheme + "://" + uri.Host;
                    if (configuration["OcrHost"] != null)
                    {
                        AppContext.OcrHost = configuration["OcrHost"];
                    }
                    // 处理域名解析，如果是域名则解析为IP，如果未能成功解析则报错
                    if (uri.Host.ToLower() != "localhost" && Regex.IsMatch(uri.Host, @"^(?:(?:25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.){3}(?:25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)$") == false)
                    {
                        var host = Dns.GetHostEntry(uri.Host);
                        foreach (var ip in host.AddressList)
                        {
                            AppContext.ServerUrl = AppContext.ServerUrl.Replace(uri.Host, ip.AddressFamily == AddressFamily.InterNetworkV6 ? "[" + ip + "]" : ip.ToString());
                        }
                    }
                }
                else
                {
                    MessageBox.Show("未找到服务器节点！");
                    Environment.Exit(0);
                }

                if (configuration["PacsUrl"] != null)
                {
                    AppContext.PacsUrl = configuration["PacsUrl"].Replace("：", ":");
                }

                if (configuration["Hospital"] == "priletec")   //监听服务（其他方式）
                {
                    WebApi.StartServer();
                }
                if (configuration["ForceOcrSvr"] == "1")
                {
                    AppContext.ForceOcrSvr = true;   //前台图像识别全走服务端OCR
                }

                if (configuration["HasToolBar"] != null && configuration["HasToolBar"] == "1")
                {
                    AppContext.HasToolBar = true;
                }
                if (configuration["Provider"] == "bho" || configuration["Provider"] == "js")
                {
                    if (!File.Exists(Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "rdebug.txt")))
                    {
                        Downloader.Get(Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "pacs-provider.js"), AppContext.ServerUrl + "driver/pacs-provider.js?t=" + AppContext.RndStr);
                        Directory.CreateDirectory(Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "destImg"));
                        for (int i = 1; i <= 40; i++)
                        {
                            Downloader.Get(Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "destImg", $@"d{i}.png"), $@"{AppContext.ServerUrl}driver/d{i}.png?t={AppContext.RndStr}");
                        }
                    }
                }

                if (configuration["OCR"] != null && configuration["OCR"] == "1")
                {
                    AppContext.OCR = true;
                    if (Environment.Is64BitProcess)
                    {
                        CheckDaltaVel();     //自动开启OCR服务
                    }
                }
               
                if (configuration["ComType"] != null)
                {
                    AppContext.ComType = configuration["ComType"];
                }
            }
            else
            {
                MessageBox.Show("未找到配置文件！");
                Environment.Exit(0);
            }
            #endregion

            if (args.Length > 0 && args[0] == "u")   //更新后自动打开提示与说明页面
            {
                timer = new System.Timers.Timer();
                timer.Interval = 3 * 1000;
                timer.AutoReset = false;
                timer.Elapsed += Timer_Elapsed;
                timer.Start();
            }

            Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
            Application.ThreadException += Application_ThreadException;
            // 处理非UI线程异常
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;

            //初始化PathCollection
            AppContext.Profile = ProfileHelper.GetProfile();

            #region 初始化浏览器
            CefSettings cefSettings = new CefSettings()
            {
                CachePath = Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, @"CefSharp\Cache")
            };
            cefSettings.CefCommandLineArgs.Add("--disable-web-security", "");
            cefSettings.IgnoreCertificateErrors = false;
            cefSettings.LogSeverity = LogSeverity.Disable;

            Cef.Initialize(cefSettings);
            #endregion
            CheckRayWsService();   //自动开启WebScoket服务

#if NETCOREAPP
            Application.SetHighDpiMode(HighDpiMode.SystemAware);
#endif
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new MainWindow());
        }

        private static void Timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            Process.Start(new ProcessStartInfo(AppContext.ServerUrl + "feature/") { UseShellExecute = true });
            timer.Dispose();
            timer = null;
        }

        /*
       *自动开启WebSocket服务
       */
        private static void CheckRayWsService()
        {
            try
            {
                string batch = Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "StartSvr.bat");      //处理进程
                if (File.Exists(batch))
                {
                    CmdUtil.ExecuteCommand(batch);
                }
                else
                {
                    File.AppendAllText(m_LogFile, "没找到 StartSvr.bat");
                }
            }
            catch (Exception e)
            {
                File.AppendAllText(m_LogFile, e.Message + "\r\n");
            }
        }
        /*
       *自动开启OCR服务
       */
        private static void CheckDaltaVel()
        {
            try
            {
                string exePath = Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "OCR", "DaltaVel.exe");
                if (File.Exists(exePath))
                {
                    ChildProcessTracker.AddProcess(Process.Start(exePath));     //管理多个子进程
                }
                else
                {
                    File.AppendAllText(m_LogFile, "没找到" + exePath);
                }
            }
            catch (Exception e)
            {
                File.AppendAllText(m_LogFile, e.Message + "\r\n");
            }
        }

        /// <summary>
        /// 全局异常处理事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            Exception error = e.ExceptionObject as Exception;

            string msg = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "  Error_Msg: ********************************\r\n"
                    + error.Message + "\r\n**********************************\r\n";

            if (error.InnerException != null)
            {
                msg += error?.InnerException.Message + "\r\n**********************************\r\n";
                if (error.InnerException.StackTrace != null)
                {
                    msg += error.InnerException.StackTrace + "\r\n**********************************\r\n";
                }
            }
            if (error.StackTrace != null)
            {
                msg += error.StackTrace + "\r\n**********************************\r\n";
            }
            File.AppendAllText(m_LogFile, msg);
        }

        private static void Application_ThreadException(object sender, System.Threading.ThreadExceptionEventArgs e)
        {
            string msg = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "  Error_Msg: ********************************\r\n"
                    + e.Exception.Message + "\r\n**********************************\r\n";
            if (e.Exception.InnerException != null)
            {
                msg += e.Exception?.InnerException.Message + "\r\n**********************************\r\n";
            }
            if (e.Exception.StackTrace != null)
            {
                msg += e.Exception?.StackTrace + "\r\n**********************************\r\n";
            }
            File.AppendAllText(m_LogFile, msg);
        }

        #region 管理员方式运行

        public static bool IsRunningAsAdministrator()
        {
            WindowsIdentity windowsIdentity = WindowsIdentity.GetCurrent();
            WindowsPrincipal windowsPrincipal = new WindowsPrincipal(windowsIdentity);
            return windowsPrincipal.IsInRole(WindowsBuiltInRole.Administrator);
        }

        public static void UpdateApp()
        {
            if (AutoUpdate.CheckVersion())
            {
                try
                {
                    AutoUpdate.Update();
                }
                catch (Exception)
                {
                }
            }
        }

        #endregion
    }
}
