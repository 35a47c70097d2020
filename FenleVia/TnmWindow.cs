/*
 * A borderless WinForms form that shows the web app's tnm page for the id passed in, below a logo
 * and beside a close button whose image changes on hover. The id waits in a field until Load. Load
 * registers the tree-tip and utils proxies and builds the page address from the server URL, the
 * random query value and the id.
 */
using CefSharp.WinForms;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace FenleVia
{
    /// <summary>
    /// TNM模板窗口，停靠在报告窗口右侧
    /// </summary>
    public class TnmWindow : BaseForm
    {
        private ChromiumWebBrowser browser;
        private CustomButton btnClose;
        private PictureBox picLogo;
        private string tnmId;

        public TnmWindow(string tnmId)
        {
            this.tnmId = tnmId;
            InitializeComponent();
            // browser is created in InitializeComponent, so its handlers can only be set after
            // that call.
            browser.MenuHandler = new MenuHandler(false);
            browser.DownloadHandler = new DownloadHandler();
            Load += TnmWindow_Load;
        }

        private void TnmWindow_Load(object sender, EventArgs e)
        {
            browser.JavascriptObjectRepository.Register("treeTipProxy", ProxyManager.TreeTipProxy, CefSharp.BindingOptions.DefaultBinder);
            browser.JavascriptObjectRepository.Register("utilsProxy", ProxyManager.UtilsProxy, CefSharp.BindingOptions.DefaultBinder);
            browser.LoadUrl(AppContext.ServerUrl + "?t=" + AppContext.RndStr + "#/tnm?id=" + tnmId);
        }

        private void btnClose_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void btnClose_MouseEnter(object sender, EventArgs e)
        {
            btnClose.BackgroundImage = Properties.Resources.close_hover;
        }

        private void btnClose_MouseLeave(object sender, EventArgs e)
        {
            btnClose.BackgroundImage = Properties.Resources.close;
        }

        private void InitializeComponent()
        {
            this.browser = new ChromiumWebBrowser();
            this.btnClose = new CustomButton();
            this.picLogo = new PictureBox();
            this.SuspendLayout();
            // 
            // browser
            // 
            this.browser.ActivateBrowserOnCreation = false;
            this.browser.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.browser.Location = new Point(2, 35);
            this.browser.Name = "browser";
            this.browser.Size = new Size(476, 663);
            // 
            // btnClose
            // 
            this.btnClose.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.btnClose.BackColor = Color.Transparent;
            this.btnClose.BackgroundImage = Properties.Resources.close;
            this.btnClose.BackgroundImageLayout = ImageLayout.Zoom;
            this.btnClose.FlatAppearance.BorderSize = 0;
            this.btnClose.FlatAppearance.MouseDownBackColor = Color.Transparent;
            this.btnClose.FlatAppearance.MouseOverBackColor = Color.Transparent;
            this.btnClose.FlatStyle = FlatStyle.Flat;
            this.btnClose.Location = new Point(452, 11);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new Size(14, 14);
            this.btnClose.Click += new EventHandler(this.btnClose_Click);
            this.btnClose.MouseEnter += new EventHandler(this.btnClose_MouseEnter);
            this.btnClose.MouseLeave += new EventHandler(this.btnClose_MouseLeave);
            // 
            // picLogo
            // 
            this.picLogo.BackColor = Color.Transparent;
            this.picLogo.Image = Properties.Resources.logo;
            this.picLogo.Location = new Point(5, 5);
            this.picLogo.Name = "picLogo";
            this.picLogo.Size = new Size(100, 30);
            this.picLogo.SizeMode = PictureBoxSizeMode.Zoom;
            // 
            // TnmWindow
            // 
            this.ClientSize = new Size(480, 700);
            this.Controls.Add(this.picLogo);
            this.Controls.Add(this.btnClose);
            this.Controls.Add(this.browser);
            this.FormBorderStyle = FormBorderStyle.None;
            this.Name = "TnmWindow";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.Manual;
            this.Text = "TnmWindow";
            this.ResumeLayout(false);
        }
    }
}
