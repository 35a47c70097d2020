/*
 * Shows the server's reference page in a borderless window that draws its own title controls. The
 * constructor builds the designer controls, attaches the context-menu and download handlers, and
 * wires the buttons by name. It then sizes the form to four fifths of the primary screen and
 * centres it. On load, a proxy is exposed to the page's JavaScript before the page is requested.
 */
using CefSharp.WinForms;
using CefSharp;
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using FenleVia.Properties;
using FenleVia.Proxies;
using FenleVia.Common;

namespace FenleVia
{
    public class ReferenceWindow : BaseForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.PictureBox picLogo;
        private CustomButton btnClose;
        private CustomButton btnMin;
        private ChromiumWebBrowser browser;

        public ReferenceWindow()
        {
            InitializeComponent();
            FormBorderStyle = FormBorderStyle.None;
            // Passing false keeps the copy, paste and cut entries in the right-click menu.
            browser.MenuHandler = new MenuHandler(false);
            browser.DownloadHandler = new DownloadHandler(); //处理下载
            this.picLogo.MouseMove += new System.Windows.Forms.MouseEventHandler(this.picLogo_MouseMove);
            this.btnMin.Click += new System.EventHandler(Btn_Click);
            this.btnMin.MouseEnter += new System.EventHandler(Btn_MouseEnter);
            this.btnMin.MouseLeave += new System.EventHandler(Btn_MouseLeave);
            this.btnClose.Click += new System.EventHandler(Btn_Click);
            this.btnClose.MouseEnter += new System.EventHandler(Btn_MouseEnter);
            this.btnClose.MouseLeave += new System.EventHandler(Btn_MouseLeave);
            this.Load += ReferenceWindow_Load;
            // The screen size is cast to int before multiplying, so the result is truncated only
            // once: a 1080-pixel-high screen gives 1080 * 4 / 5 = 864, and a width of 1366 gives
            // 5464 / 5 = 1092.
            this.Height = (int)System.Windows.SystemParameters.PrimaryScreenHeight * 4 / 5;
            this.Width = (int)System.Windows.SystemParameters.PrimaryScreenWidth * 4 / 5;

            // InitializeComponent sets StartPosition to Manual, so this later assignment is what
            // makes the form open centred.
            StartPosition = FormStartPosition.CenterScreen;
        }

        /// <summary>
        /// The proxy is registered before LoadUrl so it is already in the repository when the page
        /// binds treeTipProxy; the ObjectBoundInJavascript handler does nothing.
        /// </summary>
        private void ReferenceWindow_Load(object sender, EventArgs e)
        {
            //向网页注入c#函数
            browser.JavascriptObjectRepository.Register("treeTipProxy", ProxyManager.TreeTipProxy, BindingOptions.DefaultBinder);
            browser.JavascriptObjectRepository.ObjectBoundInJavascript += (sendr, evt) =>
            {
            };

            // The t parameter is the launch timestamp from AppContext.RndStr, so the URL changes
            // with each program start; the #/reference fragment picks the page's route.
            this.browser.LoadUrl(AppContext.ServerUrl + "?t=" + AppContext.RndStr + "#/reference");
        }

        /// <summary>
        /// 绘制窗体
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Paint(object sender, PaintEventArgs e)
        {
            e.Graphics.Clear(Color.White);
            e.Graphics.FillRectangle(titleBrush, new Rectangle(0, 0, this.Width, 35)); //填充矩形区域 （深蓝色）
        }

        /// <summary>
        /// 移动窗体
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void picLogo_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                ReleaseCapture();
                // Releasing capture and sending 0xA1, WM_NCLBUTTONDOWN, with a caption hit-test
                // makes Windows treat the drag as a title-bar drag, which moves the borderless
                // form.
                SendMessage(this.Handle, 0xA1, HTCAPTION, 0);
            }
        }

        private void Btn_Click(object sender, EventArgs e)
        {
            // Buttons are told apart by the Name values set in InitializeComponent, so renaming a
            // control silently drops it from these switches.
            switch ((sender as Button).Name)
            {
                case "btnMin":
                    // Hiding keeps the form and its browser alive instead of disposing them.
                    this.Hide();
                    break;

                case "btnClose":
                    // The script is queued asynchronously, so Close does not wait for
                    // CloseSettingWindow to finish in the page.
                    browser.ExecuteScriptAsync("CloseSettingWindow()");       //js中调用
                    this.Close();
                    break;
            }
        }

        /// <summary>
        /// 设置按钮样式
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Btn_MouseLeave(object sender, EventArgs e)
        {
            Button btn = sender as Button;
            switch (btn.Name)
            {
                case "btnSetting":
                    btn.BackgroundImage = Resources.setting;
                    break;

                case "btnMin":
                    btn.BackgroundImage = Resources.min;
                    break;

                case "btnClose":
                    btn.BackgroundImage = Resources.close;
                    break;
            }
        }

        private void Btn_MouseEnter(object sender, EventArgs e)
        {
            Button btn = sender as Button;
            switch (btn.Name)
            {
                case "btnSetting":
                    btn.BackgroundImage = Resources.setting_hover;
                    break;

                case "btnMin":
                    btn.BackgroundImage = Resources.min_hover;
                    break;

                case "btnClose":
                    btn.BackgroundImage = Resources.close_hover;
                    break;
            }
        }


        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form 设计器生成的代码

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.picLogo = new System.Windows.Forms.PictureBox();
            this.btnClose = new FenleVia.CustomButton();
            this.btnMin = new FenleVia.CustomButton();
            this.browser = new CefSharp.WinForms.ChromiumWebBrowser();
            ((System.ComponentModel.ISupportInitialize)(this.picLogo)).BeginInit();
            this.SuspendLayout();
            // 
            // picLogo
            // 
            this.picLogo.BackColor = System.Drawing.Color.Transparent;
            this.picLogo.Image = global::FenleVia.Properties.Resources.logo;
            this.picLogo.Location = new System.Drawing.Point(5, 4);
            this.picLogo.Name = "picLogo";
            this.picLogo.Size = new System.Drawing.Size(100, 30);
            this.picLogo.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.picLogo.TabIndex = 11;
            this.picLogo.TabStop = false;
            // 
            // btnClose
            // 
            this.btnClose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnClose.BackColor = System.Drawing.Color.Transparent;
            this.btnClose.BackgroundImage = global::FenleVia.Properties.Resources.close;
            this.btnClose.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
            this.btnClose.FlatAppearance.BorderSize = 0;
            this.btnClose.FlatAppearance.MouseDownBackColor = System.Drawing.Color.Transparent;
            this.btnClose.FlatAppearance.MouseOverBackColor = System.Drawing.Color.Transparent;
            this.btnClose.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnClose.Location = new System.Drawing.Point(572, 10);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new System.Drawing.Size(14, 14);
            this.btnClose.TabIndex = 10;
            this.btnClose.UseVisualStyleBackColor = false;
            // 
            // btnMin
            // 
            this.btnMin.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnMin.BackColor = System.Drawing.Color.Transparent;
            this.btnMin.BackgroundImage = global::FenleVia.Properties.Resources.min;
            this.btnMin.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
            this.btnMin.FlatAppearance.BorderSize = 0;
            this.btnMin.FlatAppearance.MouseDownBackColor = System.Drawing.Color.Transparent;
            this.btnMin.FlatAppearance.MouseOverBackColor = System.Drawing.Color.Transparent;
            this.btnMin.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnMin.Location = new System.Drawing.Point(530, 8);
            this.btnMin.Name = "btnMin";
            this.btnMin.Size = new System.Drawing.Size(18, 18);
            this.btnMin.TabIndex = 9;
            this.btnMin.UseVisualStyleBackColor = false;
            this.btnMin.Visible = false;
            // 
            // browser
            // 
            this.browser.ActivateBrowserOnCreation = false;
            this.browser.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.browser.Location = new System.Drawing.Point(2, 34);
            this.browser.Name = "browser";
            this.browser.Size = new System.Drawing.Size(596, 413);
            this.browser.TabIndex = 12;
            //
            // ReferenceWindow
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 17F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(600, 450);
            this.Controls.Add(this.browser);
            this.Controls.Add(this.picLogo);
            this.Controls.Add(this.btnClose);
            this.Controls.Add(this.btnMin);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "ReferenceWindow";
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "ReferenceWindow";
            ((System.ComponentModel.ISupportInitialize)(this.picLogo)).EndInit();
            this.ResumeLayout(false);

        }
        #endregion
    }

}
