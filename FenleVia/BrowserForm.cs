/*
 * A maximized window with a standard border, whose embedded Chromium browser fills the whole
 * client area. Other code drives it through NavUrl. The constructor registers the form as
 * WindowManager.BrowserWin, and FormClosing clears that reference again. Because the border style
 * stays sizable, ManualResize in BaseForm is false, so BaseForm's edge hit-testing and
 * click-dragging do not apply here.
 */
using CefSharp.WinForms;
using FenleVia.Common;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace FenleVia
{
    public class BrowserForm : BaseForm
    {
        private IContainer components;
        private PictureBox picLogo;
        private CustomButton btnClose;
        private CustomButton btnMin;
        private ChromiumWebBrowser browser;

        public BrowserForm()
        {
            InitializeComponent();

            // CenterScreen governs only the restored size, because the window opens maximized.
            this.WindowState = FormWindowState.Maximized;
            this.Text = "FenleVia";
            this.StartPosition = FormStartPosition.CenterScreen;

            WindowManager.BrowserWin = this;

            this.FormClosing += BrowserForm_FormClosing;

            browser.MenuHandler = new MenuHandler(false);
            browser.DownloadHandler = new DownloadHandler();
             
        }

        private void BrowserForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // The reference is cleared while the form is closing, before it is disposed, so
            // callers stop reaching it through WindowManager.
            WindowManager.BrowserWin = null;
        }

        private void btn_MouseLeave(object sender, EventArgs e)
        {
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

        private void btn_Click(object sender, EventArgs e)
        {
            Button btn = (sender as Button);
            switch (btn.Name)
            {
                case "btnSetting":
                    break;
                case "btnMin":
                    // Unlike AgentWindow, the close case really closes the form.
                    this.WindowState = FormWindowState.Minimized;
                    break;
                case "btnClose": 
                    this.Close();
                    WindowManager.BrowserWin = null;
                    break;
            }
        }

        /// <summary>
        /// Each navigation brings the window forward and reads the top-most flag from Profile
        /// again, so a changed setting takes effect on the next call. The window handle must
        /// already exist.
        /// </summary>
        public void NavUrl(string url)
        {
            Win32.SetForegroundWindow(this.Handle);

            //显示最前
            this.TopMost = AppContext.Profile.IsTopMost;

            browser.LoadUrl(url);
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
        /// The browser is docked to fill the form, and the logo and buttons are created hidden.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(BrowserForm));
            this.picLogo = new PictureBox();
            this.btnClose = new CustomButton();
            this.btnMin = new CustomButton();
            this.browser = new ChromiumWebBrowser();
            ((ISupportInitialize)(this.picLogo)).BeginInit();
            this.SuspendLayout();
            // 
            // picLogo
            // 
            this.picLogo.BackColor = Color.Transparent;
            this.picLogo.Image = Properties.Resources.logo;
            this.picLogo.Location = new Point(4, 3);
            this.picLogo.Margin = new Padding(4);
            this.picLogo.Name = "picLogo";
            this.picLogo.Size = new Size(129, 35);
            this.picLogo.SizeMode = PictureBoxSizeMode.Zoom;
            this.picLogo.TabIndex = 9;
            this.picLogo.TabStop = false;
            this.picLogo.Visible = false;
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
            this.btnClose.Location = new Point(776, 5);
            this.btnClose.Margin = new Padding(4);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new Size(18, 16);
            this.btnClose.TabIndex = 11;
            this.btnClose.UseVisualStyleBackColor = false;
            this.btnClose.Visible = false;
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
            this.btnMin.Location = new Point(722, 3);
            this.btnMin.Margin = new Padding(4);
            this.btnMin.Name = "btnMin";
            this.btnMin.Size = new Size(23, 21);
            this.btnMin.TabIndex = 10;
            this.btnMin.UseVisualStyleBackColor = false;
            this.btnMin.Visible = false;
            // 
            // browser
            // 
            this.browser.ActivateBrowserOnCreation = false;
            this.browser.Dock = DockStyle.Fill;
            this.browser.Location = new Point(0, 0);
            this.browser.Name = "browser";
            this.browser.Size = new Size(800, 450);
            this.browser.TabIndex = 12;
            this.browser.Text = "chromiumWebBrowser1";
            // 
            // BrowserForm
            // 
            this.AutoScaleDimensions = new SizeF(9F, 20F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(800, 450);
            this.Controls.Add(this.browser);
            this.Controls.Add(this.btnClose);
            this.Controls.Add(this.btnMin);
            this.Controls.Add(this.picLogo);
            this.Icon = ((Icon)(resources.GetObject("$this.Icon")));
            this.Name = "BrowserForm";
            this.Text = "BrowserForm";
            ((ISupportInitialize)(this.picLogo)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
