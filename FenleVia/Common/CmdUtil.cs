using System.Diagnostics;
using System.IO;

namespace FenleVia.Common
{
    public class CmdUtil
    {
        /// <summary>
        /// 隐藏窗口运行批处理文件，不等待结束
        /// </summary>
        public static void ExecuteCommand(string file)
        {
            var process = new Process();
            process.StartInfo.FileName = file;
            // Relative paths inside the batch file resolve against its own folder, not the
            // program's current directory.
            process.StartInfo.WorkingDirectory = Path.GetDirectoryName(file);
            // CreateNoWindow only takes effect when UseShellExecute is off.
            process.StartInfo.UseShellExecute = false;
            process.StartInfo.CreateNoWindow = true;
            process.Start();
        }
    }
}
