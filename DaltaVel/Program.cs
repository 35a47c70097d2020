using System;
using System.IO;
using PaddleOCRSharp;
using System.Windows.Forms;
using Microsoft.Extensions.Configuration;
namespace DaltaVel
{
    internal static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
#if NETCOREAPP
            Application.SetHighDpiMode(HighDpiMode.SystemAware);
#endif
            Application.EnableVisualStyles(); //启用视觉样式应用  
            Application.SetCompatibleTextRenderingDefault(false);
            string configFile = "config.json";
            string appPath = Directory.GetParent(AppDomain.CurrentDomain.BaseDirectory).Parent.FullName;
            try
            {
                if (File.Exists(Path.Combine(appPath,configFile)))
                {
                    double maxMem=1.5;
                    var builder = new Microsoft.Extensions.Configuration.ConfigurationBuilder().AddJsonFile(Path.Combine(appPath,configFile));
                    var root = builder.Build();
                    if(root["MaxMem"] != null && double.TryParse( root["MaxMem"], out maxMem))
                    {
                        MaxMem=Convert.ToInt64(maxMem*1e9);
                    }
                }
            }
            catch {}
            System.Threading.Thread.Sleep(200); 
            bool createNew;
            mutex = new System.Threading.Mutex(true, "DaltaVel", out createNew);
            if (!createNew)
            {
                Environment.Exit(0);
            }
            WebApiServer webApiServer = new WebApiServer();
        }
        public static System.Threading.Mutex mutex;
        public static long MaxMem = 1500000000;
    }
}
