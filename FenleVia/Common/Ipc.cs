using System;
using System.IO.Pipes;
using System.Threading;

namespace FenleVia.Common
{
    /// <summary>
    /// 程序唯一性：第二个实例连上命名管道，第一个实例收到后执行 action（把窗口带到前台）。
    /// </summary>
    public class Ipc
    {
        private const string PipeName = "FenleViaClientWinForm";

        /// <summary>
        /// 在界面线程调用，action 也回到界面线程执行
        /// </summary>
        public static void StartServer(Action action)
        {
            // Must be called on the UI thread. Elsewhere Current is null and Post would throw.
            SynchronizationContext context = SynchronizationContext.Current;
            Thread thread = new Thread(() =>
            {
                while (true)
                {
                    // Allows one server instance and builds a fresh one each loop. Each connection
                    // triggers action once, and later clients wait for the next instance.
                    using (var server = new NamedPipeServerStream(PipeName, PipeDirection.In, 1))
                    {
                        server.WaitForConnection();
                        context.Post(_ => action(), null);
                    }
                }
            });
            // Background, so the thread blocked in WaitForConnection does not keep the process
            // alive.
            thread.IsBackground = true;
            thread.Start();
        }

        public static void StartClient()
        {
            using (var client = new NamedPipeClientStream(".", PipeName, PipeDirection.Out))
            {
                try
                {
                    // Connecting is the whole signal. A timeout is ignored so the second instance
                    // still exits.
                    client.Connect(3000);
                }
                catch (TimeoutException)
                {
                }
            }
        }
    }
}
