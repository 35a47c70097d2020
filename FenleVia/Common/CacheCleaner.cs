/*
 * Runs the del.bat script from the application's base directory as a hidden child process whenever
 * Cleanup is called.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.IO;

namespace FenleVia.Common
{
    public class CacheCleaner
    {
        static void ExecuteBat(string cmd)
        {
            var process = new Process();
            process.StartInfo.FileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "del.bat");
            process.StartInfo.UseShellExecute = false;           
            process.StartInfo.RedirectStandardInput = true;
            process.StartInfo.RedirectStandardOutput = true;
            process.StartInfo.RedirectStandardError = true;
            process.StartInfo.CreateNoWindow = true;
            // Any failure to start the process, such as a missing del.bat, is swallowed, and the
            // call does not wait for the script to finish.
            try
            {
                process.Start();
            }
            catch (Exception)
            {
            }            
        }
        public static void Cleanup()
        {
            ExecuteBat("");
            
        }

    }
}
