/*
 * Hosts the settings page in a borderless form with an embedded browser. InitializeComponent
 * builds the controls and wires Load, and the constructor then sizes and centres the form from the
 * primary screen. On Load, treeTipProxy is registered with the browser before the page's #/setting
 * route is loaded, so the page can bind it. The title-bar buttons share handlers that choose their
 * action by control Name, and dragging the logo moves the window. Unlike ReportWindow, which
 * cancels closing and hides, the close button here really closes the form.
 */
using FenleVia.Common;
using System;
using System.Windows.Forms;
using CefSharp;
using FenleVia.Model;
using Newtonsoft.Json;
using CefSharp.WinForms;
using FenleVia.Proxies;
using SystemParameters = System.Windows.SystemParameters;

namespace FenleVia
{
    public class SettingWindow : BaseForm
    {

        System.Drawing.SolidBrush titleBrush;
        private System.ComponentModel.IContainer components;
        private CustomButton btnClose;
        private CustomButton btnMin;
        private PictureBox picLogo;
        /// <summary>
        /// Created in InitializeComponent at (2,35) and anchored to all four edges, so it fills the
        /// form below the title strip as the form resizes.
        /// </summary>
        private ChromiumWebBrowser browser;

        public SettingWindow()
        {
            // Must run first, since the lines below use the browser instance that
            // InitializeComponent creates.
            InitializeComponent();
            browser.MenuHandler = new MenuHandler(false);
            browser.DownloadHandler = new DownloadHandler();
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            // Half the primary screen's width and 7/10 of its height. Example: 1920x1080 gives
            // 960x756.
            Width = (int)SystemParameters.PrimaryScreenWidth / 2;
            Height = (int)SystemParameters.PrimaryScreenHeight * 7 / 10;
            // Centring treats the size as at least 600x560. Example: 1920x1080 gives Left 480 and
            // Top 162.
            int width = Math.Max(Width, 600);
            Left = ((int)SystemParameters.PrimaryScreenWidth - width) / 2;
            int height = Math.Max(Height, 560);
            Top = ((int)SystemParameters.PrimaryScreenHeight - height) / 2;
        }

        private void Window_Paint(object sender, PaintEventArgs e)
        {
            // The 35-pixel strip drawn below matches the browser's top at y=35, so it covers the
            // gap above the browser.
            e.Graphics.Clear(System.Drawing.Color.White);

            // 重绘标题栏背景
            e.Graphics.FillRectangle(titleBrush, new System.Drawing.Rectangle(0, 0, Width, 35));
        }

        #region 其他操作

        private void picLogo_MouseMove(object sender, MouseEventArgs e)
        {
            // Only a left-button drag moves the window; moves with other buttons or none are
            // ignored.
            if (e.Button == MouseButtons.Left)
            {
                ReleaseCapture();
                // WM_NCLBUTTONDOWN with HTCAPTION lets the logo drag the borderless window.
                SendMessage(Handle, 0xA1, HTCAPTION, 0);
            }
        }

        /// <summary>
        /// 控件点击事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btn_Click(object sender, EventArgs e)
        {
            // Both buttons share this handler and the two below, and each picks its case by the
            // control's Name, so renaming a control in InitializeComponent sends it to the default
            // case.
            Button button = sender as Button;
            switch (button.Name)
            {
                case "btnMin":
                    // Minimise hides the form rather than minimising it; the button starts hidden.
                    Hide();
                    break;
                case "btnClose":
                    // The page is told before the form closes; the script call is queued, not
                    // awaited.
                    browser.ExecuteScriptAsync($"CloseSettingWindow()");
                    // No OnClosing override exists here, so this really closes the form, unlike
                    // ReportWindow, which hides itself.
                    Close();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// 控件鼠标离开事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btn_MouseLeave(object sender, EventArgs e)
        {
            Button button = sender as Button;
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

        #endregion

        /// <summary>
        /// Wired at the end of InitializeComponent, so it runs on first show, after the constructor
        /// has set the size.
        /// </summary>
        private void SettingWindow_Load(object sender, EventArgs e)
        {
            // Only treeTipProxy is exposed to the settings page; utilsProxy is not.
            browser.JavascriptObjectRepository.Register("treeTipProxy", ProxyManager.TreeTipProxy, CefSharp.BindingOptions.DefaultBinder);
            browser.JavascriptObjectRepository.ObjectBoundInJavascript += (h, m) =>
            {
            };
            // Same server URL as the report window, routed to #/setting.
            browser.LoadUrl(AppContext.ServerUrl + "?t=" + AppContext.RndStr+ "#/setting");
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
        /// The 600x450 ClientSize set here is replaced when the constructor sets Width and Height.
        /// The buttons are anchored Top and Right, so they stay at the right edge after that
        /// resize. SuspendLayout and ResumeLayout batch the layout work until all controls are
        /// added.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SettingWindow));
            this.btnClose = new CustomButton();
            this.btnMin = new CustomButton();
            this.picLogo = new PictureBox();
            this.browser = new ChromiumWebBrowser();
            ((System.ComponentModel.ISupportInitialize)(this.picLogo)).BeginInit();
            this.SuspendLayout();
            // 
            // btnClose
            // 
            this.btnClose.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Right)));
            this.btnClose.BackColor = System.Drawing.Color.Transparent;
            this.btnClose.BackgroundImage = Properties.Resources.close;
            this.btnClose.BackgroundImageLayout = ImageLayout.Zoom;
            this.btnClose.FlatAppearance.BorderSize = 0;
            this.btnClose.FlatAppearance.MouseDownBackColor = System.Drawing.Color.Transparent;
            this.btnClose.FlatAppearance.MouseOverBackColor = System.Drawing.Color.Transparent;
            this.btnClose.FlatStyle = FlatStyle.Flat;
            this.btnClose.Location = new System.Drawing.Point(572, 11);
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
            this.btnMin.BackColor = System.Drawing.Color.Transparent;
            this.btnMin.BackgroundImage = Properties.Resources.min;
            this.btnMin.BackgroundImageLayout = ImageLayout.Zoom;
            this.btnMin.FlatAppearance.BorderSize = 0;
            this.btnMin.FlatAppearance.MouseDownBackColor = System.Drawing.Color.Transparent;
            this.btnMin.FlatAppearance.MouseOverBackColor = System.Drawing.Color.Transparent;
            this.btnMin.FlatStyle = FlatStyle.Flat;
            this.btnMin.Location = new System.Drawing.Point(530, 9);
            this.btnMin.Name = "btnMin";
            this.btnMin.Size = new System.Drawing.Size(18, 18);
            this.btnMin.TabIndex = 6;
            this.btnMin.UseVisualStyleBackColor = false;
            this.btnMin.Visible = false;
            this.btnMin.Click += new EventHandler(this.btn_Click);
            this.btnMin.MouseEnter += new EventHandler(this.btn_MouseEnter);
            this.btnMin.MouseLeave += new EventHandler(this.btn_MouseLeave);
            // 
            // picLogo
            // 
            this.picLogo.BackColor = System.Drawing.Color.Transparent;
            this.picLogo.Image = Properties.Resources.logo;
            this.picLogo.Location = new System.Drawing.Point(5, 5);
            this.picLogo.Name = "picLogo";
            this.picLogo.Size = new System.Drawing.Size(100, 30);
            this.picLogo.SizeMode = PictureBoxSizeMode.Zoom;
            this.picLogo.TabIndex = 8;
            this.picLogo.TabStop = false;
            this.picLogo.MouseMove += new MouseEventHandler(this.picLogo_MouseMove);
            // 
            // browser
            // 
            this.browser.ActivateBrowserOnCreation = false;
            this.browser.Anchor = ((AnchorStyles)((((AnchorStyles.Top | AnchorStyles.Bottom) | AnchorStyles.Left) | AnchorStyles.Right)));
            this.browser.Location = new System.Drawing.Point(2, 35);
            this.browser.Name = "browser";
            this.browser.Size = new System.Drawing.Size(596, 413);
            this.browser.TabIndex = 9;
            // 
            // SettingWindow
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 17F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(600, 450);
            this.Controls.Add(this.browser);
            this.Controls.Add(this.picLogo);
            this.Controls.Add(this.btnClose);
            this.Controls.Add(this.btnMin);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "SettingWindow";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "SettingWindow";
            this.Load += new EventHandler(this.SettingWindow_Load);
            ((System.ComponentModel.ISupportInitialize)(this.picLogo)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
