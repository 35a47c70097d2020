/*
 * Hosts the main borderless window around a Chromium browser, with a tray icon, edge docking,
 * global hotkeys and Invoke-wrapped entry points that other code uses to open or close the child
 * windows tracked in WindowManager. A 100 ms poll compares the cursor with the window bounds and,
 * on each crossing, sets action and restarts the one-shot timer; timer_Tick then either slides the
 * window mostly off an outer screen edge or brings it back, keeping isHidden and hidenDirect for
 * the return trip. Closing hides to the tray unless closeFlag is set. On close the main and report
 * window bounds are saved through LocationHelper, and the constructor reads them back.
 */
using CefSharp.WinForms;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using FenleVia.Communication;
using FenleVia.Model;
using FenleVia.Proxies;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace FenleVia
{
    public partial class MainWindow : BaseForm
    {
        /// <summary>
        /// Polls the cursor every 100 ms to produce enter and leave events for the whole window, in
        /// place of the form's own mouse events.
        /// </summary>
        System.Windows.Forms.Timer timerForFormEvent = new System.Windows.Forms.Timer();
        NotifyIcon notify = new NotifyIcon();
        /// <summary>
        /// Pin state toggled by btnSticky_Click and saved as Profile.IsTopMost. While set,
        /// restoring from an edge keeps TopMost on.
        /// </summary>
        bool stickyFlag = false;
        bool isHidden = false;
        /// <summary>
        /// Tells the next timer_Tick what to do: 0 means try to dock against an edge, 1 means bring
        /// a docked window back. Mouse enter/leave, the tray icon, the hotkeys and AutoHide set it,
        /// and each of them restarts the timer.
        /// </summary>
        int action = 0;
        /// <summary>
        /// The edge the window was docked against, so the restore branch knows whether to reset
        /// Left or Top.
        /// </summary>
        Common.HidenDirect hidenDirect;
        HotKey hotKeyShowApp;
        HotKey hotKeyAddReport;
        HotKey hotKeyAddNewReport;
        /// <summary>
        /// While false, a user close only hides the window to the tray. The tray Exit item and
        /// WM_QUERYENDSESSION set it so the close goes ahead.
        /// </summary>
        bool closeFlag = false;
        /// <summary>
        /// Result of the previous poll, so enter and leave run only on a change, not on every tick.
        /// </summary>
        bool lastInWindowFlag = false;
        /// <summary>
        /// Cleared by the reset-location menu so that MainWindow_Closed does not write the current
        /// bounds back after LocationHelper.Clean.
        /// </summary>
        bool locFlag = true;
        public MainWindow()
        {
            InitializeComponent();
            // Makes this form's browser the one BrowserManager refers to as TreeBrowser.
            BrowserManager.TreeBrowser = browser;
            FormClosed += MainWindow_Closed;
            browser.AddressChanged += Browser_AddressChanged;
            timerForFormEvent.Interval = 100;
            timerForFormEvent.Tick += TimerForFormEvent_Tick;
            browser.BackColor = Color.White;
            notify.Icon = Properties.Resources.notify;
            notify.DoubleClick += notify_DoubleClick;
            notify.Visible = true;
            notify.Text = GetVer();
            notify.ContextMenuStrip = new ContextMenuStrip();
            // The PACS menu item appears only when a PacsUrl is configured.
            if (!string.IsNullOrEmpty(AppContext.PacsUrl))
            {
                notify.ContextMenuStrip.Items.Add("模拟PACS", null, OpenPacs_Click);
            }
            notify.ContextMenuStrip.Items.Add("重置窗口位置", null, ResetLocMenu_Click);
            notify.ContextMenuStrip.Items.Add("退出", null, CloseMenu_Click);
            WindowManager.MainWindow = this;
            browser.MenuHandler = new MenuHandler(true);
            browser.DownloadHandler = new DownloadHandler();
            // Show followed by Hide creates the report window's handle without showing it, and
            // Left = -5000 keeps any brief flash off screen. The tree tip window instead stays
            // shown with Opacity 0.
            var reportWindow = new ReportWindow() { StartPosition = FormStartPosition.Manual, Left = -5000 };
            reportWindow.Show();
            reportWindow.Hide();
            var treeTipWindow = new TreeTipWindow() { StartPosition = FormStartPosition.Manual, Left = -5000 };
            treeTipWindow.Show();
            treeTipWindow.Opacity = 0;
            panel.Cursor = Cursors.Hand;
            picLogo.Cursor = Cursors.Hand;
            //Auto Dpi检测
            AppContext.Dpi = (int)typeof(System.Windows.SystemParameters).GetProperty("Dpi", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null, null) * 1d / 96;

            // Width is capped at a third of the working area of the current screen. The minimum is
            // 320 x 600 scaled, so at Dpi 1.5 it is 480 x 900.
            MaximumSize = new Size(Screen.FromHandle(this.Handle).WorkingArea.Width / 3, 4000);
            MinimumSize = new Size((int)(Math.Round(320 * AppContext.Dpi)), (int)(Math.Round(600 * AppContext.Dpi)));
            //重新计算窗口位置和大小
            Width = 430;
            // The default places the window 20 px from the top-right corner of the primary screen,
            // at three quarters of its height. Math.Max uses the minimum width when it exceeds
            // 430. For example, on a 1920-wide screen with a 480 minimum, Left = 1920 - 20 - 480 =
            // 1420.
            Height = (int)System.Windows.SystemParameters.PrimaryScreenHeight * 3 / 4;
            var form_width = Math.Max(this.Width, this.MinimumSize.Width);
            Left = (int)System.Windows.SystemParameters.PrimaryScreenWidth - 20 - form_width;
            Top = 20;

            // Index 0 is the main window's rectangle, because MainWindow_Closed saves main before
            // report. A saved rectangle that still touches the virtual screen is restored in full.
            // Otherwise only the position moves to 20 px inside the primary screen, and the
            // default size stays.
            AppContext.Locations = LocationHelper.GetInfo();
            if (AppContext.Locations?.Count > 0)
            {
                var rect = AppContext.Locations[0];
                if (rect.IntersectsWith(SystemInformation.VirtualScreen))
                {
                    Left = rect.Left;
                    Top = rect.Top;
                    Width = rect.Width;
                    Height = rect.Height;
                }
                else
                {
                    Left = Screen.PrimaryScreen.Bounds.Left + 20;
                    Top = Screen.PrimaryScreen.Bounds.Top + 20;
                }
            }
            // Places the browser under the header. At Dpi 1.5, Math.Round(4.5) rounds to even,
            // giving x = 4, y = 69 and height = Height - 72, and the width is Width - 2 *
            // floor(4.5) = Width - 8.
            browser.Location = new Point((int)(Math.Round(3 * AppContext.Dpi)), (int)(Math.Round(46 * AppContext.Dpi)));
            browser.Height = Height - (int)(Math.Round(48 * AppContext.Dpi));
            pictureBox1.Visible = false;
            btnCopyDfe.Visible = false;
            btnCopyDce.Visible = false;

            browser.Width = Width - (int)Math.Floor(3 * AppContext.Dpi) * 2;
            // Anchoring on all four sides makes the browser resize with the form once these sizes
            // are set.
            browser.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Bottom | AnchorStyles.Top;

            // Since stickyFlag starts false, calling the toggle once turns pinning on, updates the
            // icon and saves the profile again.
            Common.ProfileHelper.SetAutoStart(AppContext.Profile.IsAutoStart);
            if (AppContext.Profile.IsTopMost)
            {
                btnSticky_Click(null, null);
            }
            // The new-report hotkey is registered only when AppContext.OCR is set.
            if (AppContext.OCR)
            {
                SetAddReportNewHotKey(AppContext.Profile.AddReportNewHotKey);
            }
        }

        /// <summary>
        /// Invoke runs the creation on the form's thread and blocks until it is done. Every call
        /// opens another instance, and the window is not stored in WindowManager here.
        /// </summary>
        public void ShowEditorWindow()
        {
            Invoke(new Action(() =>
            {
                var win = new EditorWindow() { StartPosition = FormStartPosition.CenterScreen };
                win.Show();
            }));
        }

        public void ShowAgentWindow()
        {
            Invoke(new Action(() =>
            {

                var win = new AgentWindow() { StartPosition = FormStartPosition.CenterScreen };
                win.Show();

            }));
        }

        /// <summary>
        /// A user close is turned into a hide to the tray unless closeFlag is set. A Windows
        /// shutdown is always allowed and exits the whole application, whatever closeFlag is. Other
        /// close reasons pass through unchanged.
        /// </summary>
        private void MainWindow_FormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
        {

            if (!closeFlag)
            {
                if (e.CloseReason == CloseReason.UserClosing)
                {
                    e.Cancel = true;
                    this.Hide();
                }
            }
            if (e.CloseReason == CloseReason.WindowsShutDown)
            {
                e.Cancel = false;
                Application.Exit();
            }
        }

        /// <summary>
        /// The browser can raise this event off the form's thread, so the button update is
        /// marshalled with Invoke. The settings button is shown only on pages that IsLogin accepts.
        /// </summary>
        private void Browser_AddressChanged(object sender, CefSharp.AddressChangedEventArgs e)
        {
            Invoke(new Action(() =>
            {
                btnSetting.Visible = IsLogin();
            }));
        }

        /// <summary>
        /// Invoke is synchronous, so the window is already visible when this returns. The result is
        /// always true.
        /// </summary>
        public bool InvokeShow()
        {
            this.Invoke(new Action(() =>
            {
                Visible = true;
            }));
            return true;
        }

        public void InvokeHidden()
        {
            this.Invoke(new Action(() =>
            {
                Visible = false;
            }));
        }

        /// <summary>
        /// Fills the form inside a 2-pixel margin on every side with titleBrush.
        /// </summary>
        private void Window_Paint(object sender, PaintEventArgs e)
        {
            e.Graphics.FillRectangle(titleBrush, new Rectangle(2, 2, Width - 4, Height - 4));
        }

        /// <summary>
        /// With a toolbar, the hit rectangle is cut at the bottom. At Height 900 and Dpi 1.5 it is
        /// 900 + 5 - 49 = 856 px tall, since (int)49.5 gives 49.
        /// </summary>
        private void TimerForFormEvent_Tick(object sender, EventArgs e)
        {
            var inWindow = false;
            if (AppContext.HasToolBar)
            {
                var rect = new Rectangle(this.Bounds.X, this.Bounds.Y, this.Bounds.Width, this.Bounds.Height + 5 - (int)(33 * AppContext.Dpi));
                inWindow = rect.Contains(Cursor.Position);
            }
            else
            {
                inWindow = this.Bounds.Contains(Cursor.Position);
            }

            if (inWindow)
            {
                if (!lastInWindowFlag)
                {
                    MainWindow_MouseEnter(this, EventArgs.Empty);
                }
            }
            else
            {
                if (lastInWindowFlag)
                {
                    MainWindow_MouseLeave(this, EventArgs.Empty);
                }

            }
            this.lastInWindowFlag = inWindow;
        }

        /// <summary>
        /// 0x312 is WM_HOTKEY and goes to HotKey's shared dispatcher. At session end, closeFlag is
        /// set before Close so that FormClosing does not turn the close into a hide.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            if (m.Msg == 0x312)
            {
                HotKey.HotKeyHookForWinForm(m.HWnd, m.Msg, m.WParam, m.LParam);
            }
            if (m.Msg == 0x11)/*WM_QUERYENDSESSION*/
            {
                closeFlag = true;
                Close();
                m.Result = new IntPtr(0);
            }
            base.WndProc(ref m);
        }


        /// <summary>
        /// Reads config.json from the application base directory. AddJsonFile is not marked
        /// optional here, so a missing file throws when Build runs. The Provider value picks the
        /// PACS driver, and any other or missing value gives WSSPacsProvider.
        /// </summary>
        private void MainWindow_Load(object sender, EventArgs e)
        {
            var config_file = "config.json";
            var configBuilder = new ConfigurationBuilder();
            configBuilder.SetBasePath(AppDomain.CurrentDomain.BaseDirectory);
            configBuilder.AddJsonFile(config_file);
            var section = configBuilder.Build().GetSection("Provider");
            if (section.Value == "js")
            {
                AppContext.PacsDriver = new JsPacsProvider();
            }
            else if (section.Value == "ws")
            {
                AppContext.PacsDriver = new WSPacsProvider();
            }
            else if (section.Value == "jaltelio")
            {
                AppContext.PacsDriver = new JaltelioPacsProvider();
            }
            else
            {
                AppContext.PacsDriver = new WSSPacsProvider();
            }
            // The JavaScript objects are registered before LoadUrl, so the first page can bind
            // treeTipProxy and utilsProxy.
            browser.JavascriptObjectRepository.Register("treeTipProxy", ProxyManager.TreeTipProxy, CefSharp.BindingOptions.DefaultBinder);
            browser.JavascriptObjectRepository.Register("utilsProxy", ProxyManager.UtilsProxy, CefSharp.BindingOptions.DefaultBinder);
            browser.JavascriptObjectRepository.ObjectBoundInJavascript += (w, x) =>
            {
            };
            // The server URL gets a query parameter t taken from AppContext.RndStr.
            browser.LoadUrl(AppContext.ServerUrl + "?t=" + AppContext.RndStr);
            // Seeds the previous poll state before the timer starts, so a cursor already over the
            // window does not count as a new enter.
            lastInWindowFlag = this.Bounds.Contains(Cursor.Position);
            timerForFormEvent.Start();

            // Another process can reach this one over IPC, and ActiveWindow runs when it does.
            Common.Ipc.StartServer(ActiveWindow);
        }

        /// <summary>
        /// Restores the window the same way a tray double-click does. Switching TopMost on and then
        /// off raises it above other windows without pinning it, unless pinning is on.
        /// </summary>
        void ActiveWindow()
        {
            notify_DoubleClick(null, null);
            this.TopMost = true;
            this.TopMost = false;
            if (stickyFlag) this.TopMost = true;
        }

        /// <summary>
        /// Images are chosen by control Name, so these cases must match the designer names. Unknown
        /// names are ignored, and a sender that is not a Button makes btn null.
        /// </summary>
        private void btn_MouseLeave(object sender, EventArgs e)
        {
            var btn = sender as Button;
            switch (btn.Name)
            {
                case "btnSetting":
                    btn.BackgroundImage = Properties.Resources.setting;
                    break;
                case "btnMin":
                    btn.BackgroundImage = Properties.Resources.min;
                    break;
                case "btnClose":
                    btn.BackgroundImage = Properties.Resources.min;
                    break;
                default:
                    break;
            }
        }

        private void btn_MouseEnter(object sender, EventArgs e)
        {
            var btn = sender as Button;
            switch (btn.Name)
            {
                case "btnSetting":
                    btn.BackgroundImage = Properties.Resources.setting_hover;
                    break;
                case "btnMin":
                    btn.BackgroundImage = Properties.Resources.min_hover;
                    break;
                case "btnClose":
                    btn.BackgroundImage = Properties.Resources.min_hover;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// btnMin hides the window to the tray, while btnClose only minimizes it. Neither one
        /// closes the form.
        /// </summary>
        private void btn_Click(object sender, EventArgs e)
        {
            var btn = sender as Button;
            switch (btn.Name)
            {
                case "btnSetting":
                    this.ShowSetting();
                    break;
                case "btnMin":
                    Hide();
                    break;
                case "btnClose":
                    this.WindowState = FormWindowState.Minimized;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Any open settings window is closed before a fresh one opens, so WindowManager tracks at
        /// most one. ShowReference below follows the same pattern.
        /// </summary>
        public void ShowSetting()
        {
            if (WindowManager.SettingWindow != null)
            {
                WindowManager.SettingWindow.Close();
                WindowManager.SettingWindow = null;
            }
            WindowManager.SettingWindow = new SettingWindow();
            WindowManager.SettingWindow.Show();
        }

        public void ShowReference()
        {
            if (WindowManager.RefWindow != null)
            {
                WindowManager.RefWindow.Close();
                WindowManager.RefWindow = null;
            }
            WindowManager.RefWindow = new ReferenceWindow();
            WindowManager.RefWindow.Show();
        }

        /// <summary>
        /// The timer disables itself first, so the version check runs once, about 5 s after start.
        /// When IsUpdateConfirm is set the user must answer Yes, otherwise the update starts at
        /// once.
        /// </summary>
        private void timerUpd_Tick(object sender, EventArgs e)
        {
            timerUpd.Enabled = false;
            if (AutoUpdate.CheckVersion())
            {
                if (AppContext.Profile.IsUpdateConfirm)
                {
                    if (MessageBox.Show("发现新版本是否升级？如果需要升级新版本，请\r\n保存所有数据后，点击【是】，否则点【否】", "FenleVia", MessageBoxButtons.YesNo) == DialogResult.Yes)
                    {
                        UpdateApp();
                    }
                }
                else
                {
                    UpdateApp();
                }
            }
        }

        /// <summary>
        /// The timer stops on entry, so each restart gives exactly one delayed run, and the latest
        /// action wins.
        /// </summary>
        private void timer_Tick(object sender, EventArgs e)
        {
            timer.Stop();

            if (action == 0)
            {
                // While the tree tip window is visible, docking waits and the timer is restarted
                // to try again.
                if (WindowManager.TreeTipWindow != null && WindowManager.TreeTipWindow.Opacity > 0)
                {
                    timer.Start();
                    return;
                }
                var pos = Cursor.Position;
                // Docks only when the report window is hidden or minimized, the cursor is outside
                // the window and the window is not minimized.
                if ((!WindowManager.ReportWindow.Visible || WindowManager.ReportWindow.WindowState == FormWindowState.Minimized) &&
                    (pos.X < Left || pos.X > Left + Width || pos.Y < Top || pos.Y > Top + Height) && WindowState != FormWindowState.Minimized)
                {
                    // The extents start at 0, so they always include the origin. left is the
                    // smallest screen Left and right is the largest screen Right across all
                    // monitors. Vertical docking uses the current screen's top.
                    var allScreens = Screen.AllScreens;
                    var left = 0;
                    var right = 0;
                    var top = 0;
                    var topScr = Screen.FromHandle(this.Handle).Bounds.Top;
                    foreach (var scr in allScreens)
                    {
                        if (scr.Bounds.Top < top)
                        {
                            top = scr.Bounds.Top;
                        }
                        if (scr.Bounds.Left < left)
                        {
                            left = scr.Bounds.Left;
                        }
                        if (scr.Bounds.Right > right)
                        {
                            right = scr.Bounds.Right;
                        }
                    }

                    // The right edge is checked first, then top, then left. For a right dock with
                    // right = 1920, a window whose right side passes 1915 moves to Left = 1915,
                    // leaving a 5 px strip visible and TopMost on so the strip stays reachable.
                    if (Left + Width > right - 5)
                    {
                        Left = right - 5;
                        isHidden = true;
                        hidenDirect = Common.HidenDirect.Right;
                        TopMost = true;
                    }
                    else if (Top < topScr + 5)
                    {
                        // For Height 900 on a screen with top 0, no toolbar gives Top = -895,
                        // leaving 5 px showing. With a toolbar at Dpi 1.5 it gives -900 + 2 + 50 =
                        // -848, so the toolbar band stays in view.
                        Top = topScr - Height + (AppContext.HasToolBar ? 2 : 5) + (AppContext.HasToolBar ? (int)Math.Ceiling(33 * AppContext.Dpi) : 0);
                        isHidden = true;
                        hidenDirect = Common.HidenDirect.Top;
                        TopMost = true;
                    }
                    else if (Left < left + 5)
                    {
                        Left = left - Width + 5;
                        isHidden = true;
                        hidenDirect = Common.HidenDirect.Left;
                        TopMost = true;
                    }
                    else
                    {
                        // Away from every edge the window stays put and counts as not hidden.
                        isHidden = false;
                    }

                }
            }
            else if (action == 1)
            {
                // Restoring sets the window flush against the edge it was docked on, using the
                // same multi-screen extents as the docking branch.
                if (isHidden)
                {
                    var allScreens = Screen.AllScreens;
                    var left = 0;
                    var right = 0;
                    var top = 0;
                    var topScr = Screen.FromHandle(this.Handle).Bounds.Top;
                    foreach (var scr in allScreens)
                    {
                        if (scr.Bounds.Top < top)
                        {
                            top = scr.Bounds.Top;
                        }
                        if (scr.Bounds.Left < left)
                        {
                            left = scr.Bounds.Left;
                        }
                        if (scr.Bounds.Right > right)
                        {
                            right = scr.Bounds.Right;
                        }
                    }
                    if (hidenDirect == Common.HidenDirect.Left)
                    {
                        Left = left;
                        isHidden = false;
                    }
                    else if (hidenDirect == Common.HidenDirect.Right)
                    {
                        Left = right - Width;
                        isHidden = false;
                    }

                    if (hidenDirect == Common.HidenDirect.Top)
                    {
                        Top = topScr;
                        isHidden = false;
                    }
                }
                // Without pinning, TopMost is dropped after the restore, so the docking-time
                // TopMost does not remain.
                if (!stickyFlag)
                {
                    this.TopMost = false;
                }
            }
        }

        /// <summary>
        /// UseShellExecute lets the shell open the PacsUrl value, for example in the default
        /// browser for a URL.
        /// </summary>
        private void OpenPacs_Click(object sender, EventArgs e)
        {
            Process.Start(new ProcessStartInfo
            {
                FileName = AppContext.PacsUrl,
                UseShellExecute = true
            });
        }

        /// <summary>
        /// Clears the saved bounds and keeps Closed from writing new ones, then starts a new
        /// instance of this executable and exits. The new instance falls back to the default
        /// layout.
        /// </summary>
        private void ResetLocMenu_Click(object sender, EventArgs e)
        {
            LocationHelper.Clean();
            locFlag = false;
            Process.Start(Process.GetCurrentProcess().MainModule.FileName);
            Application.Exit();
        }

        private void CloseMenu_Click(object sender, EventArgs e)
        {
            closeFlag = true;
            Close();
        }

        /// <summary>
        /// The tray tooltip shows the version of the assembly that contains AutoUpdate, on a second
        /// line.
        /// </summary>
        string GetVer()
        {
            var assembly = typeof(AutoUpdate).Assembly.GetName();
            return string.Format("FenleVia Client\r\n      {0}", assembly.Version);
        }

        /// <summary>
        /// A failed update is reported in a message box, not thrown into the timer handler.
        /// </summary>
        void UpdateApp()
        {
            try
            {
                AutoUpdate.Update();
            }
            catch (Exception ex)
            {
                MessageBox.Show("升级失败！错误信息：" + ex.Message);
            }
        }

        /// <summary>
        /// ExecuteScriptAsync with a name and arguments calls that JavaScript function with the
        /// arguments serialized. Only ExamDesc is sent.
        /// </summary>
        public void SetPacsInfo(PacsInfo info)
        {
            browser.ExecuteScriptAsync("setHighFrequencyTree", info.ExamDesc);
        }

        /// <summary>
        /// The list is sent as one JSON string argument, so the page gets a string to parse, not an
        /// array.
        /// </summary>
        public void SetPacsInfoList(List<PacsInfo> info)
        {
            var str = JsonConvert.SerializeObject(info);
            browser.ExecuteScriptAsync("SetPacsInfoList", str);
        }


        /// <summary>
        /// Shows and un-minimizes the window. If it was set to dock, action changes to 1 and the
        /// timer restarts so the next tick brings it back from the edge. A visible report window is
        /// restored and raised after the main window.
        /// </summary>
        private void notify_DoubleClick(object sender, EventArgs e)
        {
            Visible = true; WindowState = FormWindowState.Normal;
            if (action == 0)
            {
                action = 1;
                timer.Stop(); timer.Start();
            }
            Common.Win32.SetForegroundWindow(this.Handle);
            if (WindowManager.ReportWindow != null && WindowManager.ReportWindow.Visible)
            {
                WindowManager.ReportWindow.WindowState = FormWindowState.Normal;
                Common.Win32.SetForegroundWindow(WindowManager.ReportWindow.Handle);
            }
        }

        /// <summary>
        /// Leaving sets up a dock attempt one timer interval later. Re-entering before then
        /// replaces it with a restore.
        /// </summary>
        private void MainWindow_MouseLeave(object sender, EventArgs e)
        {
            action = 0;
            timer.Stop(); timer.Start();
        }

        private void MainWindow_MouseEnter(object sender, EventArgs e)
        {
            action = 1;
            timer.Stop(); timer.Start();
        }

        /// <summary>
        /// Closed runs after FormClosing let the close go ahead. The tray icon is disposed so it
        /// does not stay in the notification area, and the page is told to log out.
        /// </summary>
        private void MainWindow_Closed(object sender, EventArgs e)
        {
            notify.Dispose();
            browser.ExecuteScriptAsync("logout()");
            Rectangle reportRect;
            // RestoreBounds is used for minimized or maximized windows, so the saved rectangle is
            // always the normal-state size and position.
            if (WindowManager.ReportWindow.WindowState == FormWindowState.Normal)
            {
                reportRect = new
                    Rectangle(
                    WindowManager.ReportWindow.Left,
                    WindowManager.ReportWindow.Top,
                    WindowManager.ReportWindow.Width,
                    WindowManager.ReportWindow.Height);
            }
            else
            {
                reportRect = new
                  Rectangle(
                  WindowManager.ReportWindow.RestoreBounds.Left,
                  WindowManager.ReportWindow.RestoreBounds.Top,
                  WindowManager.ReportWindow.RestoreBounds.Width,
                  WindowManager.ReportWindow.RestoreBounds.Height);
            }

            Rectangle mainRect;
            if (WindowState == FormWindowState.Normal)
            {
                mainRect = new
                    Rectangle(
                    Left,
                    Top,
                    Width,
                    Height);
            }
            else
            {
                mainRect = new
                    Rectangle(
                    RestoreBounds.Left,
                    RestoreBounds.Top,
                    RestoreBounds.Width,
                    RestoreBounds.Height);
            }

            // The order is main then report, which the constructor relies on when it reads index
            // 0. Nothing is saved after a location reset.
            var rectList = new List<Rectangle>();
            if (locFlag)
            {
                rectList.Add(mainRect);
                rectList.Add(reportRect);
                LocationHelper.SaveInfo(rectList);
            }
        }

        /// <summary>
        /// Any earlier registration is closed first, so a null or empty key just unregisters and
        /// returns true. Modifiers are found by case-insensitive substring anywhere in the text.
        /// success is captured by the delegate, and Invoke is synchronous, so it is final before
        /// the return.
        /// </summary>
        public bool SetShowAppHotKey(string key)
        {
            var success = true;
            Invoke((Action)delegate ()
            {
                if (hotKeyShowApp != null)
                {
                    hotKeyShowApp.Close();
                    hotKeyShowApp = null;
                }
                if (!string.IsNullOrEmpty(key))
                {
                    var keyFlag = HotKey.KeyFlags.MOD_None;
                    if (key.ToLower().Contains("ctrl"))
                    {
                        keyFlag = keyFlag | HotKey.KeyFlags.MOD_CONTROL;
                    }
                    if (key.ToLower().Contains("alt"))
                    {

                        keyFlag = keyFlag | HotKey.KeyFlags.MOD_ALT;
                    }
                    if (key.ToLower().Contains("shift"))
                    {
                        keyFlag = keyFlag | HotKey.KeyFlags.MOD_SHIFT;
                    }
                    // The key is the text after the last '+', title-cased to match a Keys member
                    // name. For example, "ctrl+alt+f1" becomes "F1". A name that is not a Keys
                    // member throws from Enum.Parse and gives false.
                    var keyString = key.Split("+").Last().Trim().ToLower();
                    keyString = Thread.CurrentThread.CurrentCulture.TextInfo.ToTitleCase(keyString);
                    try
                    {
                        var keyCode = (Keys)Enum.Parse(typeof(Keys), keyString);
                        hotKeyShowApp = new HotKey(this, keyFlag, keyCode);
                        hotKeyShowApp.OnHotKey += ShowAppHandler;
                    }
                    catch
                    {
                        success = false;
                    }
                }
            });
            return success;
        }

        /// <summary>
        /// Same parsing and replacement rules as SetShowAppHotKey, bound to AddReportHandler.
        /// </summary>
        public bool SetAddReportHotKey(string key)
        {
            var success = true;
            Invoke((Action)delegate ()
            {
                if (hotKeyAddReport != null)
                {
                    hotKeyAddReport.Close();
                    hotKeyAddReport = null;
                }
                if (!string.IsNullOrEmpty(key))
                {
                    var keyFlag = HotKey.KeyFlags.MOD_None;
                    if (key.ToLower().Contains("ctrl"))
                    {
                        keyFlag = keyFlag | HotKey.KeyFlags.MOD_CONTROL;
                    }
                    if (key.ToLower().Contains("alt"))
                    {
                        keyFlag = keyFlag | HotKey.KeyFlags.MOD_ALT;
                    }
                    if (key.ToLower().Contains("shift"))
                    {
                        keyFlag = keyFlag | HotKey.KeyFlags.MOD_SHIFT;
                    }
                    var keyString = key.Split("+").Last().Trim().ToLower();
                    keyString = Thread.CurrentThread.CurrentCulture.TextInfo.ToTitleCase(keyString);
                    try
                    {
                        var keyCode = (Keys)Enum.Parse(typeof(Keys), keyString);
                        hotKeyAddReport = new HotKey(this, keyFlag, keyCode);
                        hotKeyAddReport.OnHotKey += AddReportHandler;
                    }
                    catch
                    {
                        success = false;
                    }
                }
            });
            return success;
        }

        /// <summary>
        /// Same parsing and replacement rules as SetShowAppHotKey, bound to AddReportNewHandler.
        /// The constructor calls this only when OCR is enabled.
        /// </summary>
        public bool SetAddReportNewHotKey(string key)
        {
            var success = true;
            Invoke((Action)delegate () {
                if (hotKeyAddNewReport != null)
                {
                    hotKeyAddNewReport.Close();
                    hotKeyAddNewReport = null;
                }
                if (!string.IsNullOrEmpty(key))
                {
                    var keyFlag = HotKey.KeyFlags.MOD_None;
                    if (key.ToLower().Contains("ctrl"))
                    {
                        keyFlag = keyFlag | HotKey.KeyFlags.MOD_CONTROL;
                    }
                    if (key.ToLower().Contains("alt"))
                    {
                        keyFlag = keyFlag | HotKey.KeyFlags.MOD_ALT;
                    }
                    if (key.ToLower().Contains("shift"))
                    {
                        keyFlag = keyFlag | HotKey.KeyFlags.MOD_SHIFT;
                    }
                    var keyString = key.Split("+").Last().Trim().ToLower();
                    keyString = Thread.CurrentThread.CurrentCulture.TextInfo.ToTitleCase(keyString);
                    try
                    {
                        var keyCode = (Keys)Enum.Parse(typeof(Keys), keyString);
                        hotKeyAddNewReport = new HotKey(this, keyFlag, keyCode);
                        hotKeyAddNewReport.OnHotKey += AddReportNewHandler;
                    }
                    catch
                    {
                        success = false;
                    }
                }
            });
            return success;
        }

        /// <summary>
        /// Works as a toggle. A minimized, hidden or docking-bound window (action 0) is shown and
        /// pulled back from the edge. Otherwise the main window and any visible report window are
        /// minimized.
        /// </summary>
        void ShowAppHandler()
        {
            if (this.WindowState == FormWindowState.Minimized || !this.Visible || action == 0)
            {
                this.Visible = true;
                this.WindowState = FormWindowState.Normal;
                if (action == 0)
                {
                    action = 1;
                    timer.Stop();
                    timer.Start();
                }
                Common.Win32.SetForegroundWindow(this.Handle);
                if (WindowManager.ReportWindow != null && WindowManager.ReportWindow.Visible)
                {
                    Common.Win32.SetForegroundWindow(WindowManager.ReportWindow.Handle);
                    WindowManager.ReportWindow.WindowState = FormWindowState.Normal;
                }
            }
            else
            {
                this.WindowState = FormWindowState.Minimized;
                if (WindowManager.ReportWindow != null && WindowManager.ReportWindow.Visible)
                {
                    WindowManager.ReportWindow.WindowState = FormWindowState.Minimized;
                }
            }
        }

        /// <summary>
        /// Counts as logged in when the browser address contains /tree or /templates.
        /// </summary>
        bool IsLogin()
        {
            return this.browser.Address.Contains("/tree") || this.browser.Address.Contains("/templates");
        }

        /// <summary>
        /// Unlike AddReportHandler, this leaves WindowState alone. OcrNewFlag is set only when the
        /// page is logged in and AddReportNew is about to run.
        /// </summary>
        void AddReportNewHandler()
        {
            this.Visible = true;
            if (action == 0)
            {
                action = 1;
                timer.Stop();
                timer.Start();
            }
            Common.Win32.SetForegroundWindow(this.Handle);
            if (IsLogin())
            {
                AppContext.OcrNewFlag = true;
                ProxyManager.TreeTipProxy.AddReportNew();
            }
        }

        /// <summary>
        /// OcrNewFlag is cleared even when not logged in. AddReport is called only after IsLogin
        /// passes.
        /// </summary>
        void AddReportHandler()
        {
            this.Visible = true;
            this.WindowState = FormWindowState.Normal;
            if (action == 0)
            {
                action = 1;
                timer.Stop();
                timer.Start();
            }
            AppContext.OcrNewFlag = false;
            Common.Win32.SetForegroundWindow(this.Handle);
            if (IsLogin())
            {
                ProxyManager.TreeTipProxy.AddReport();
            }
        }

        /// <summary>
        /// Lets outside code ask for the same delayed dock that leaving the window with the mouse
        /// causes.
        /// </summary>
        public void AutoHide()
        {
            action = 0;
            timer.Stop();
            timer.Start();
        }

        /// <summary>
        /// 关闭程序
        /// </summary>
        public void InvokeClose()
        {
            // Close runs with closeFlag unchanged, so the result depends on the close reason that
            // FormClosing sees.
            this.Invoke((Action)delegate ()
            {
                Close();
            });
        }

        /// <summary>
        ///最小化程序
        /// </summary>
        public void InvokeMinimize()
        {
            this.Invoke((Action)delegate ()
            {
                WindowState = FormWindowState.Minimized;
            });
        }

        /// <summary>
        ///显示TnM帮助
        /// </summary>
        /// <param name="tnmId"></param>
        public void ShowTnmRef(string tnmId, string title)
        {
            // The report window's pixel bounds are divided by Dpi for TnmRefWin. With Left 1000,
            // Width 600 and Dpi 1.5, x = 1594 / 1.5 ≈ 1062.7. The -6 and +6 overlap the report
            // window's right side and extend the height slightly.
            this.Invoke(new Action(() =>
            {
                if (WindowManager.TnmRefWin != null)
                {
                    WindowManager.TnmRefWin.Close();
                    WindowManager.TnmRefWin = null;
                }
                WindowManager.TnmRefWin = new TnmRefWindow();
                var x = (WindowManager.ReportWindow.Left + WindowManager.ReportWindow.Width - 6) / AppContext.Dpi;
                var y = (WindowManager.ReportWindow.Top) / AppContext.Dpi;
                var height = (WindowManager.ReportWindow.Height + 6) / AppContext.Dpi;
                WindowManager.TnmRefWin.ShowRef(tnmId, title, height, x, y);
            }));
        }

        /// <summary>
        /// Unlike ShowTnmRef, this uses pixel values directly. The window opens 480 px wide against
        /// the report window's right side, at the same top and height, replacing any earlier
        /// instance.
        /// </summary>
        public void ShowTnm(string tnmId)
        {
            this.Invoke(new Action(() =>
            {
                if (WindowManager.TnmWin != null)
                {
                    WindowManager.TnmWin.Close();
                    WindowManager.TnmWin = null;
                }
                WindowManager.TnmWin = new TnmWindow(tnmId);
                var left = WindowManager.ReportWindow.Left + WindowManager.ReportWindow.Width;
                var top = WindowManager.ReportWindow.Top;
                var height = WindowManager.ReportWindow.Height;
                WindowManager.TnmWin.Height = height;
                WindowManager.TnmWin.Width = 480;
                WindowManager.TnmWin.Left = left;
                WindowManager.TnmWin.Top = top;
                WindowManager.TnmWin.Show();
            }));
        }

        /// <summary>
        /// Closing and clearing the reference together lets ShowSetting open a new one later.
        /// </summary>
        public void CloseSetting()
        {
            this.Invoke(new Action(() =>
            {
                if (WindowManager.SettingWindow != null)
                {
                    WindowManager.SettingWindow.Close();
                    WindowManager.SettingWindow = null;
                }
            }));
        }

        /// <summary>
        /// The designer shares this handler among the logo, the header panel and the bottom picture
        /// box. Only a left-button move starts the drag.
        /// </summary>
        private void picLogo_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                ReleaseCapture();
                // 0xA1 with HTCAPTION is WM_NCLBUTTONDOWN on the caption. After releasing capture,
                // this lets the borderless window be dragged by its logo and header.
                SendMessage(this.Handle, 0xA1, HTCAPTION, 0);
            }
        }

        /// <summary>
        /// Turns off AppContext.IsAutoCopying first. An empty or null AppContext.Dfe leaves the
        /// clipboard as it was. btnCopyDce_Click does the same with Dce.
        /// </summary>
        private void btnCopyDfe_Click(object sender, EventArgs e)
        {
            AppContext.IsAutoCopying = false;
            if (!string.IsNullOrEmpty(AppContext.Dfe))
            {
                Clipboard.SetText(AppContext.Dfe);
            }
        }

        private void btnCopyDce_Click(object sender, EventArgs e)
        {
            AppContext.IsAutoCopying = false;
            if (!string.IsNullOrEmpty(AppContext.Dce))
            {
                Clipboard.SetText(AppContext.Dce);
            }
        }
        /// <summary>
        /// SWP_NOSIZE with SWP_NOMOVE changes only the z-order of every open WinForms form.
        /// TnmRefWin is set through its own Topmost property, since it is updated separately. The
        /// new state is saved to the profile at once.
        /// </summary>
        private void btnSticky_Click(object sender, EventArgs e)
        {
            stickyFlag = !stickyFlag;
            var image = stickyFlag ? Properties.Resources.sticky1 : Properties.Resources.sticky0;
            btnSticky.BackgroundImage = image;
            foreach (var item in Application.OpenForms)
            {
                var win = item as Form;
                Common.Win32.SetWindowPos(win.Handle, stickyFlag ? Common.Win32.HWND_TOPMOST : Common.Win32.HWND_NOTOPMOST, 0, 0, 0, 0, //resize 标识 
                                                          Common.Win32.SWP_NOSIZE | Common.Win32.SWP_NOMOVE); //显示TopMost窗口，同理，如果使用W_NOTOPMOST参数可以隐藏指定的TopMost窗口
            }
            if (WindowManager.TnmRefWin != null)
            {
                WindowManager.TnmRefWin.Topmost = stickyFlag;
            }

            AppContext.Profile.IsTopMost = stickyFlag;
            Common.ProfileHelper.SaveProfile(AppContext.Profile);
        }

        /// <summary>
        /// Creates the browser window on first use, restores it maximized if minimized, then
        /// navigates. A closed window that is still referenced is not recreated here.
        /// </summary>
        public void BrowserUrl(string url)
        {
            this.Invoke(new Action(() =>
            {
                if (WindowManager.BrowserWin == null)
                {
                    WindowManager.BrowserWin = new BrowserForm();
                    WindowManager.BrowserWin.Show();
                }
                if (WindowManager.BrowserWin.WindowState == FormWindowState.Minimized)
                {
                    WindowManager.BrowserWin.WindowState = FormWindowState.Maximized;
                }
                WindowManager.BrowserWin.NavUrl(url);
            }));
        }

        /// <summary>
        /// Each tracked window is closed if it still exists and its reference is cleared, so later
        /// Show calls build new ones. TnmRefWin is closed without a disposed check. The report
        /// window is only hidden, since it is created once at startup.
        /// </summary>
        public void Logout()
        {
            this.Invoke(new Action(() =>
            {
                if (WindowManager.BrowserWin != null)
                {
                    if (!WindowManager.BrowserWin.IsDisposed)
                    {
                        WindowManager.BrowserWin.Close();
                    }
                    WindowManager.BrowserWin = null;
                }
                if (WindowManager.SettingWindow != null)
                {
                    if (!WindowManager.SettingWindow.IsDisposed)
                    {
                        WindowManager.SettingWindow.Close();
                    }
                    WindowManager.SettingWindow = null;
                }
                if (WindowManager.EditorWindow != null)
                {
                    if (!WindowManager.EditorWindow.IsDisposed)
                    {
                        WindowManager.EditorWindow.Close();
                    }
                    WindowManager.EditorWindow = null;
                }
                if (WindowManager.RefWindow != null)
                {
                    if (!WindowManager.RefWindow.IsDisposed)
                    {
                        WindowManager.RefWindow.Close();
                    }
                    WindowManager.RefWindow = null;
                }
                if (WindowManager.TnmRefWin != null)
                {
                    WindowManager.TnmRefWin.Close();
                    WindowManager.TnmRefWin = null;
                }
                if (WindowManager.AgentWindow != null)
                {
                    if (!WindowManager.AgentWindow.IsDisposed)
                    {
                        WindowManager.AgentWindow.Close();
                    }
                    WindowManager.AgentWindow = null;
                }
                if (WindowManager.TnmWin != null)
                {
                    if (!WindowManager.TnmWin.IsDisposed)
                    {
                        WindowManager.TnmWin.Close();
                    }
                    WindowManager.TnmWin = null;
                }
                WindowManager.ReportWindow.Hide();
            }));
        }
    }
}
