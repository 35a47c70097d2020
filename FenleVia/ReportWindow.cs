/*
 * Hosts a borderless window whose content is a ChromiumWebBrowser page loaded from the server URL,
 * with small native buttons for minimize, close and a hidden "mark" action. The constructor sizes
 * and centers the form, registers itself and its browser with WindowManager and BrowserManager,
 * and defers proxy registration and page loading to the Load event. Other code pushes data into
 * the page by serializing objects to JSON and calling page functions through ExecuteScriptAsync.
 * Closing never destroys the form: it is only hidden, and later InvokeShow brings it back, placing
 * it from saved bounds on the first show only. The mark button hides the main window, minimizes
 * this one and, through a one-shot timer, starts OcrLabel.exe.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using CefSharp;
using CefSharp.WinForms;
using Newtonsoft.Json;
using FenleVia.Common;
using FenleVia.Model;
using FenleVia.Proxies;
using SystemParameters = System.Windows.SystemParameters;

namespace FenleVia
{
    /// <summary>
    /// 报告窗口
    /// </summary>
    public class ReportWindow : BaseForm
    {
        /// <summary>
        /// One-shot delay timer: it stays disabled until btnMark_Click enables it, and Timer_Tick
        /// disables it again before starting the external program.
        /// </summary>
        private System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
        SolidBrush titleBrush;
        /// <summary>
        /// Set after the first InvokeShow, so saved or centered placement is applied only once and
        /// later shows keep whatever position the user left.
        /// </summary>
        private bool shownFlag;
        private IContainer components;
        private ChromiumWebBrowser browser;
        private CustomButton btnClose;
        private CustomButton btnMin;
        private PictureBox picLogo;
        private Button btnMark;

        public ReportWindow()
        {
            InitializeComponent();
            timer.Enabled = false;
            timer.Interval = 500;
            timer.Tick += Timer_Tick;

            ShowInTaskbar = true;
            browser.MenuHandler = new MenuHandler(false);
            browser.DownloadHandler = new DownloadHandler();
            this.MinimumSize = new System.Drawing.Size(600, 560);
            // Takes 2/5 of the primary screen width and 3/5 of its height; for example, 1920x1080
            // gives 768x648, then Left = (1920-768)/2 = 576 and Top = (1080-648)/2 = 216. Math.Max
            // centers using at least the 600x560 minimum.
            Width = (int)SystemParameters.PrimaryScreenWidth * 2 / 5;
            Height = (int)SystemParameters.PrimaryScreenHeight * 3 / 5;
            int width = Math.Max(Width, 600);
            Left = ((int)SystemParameters.PrimaryScreenWidth - width) / 2;
            int height = Math.Max(Height, 560);
            Top = ((int)SystemParameters.PrimaryScreenHeight - height) / 2;
            // Registers this instance globally so proxies and other windows reach it through
            // WindowManager.ReportWindow; InvokeShow and btnMark_Click read it back.
            WindowManager.ReportWindow = this;
            BrowserManager.ReportBrowser = this.browser;
            Load += ReportWindow_Load;
        }

        /// <summary>
        /// 显示标注按钮
        /// </summary>
        public void ShowMarkBtn()
        {
            btnMark.Visible = true;
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            // Disabled first so the program is launched once per click rather than every 500 ms.
            timer.Enabled = false;
            System.Diagnostics.Process.Start(System.AppDomain.CurrentDomain.BaseDirectory + "OcrLabel.exe");
        }

        private void ReportWindow_Load(object sender, EventArgs e)
        {
            // Both proxies are registered before LoadUrl so page scripts can bind treeTipProxy and
            // utilsProxy once the page starts running.
            browser.JavascriptObjectRepository.Register("treeTipProxy", ProxyManager.TreeTipProxy, CefSharp.BindingOptions.DefaultBinder);
            browser.JavascriptObjectRepository.Register("utilsProxy", ProxyManager.UtilsProxy, CefSharp.BindingOptions.DefaultBinder);
            browser.JavascriptObjectRepository.ObjectBoundInJavascript += (h, m) =>
            {
            };
            // The page URL is the server URL plus a "t" query value from AppContext.RndStr and the
            // "#/index" fragment.
            browser.LoadUrl(AppContext.ServerUrl + "?t=" + AppContext.RndStr+ "#/index");
        }

        /// <summary>
        /// 重写关闭事件
        /// </summary>
        /// <param name="e"></param>
        protected override void OnClosing(CancelEventArgs e)
        {
            // Cancelling the close keeps the form and its browser alive for reuse; the window is
            // only hidden, so Dispose is not reached through the close button.
            Hide();
            e.Cancel = true;
        }

        /// <summary>
        /// PACS信息
        /// </summary>
        /// <param name="info"></param>
        public void SetPacsInfoList(List<PacsInfo> info)
        {
            // The whole list goes to the page as one JSON string argument of the page function
            // SetPacsInfoList.
            string res = JsonConvert.SerializeObject(info);
            browser.ExecuteScriptAsync("SetPacsInfoList", res);
        }

        /// <summary>
        /// 控件鼠标离开事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btn_MouseLeave(object sender, EventArgs e)
        {
            Button button = sender as Button;
            // Chooses the normal image by control Name; names not listed leave the button
            // unchanged.
            switch (button.Name)
            {
                case "btnSetting":
                    button.BackgroundImage = Properties.Resources.setting;
                    break;
                case "btnMin":
                    button.BackgroundImage = Properties.Resources.min;
                    break;
                case "btnClose":
                    button.BackgroundImage = Properties.Resources.close;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// 控件鼠标经过事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btn_MouseEnter(object sender, EventArgs e)
        {
            Button button = sender as Button;
            // Chooses the hover image by control Name, mirroring btn_MouseLeave so leaving
            // restores the image set here.
            switch (button.Name)
            {
                case "btnSetting":
                    button.BackgroundImage = Properties.Resources.setting_hover;
                    break;
                case "btnMin":
                    button.BackgroundImage = Properties.Resources.min_hover;
                    break;
                case "btnClose":
                    button.BackgroundImage = Properties.Resources.close_hover;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// 控件单击事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btn_Click(object sender, EventArgs e)
        {
            Button button = sender as Button;
            switch (button.Name)
            {
                case "btnMin":
                    InvokeMinimize();
                    break;
                case "btnClose":
                    // The close button hides the window through the same path as the public
                    // InvokeHidden, which also calls AutoHide on the main window.
                    InvokeHidden();
                    break;
                default:
                    break;
            }
        }

        public void InvokeHidden()
        {
            // Invoke runs the body on the form's UI thread and blocks until it finishes, so this
            // method can be called from other threads once the handle exists.
            Invoke(new Action(() =>
            {
                Hide();
                WindowManager.MainWindow.AutoHide();
            }));
        }

        public void InvokeShow()
        {
            Invoke(new Action(() =>
            {
                var currentScreen = Screen.PrimaryScreen;
                var frmReport = WindowManager.ReportWindow;
                if (!frmReport.Visible && !shownFlag)
                {
                    bool flag = false;
                    // Only the second saved rectangle is used, and only if its Left is not -5000
                    // and it still overlaps the virtual screen, so bounds from a monitor that is
                    // no longer attached are ignored.
                    if (AppContext.Locations?.Count > 1)
                    {
                        if (AppContext.Locations[1].Left != -5000)
                        {
                            var oldrect = AppContext.Locations[1];
                            if (oldrect.IntersectsWith(SystemInformation.VirtualScreen))
                            {
                                Left = oldrect.Left;
                                Top = oldrect.Top;
                                Width = oldrect.Width;
                                Height = oldrect.Height;
                                flag = true;
                            }
                        }
                    }

                    // Without usable saved bounds the form is centered on the primary screen's
                    // working area at its current size.
                    if (!flag)
                    {
                        int left = currentScreen.WorkingArea.X + (currentScreen.WorkingArea.Width - frmReport.Width) / 2;
                        int top = currentScreen.WorkingArea.Y + (currentScreen.WorkingArea.Height - frmReport.Height) / 2;
                        Left = left;
                        Top = top;
                    }
                }

                //如果当前窗口没有显示，则显示
                if (!Visible)
                {
                    Show();
                }

                //如果当前报告窗口是最小化的 则恢复
                if (WindowState == FormWindowState.Minimized)
                {
                    // RestoreBounds is read before leaving the minimized state; if those bounds
                    // are off every screen, the restored form is recentered on the primary working
                    // area.
                    var rc = frmReport.RestoreBounds;
                    WindowState = FormWindowState.Normal;
                    if (!rc.IntersectsWith(SystemInformation.VirtualScreen))
                    {
                        int left = currentScreen.WorkingArea.X + (currentScreen.WorkingArea.Width - frmReport.Width) / 2;
                        int top = currentScreen.WorkingArea.Y + (currentScreen.WorkingArea.Height - frmReport.Height) / 2;
                        Left = left;
                        Top = top;
                    }
                }
                else
                {
                    //窗口显示到最前面
                    Win32.SetForegroundWindow(Handle);
                }
            }));

            // Set after the synchronous Invoke returns, so the placement block above runs for the
            // first call only.
            shownFlag = true;
        }

        /// <summary>
        /// PACS信息
        /// </summary>
        /// <param name="info"></param>
        public void SetPacsInfo(PacsInfo info)
        {
            string res = JsonConvert.SerializeObject(info);
            browser.ExecuteScriptAsync($"setPacsInfo", res);
        }

        /// <summary>
        /// 插入报告
        /// </summary>
        public void InsertReport()
        {
            // Asks the page to insert the report, then closes the tree tip by passing the JSON
            // {"Init":true} to the tree-tip proxy.
            browser.ExecuteScriptAsync($"insertReport();");
            object s = new { Init = true };
            ProxyManager.TreeTipProxy.CloseTreeTip(JsonConvert.SerializeObject(s));
        }

        public void InvokeMinimize()
        {
            Invoke(new Action(() =>
            {
                // Minimizing also asks the main window to AutoHide, the same as hiding does.
                WindowState = FormWindowState.Minimized;
                WindowManager.MainWindow.AutoHide();
            }));
        }

        #region 标注

        private void picLogo_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                // While the left button is held over the logo, capture is released and a message
                // carrying HTCAPTION is sent to this form, so the borderless form can be dragged
                // by its logo.
                ReleaseCapture();
                SendMessage(Handle, 0xA1, HTCAPTION, 0);
            }
        }


        private void btnMark_Click(object sender, EventArgs e)
        {
            // The main window is hidden and this window minimized first; the timer then starts
            // OcrLabel.exe about 500 ms later.
            WindowManager.MainWindow.Hide();
            if (WindowManager.ReportWindow.Visible)
            {
                WindowManager.ReportWindow.WindowState = FormWindowState.Minimized;
            }
            timer.Enabled = true;
        }

        #endregion

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The browser is anchored on all sides so it resizes with the form, while the buttons are
        /// anchored top-right. ShowInTaskbar is set false here, but the constructor later sets it
        /// to true, and btnMark stays hidden until ShowMarkBtn is called.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(ReportWindow));
            this.browser = new ChromiumWebBrowser();
            this.btnClose = new CustomButton();
            this.btnMin = new CustomButton();
            this.picLogo = new PictureBox();
            this.btnMark = new Button();
            ((ISupportInitialize)(this.picLogo)).BeginInit();
            this.SuspendLayout();
            // 
            // browser
            // 
            this.browser.ActivateBrowserOnCreation = false;
            this.browser.Anchor = ((AnchorStyles)((((AnchorStyles.Top | AnchorStyles.Bottom) | AnchorStyles.Left) | AnchorStyles.Right)));
            this.browser.Location = new System.Drawing.Point(2, 35);
            this.browser.Name = "browser";
            this.browser.Size = new System.Drawing.Size(1153, 669);
            this.browser.TabIndex = 2;
            // 
            // btnClose
            // 
            this.btnClose.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Right)));
            this.btnClose.BackColor = Color.Transparent;
            this.btnClose.BackgroundImage = Properties.Resources.close;
            this.btnClose.BackgroundImageLayout = ImageLayout.Zoom;
            this.btnClose.FlatAppearance.BorderSize = 0;
            this.btnClose.FlatAppearance.MouseDownBackColor = Color.Transparent;
            this.btnClose.FlatAppearance.MouseOverBackColor = Color.Transparent;
            this.btnClose.FlatStyle = FlatStyle.Flat;
            this.btnClose.Location = new System.Drawing.Point(1129, 11);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new System.Drawing.Size(14, 14);
            this.btnClose.TabIndex = 7;
            this.btnClose.UseVisualStyleBackColor = false;
            this.btnClose.Click += new EventHandler(this.btn_Click);
            this.btnClose.MouseEnter += new EventHandler(this.btn_MouseEnter);
            this.btnClose.MouseLeave += new EventHandler(this.btn_MouseLeave);
            // 
            // btnMin
            // 
            this.btnMin.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Right)));
            this.btnMin.BackColor = Color.Transparent;
            this.btnMin.BackgroundImage = Properties.Resources.min;
            this.btnMin.BackgroundImageLayout = ImageLayout.Zoom;
            this.btnMin.FlatAppearance.BorderSize = 0;
            this.btnMin.FlatAppearance.MouseDownBackColor = Color.Transparent;
            this.btnMin.FlatAppearance.MouseOverBackColor = Color.Transparent;
            this.btnMin.FlatStyle = FlatStyle.Flat;
            this.btnMin.Location = new System.Drawing.Point(1087, 9);
            this.btnMin.Name = "btnMin";
            this.btnMin.Size = new System.Drawing.Size(18, 18);
            this.btnMin.TabIndex = 6;
            this.btnMin.UseVisualStyleBackColor = false;
            this.btnMin.Click += new EventHandler(this.btn_Click);
            this.btnMin.MouseEnter += new EventHandler(this.btn_MouseEnter);
            this.btnMin.MouseLeave += new EventHandler(this.btn_MouseLeave);
            // 
            // picLogo
            // 
            this.picLogo.BackColor = Color.Transparent;
            this.picLogo.Image = Properties.Resources.logo;
            this.picLogo.Location = new System.Drawing.Point(5, 5);
            this.picLogo.Name = "picLogo";
            this.picLogo.Size = new System.Drawing.Size(100, 30);
            this.picLogo.SizeMode = PictureBoxSizeMode.Zoom;
            this.picLogo.TabIndex = 8;
            this.picLogo.TabStop = false;
            this.picLogo.MouseMove += new MouseEventHandler(this.picLogo_MouseMove);
            // 
            // btnMark
            // 
            this.btnMark.BackColor = Color.FromArgb(17, 91, 85);
            this.btnMark.FlatAppearance.BorderColor = Color.White;
            this.btnMark.FlatStyle = FlatStyle.Flat;
            this.btnMark.ForeColor = Color.White;
            this.btnMark.Location = new System.Drawing.Point(137, 2);
            this.btnMark.Name = "btnMark";
            this.btnMark.Size = new System.Drawing.Size(62, 32);
            this.btnMark.TabIndex = 9;
            this.btnMark.Text = "标注";
            this.btnMark.UseVisualStyleBackColor = false;
            this.btnMark.Visible = false;
            this.btnMark.Click += new EventHandler(this.btnMark_Click);
            // 
            // ReportWindow
            // 
            this.AutoScaleDimensions = new SizeF(7F, 17F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1157, 706);
            this.Controls.Add(this.btnMark);
            this.Controls.Add(this.picLogo);
            this.Controls.Add(this.btnClose);
            this.Controls.Add(this.btnMin);
            this.Controls.Add(this.browser);
            this.FormBorderStyle = FormBorderStyle.None;
            this.Icon = ((Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new Padding(4);
            this.Name = "ReportWindow";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "ReportWindow";
            ((ISupportInitialize)(this.picLogo)).EndInit();
            this.ResumeLayout(false);
        }
    }

}
