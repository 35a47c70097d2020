/*
 * Tests for the client side. A page proxy's settings are saved to the stored profile and to the
 * current user's Run key. A local HTTP listener keeps the session and xeguid values from query
 * strings. A second instance signals the first through Ipc. Window rectangles are saved and read
 * back. The tests set static state such as AppContext, WebApi and the registry, which carries over
 * between tests.
 */
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using FenleVia;
using FenleVia.Common;
using FenleVia.Proxies;
using Microsoft.Win32;
using Xunit;

namespace Tests
{
    public class ClientTests
    {
        /// <summary>
        /// The tests look for a "FenleVia" value under this current-user key to tell whether
        /// auto-start is registered.
        /// </summary>
        const string RunKey = @"Software\Microsoft\Windows\CurrentVersion\Run";

        [Fact]
        public void SettingsFromThePagePersistAndReportTheConfig()
        {
            AppContext.Profile = ProfileHelper.GetProfile();
            var proxy = new TreeTipProxy();
            // The assertions expect " 1 " with spaces to switch auto-start on, and the literal
            // "true" below to switch it off again.
            proxy.SetAutoStart(" 1 ");
            proxy.SetUpdateConfirm("1");
            var saved = ProfileHelper.GetProfile();
            Assert.True(saved.IsAutoStart);
            Assert.True(saved.IsUpdateConfirm);
            Assert.NotNull(Registry.CurrentUser.OpenSubKey(RunKey).GetValue("FenleVia"));

            proxy.SetAutoStart("true");
            Assert.False(ProfileHelper.GetProfile().IsAutoStart);
            Assert.Null(Registry.CurrentUser.OpenSubKey(RunKey).GetValue("FenleVia"));

            // GetComType is expected to return ComType unchanged, and a false HasToolBar is
            // expected to report tool-bar mode "0".
            AppContext.ComType = "2";
            AppContext.HasToolBar = false;
            Assert.Equal("2", proxy.GetComType());
            Assert.Equal("0", proxy.GetToolBarMode());
        }

        [Fact]
        public async Task ListeningServiceKeepsSessionAndXeguid()
        {
            WebApi.StartServer();
            // The requests below must still reach the first listener after this call.
            WebApi.StartServer();   // 第二个实例：端口已被占用
            using var http = new HttpClient();
            Assert.Equal("ok", await http.GetStringAsync("http://localhost:18669/?session=s-1&xeguid=g-2"));
            Assert.Equal("s-1", WebApi.Session);
            Assert.Equal("g-2", WebApi.Xeguid);
            // A query without session leaves the stored Session at "s-1" and replaces only Xeguid.
            await http.GetStringAsync("http://localhost:18669/?xeguid=g-3");
            Assert.Equal("s-1", WebApi.Session);
            Assert.Equal("g-3", WebApi.Xeguid);
        }

        [Fact]
        public void SecondInstanceWakesTheFirst()
        {
            SynchronizationContext.SetSynchronizationContext(new SynchronizationContext());
            var woken = new ManualResetEvent(false);
            Ipc.StartServer(() => woken.Set());
            Ipc.StartClient();
            // Waits up to 5 seconds for the first instance's callback to run.
            Assert.True(woken.WaitOne(5000));
        }

        [Fact]
        public void WindowRectanglesAreReadBackInOrder()
        {
            var main = new Rectangle(10, 20, 300, 600);
            // The x of -5000 is off any screen, and it must come back unchanged rather than being
            // moved into view.
            var report = new Rectangle(-5000, 40, 500, 700);
            LocationHelper.SaveInfo(new List<Rectangle> { main, report });
            Assert.Equal(new List<Rectangle> { main, report }, LocationHelper.GetInfo());
            // After Clean, GetInfo gives null rather than an empty list.
            LocationHelper.Clean();
            Assert.Null(LocationHelper.GetInfo());
        }
    }
}
