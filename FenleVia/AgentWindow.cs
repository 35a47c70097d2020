/*
 * Hosts an embedded Chromium browser in a borderless window that opens the agent route of the
 * configured server page and gives that page two script-callable proxy objects. The constructor
 * sizes and centres the window on the primary screen, publishes it and its browser through
 * WindowManager and BrowserManager, and wires Load and FormClosed. Load registers the proxies
 * before it navigates. The close button only hides the form, and the Invoke* methods run show,
 * hide and minimize on the UI thread so other threads can call them.
 */
using CefSharp.WinForms;
using FenleVia.Common;
using FenleVia.Proxies;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace FenleVia
{
    public class AgentWindow : BaseForm
    {
        private IContainer components;
        private ChromiumWebBrowser browser;
        private CustomButton btnClose;
        private CustomButton btnMin;
        private PictureBox picLogo;

        public AgentWindow()
        {
            InitializeComponent();

            // InitializeComponent sets ShowInTaskbar to false, so this later assignment is the one
            // that takes effect.
            this.ShowInTaskbar = true;

            browser.MenuHandler = new MenuHandler(false);
            browser.DownloadHandler = new DownloadHandler();

            this.MinimumSize = new Size(600, 560);
            // Sizes come from WPF's SystemParameters. On a 1920x1080 primary screen the window
            // becomes 960x756, which is half the width and seven tenths of the height, and
            // MinimumSize keeps it at least 600x560.
            this.Width = (int)System.Windows.SystemParameters.PrimaryScreenWidth / 2;
            this.Height = (int)System.Windows.SystemParameters.PrimaryScreenHeight * 7 / 10;

            // Centring uses the larger of the computed size and the minimum, which matches what
            // MinimumSize will enforce. For example, 960 on a 1920 screen gives Left = 480.
            var width = Math.Max(this.Width, 600);
            this.Left = ((int)System.Windows.SystemParameters.PrimaryScreenWidth - width) / 2;
            var height = Math.Max(this.Height, 560);
            this.Top = ((int)System.Windows.SystemParameters.PrimaryScreenHeight - height) / 2;

            // FormClosed clears WindowManager.AgentWindow again, so other code can test it for
            // null to see whether this window exists.
            WindowManager.AgentWindow = this;
            BrowserManager.AgentBrowser = browser;
            Load += AgentWindow_Load;
            FormClosed += AgentWindow_FormClosed;
        }

        private void AgentWindow_FormClosed(object sender, FormClosedEventArgs e)
        {
            WindowManager.AgentWindow = null;
        }

        private void AgentWindow_Load(object sender, EventArgs e)
        {
            // Both objects are registered before the LoadUrl call below, so their names are
            // already in the repository when the page asks to bind them.
            browser.JavascriptObjectRepository.Register("treeTipProxy", ProxyManager.TreeTipProxy, CefSharp.BindingOptions.DefaultBinder);
            browser.JavascriptObjectRepository.Register("utilsProxy", ProxyManager.UtilsProxy, CefSharp.BindingOptions.DefaultBinder);
            browser.JavascriptObjectRepository.ObjectBoundInJavascript += (h, m) =>
            {
            };

            browser.LoadUrl(AppContext.ServerUrl + "?t=" + AppContext.RndStr + "#/agent");
        }

        private void btn_MouseLeave(object sender, EventArgs e)
        {
            // One handler serves every title button and picks images by the control's Name. If a
            // button is renamed in InitializeComponent, its hover swap stops without any error.
            Button btn = sender as Button;
            switch (btn.Name)
            {
                case "btnSetting":
                    btn.BackgroundImage = Properties.Resources.setting;
                    break;
                case "btnMin":
                    btn.BackgroundImage = Properties.Resources.min;
                    break;
                case "btnClose":
                    btn.BackgroundImage = Properties.Resources.close;
                    break;
            }
        }

        private void btn_MouseEnter(object sender, EventArgs e)
        {
            Button btn = sender as Button;
            switch (btn.Name)
            {
                case "btnSetting":
                    btn.BackgroundImage = Properties.Resources.setting_hover;
                    break;
                case "btnMin":
                    btn.BackgroundImage = Properties.Resources.min_hover;
                    break;
                case "btnClose":
                    btn.BackgroundImage = Properties.Resources.close_hover;
                    break;
            }
        }

        /// <summary>
        /// Close hides instead of disposing, so the form and its browser stay alive and InvokeShow
        /// can bring them back. The btnSetting case does nothing.
        /// </summary>
        private void btn_Click(object sender, EventArgs e)
        {
            Button btn = (sender as Button);
            switch (btn.Name)
            {
                case "btnSetting":
                    break;
                case "btnMin":
                    InvokeMinimize();
                    break;
                case "btnClose":
                    InvokeHidden();
                    break;
            }
        }

        /// <summary>
        /// Invoke blocks the caller until the UI thread has run the action, and it needs the window
        /// handle to exist already.
        /// </summary>
        public void InvokeHidden()
        {
            this.Invoke(new Action(() =>
            {
                this.Hide();
            }));
        }

        /// <summary>
        /// A hidden window is only made visible again. A visible one, which may be minimized, is
        /// restored to Normal before it is brought to the foreground.
        /// </summary>
        public void InvokeShow()
        {
            this.Invoke(new Action(() =>
            {
                if (!this.Visible)
                {
                    this.Visible = true;
                }
                else
                {
                    this.WindowState = FormWindowState.Normal;
                    this.Show();
                }

                //  活跃化
                Win32.SetForegroundWindow(this.Handle);
            }));
        }

        public void InvokeMinimize()
        {
            this.Invoke(new Action(() =>
            {
                this.WindowState = FormWindowState.Minimized;
            }));
        }

        /// <summary>
        /// Holding the left button while moving over the logo releases capture and sends
        /// WM_NCLBUTTONDOWN with HTCAPTION, so Windows moves the window as if its title bar were
        /// dragged.
        /// </summary>
        private void picLogo_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                ReleaseCapture();
                SendMessage(this.Handle, 0xA1, HTCAPTION, 0);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The designer layout anchors the browser on all sides below a 35-pixel strip that holds
        /// the logo and the top-right buttons. The constructor overrides ClientSize and
        /// ShowInTaskbar afterwards.
        /// </summary>
        private void InitializeComponent()
        {
            this.browser = new ChromiumWebBrowser();
            this.btnClose = new CustomButton();
            this.btnMin = new CustomButton();
            this.picLogo = new PictureBox();
            ((ISupportInitialize)(this.picLogo)).BeginInit();
            this.SuspendLayout();
            // 
            // browser
            // 
            this.browser.ActivateBrowserOnCreation = false;
            this.browser.Anchor = ((AnchorStyles)((((AnchorStyles.Top | AnchorStyles.Bottom)
            | AnchorStyles.Left)
            | AnchorStyles.Right)));
            this.browser.Location = new Point(2, 35);
            this.browser.Name = "browser";
            this.browser.Size = new Size(1153, 669);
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
            this.btnClose.Location = new Point(1129, 11);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new Size(14, 14);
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
            this.btnMin.Location = new Point(1087, 9);
            this.btnMin.Name = "btnMin";
            this.btnMin.Size = new Size(18, 18);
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
            this.picLogo.Location = new Point(5, 5);
            this.picLogo.Name = "picLogo";
            this.picLogo.Size = new Size(100, 30);
            this.picLogo.SizeMode = PictureBoxSizeMode.Zoom;
            this.picLogo.TabIndex = 8;
            this.picLogo.TabStop = false;
            this.picLogo.MouseMove += new MouseEventHandler(this.picLogo_MouseMove);
            // 
            // AgentWindow
            // 
            this.AutoScaleDimensions = new SizeF(7F, 17F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(1157, 706);
            this.Controls.Add(this.picLogo);
            this.Controls.Add(this.btnClose);
            this.Controls.Add(this.btnMin);
            this.Controls.Add(this.browser);
            this.FormBorderStyle = FormBorderStyle.None;
            this.Margin = new Padding(4);
            this.Name = "AgentWindow";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.Manual;
            this.Text = "AgentWindow";
            ((ISupportInitialize)(this.picLogo)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
