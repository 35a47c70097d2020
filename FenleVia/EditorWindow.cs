using CefSharp.WinForms;
using FenleVia.Common;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace FenleVia
{
    /// <summary>
    /// 模板工具窗口
    /// </summary>
    public class EditorWindow : BaseForm
    {
        private ChromiumWebBrowser browser;
        private CustomButton btnClose;
        private CustomButton btnMin;
        private PictureBox picLogo;

        public EditorWindow()
        {
            InitializeComponent();
            browser.MenuHandler = new MenuHandler(false);
            browser.DownloadHandler = new DownloadHandler();
            // The cast binds before the multiply, and integer division truncates. A 1920x1080
            // screen gives 1536x864.
            Width = (int)System.Windows.SystemParameters.PrimaryScreenWidth * 4 / 5;
            Height = (int)System.Windows.SystemParameters.PrimaryScreenHeight * 4 / 5;
            // WindowManager holds this instance and is cleared on close, so it never points at a
            // closed editor.
            WindowManager.EditorWindow = this;
            Load += EditorWindow_Load;
            FormClosed += (s, e) => WindowManager.EditorWindow = null;
        }

        private void EditorWindow_Load(object sender, EventArgs e)
        {
            // Registered in Load, before LoadUrl, so the objects exist when the page binds them.
            browser.JavascriptObjectRepository.Register("treeTipProxy", ProxyManager.TreeTipProxy, CefSharp.BindingOptions.DefaultBinder);
            browser.JavascriptObjectRepository.Register("utilsProxy", ProxyManager.UtilsProxy, CefSharp.BindingOptions.DefaultBinder);
            // The timestamp query makes each run fetch the page fresh. The hash selects the editor
            // route.
            browser.LoadUrl(AppContext.ServerUrl + "?t=" + AppContext.RndStr + "#/editor");
        }

        public void InvokeShow()
        {
            // Invoke lets other threads call this. It blocks until the UI thread has run it.
            Invoke(new Action(() =>
            {
                Visible = true;
                // Restores from minimized before bringing the window to the front.
                WindowState = FormWindowState.Normal;
                Win32.SetForegroundWindow(Handle);
            }));
        }

        private void btn_Click(object sender, EventArgs e)
        {
            // Any button other than btnMin hides the window.
            if ((sender as Button).Name == "btnMin")
            {
                WindowState = FormWindowState.Minimized;
            }
            else
            {
                // Only hides. The form and its browser stay alive for InvokeShow, and FormClosed
                // is not raised.
                Hide();
            }
        }

        private void btn_MouseEnter(object sender, EventArgs e)
        {
            var btn = sender as Button;
            btn.BackgroundImage = btn.Name == "btnMin" ? Properties.Resources.min_hover : Properties.Resources.close_hover;
        }

        private void btn_MouseLeave(object sender, EventArgs e)
        {
            var btn = sender as Button;
            btn.BackgroundImage = btn.Name == "btnMin" ? Properties.Resources.min : Properties.Resources.close;
        }

        private void picLogo_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                ReleaseCapture();
                // Sent with HTCAPTION after releasing mouse capture, so dragging the logo moves
                // the borderless form.
                SendMessage(Handle, 0xA1, HTCAPTION, 0);
            }
        }

        private void InitializeComponent()
        {
            this.browser = new ChromiumWebBrowser();
            this.btnClose = new CustomButton();
            this.btnMin = new CustomButton();
            this.picLogo = new PictureBox();
            this.SuspendLayout();
            // 
            // browser
            // 
            this.browser.ActivateBrowserOnCreation = false;
            this.browser.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.browser.Location = new Point(2, 35);
            this.browser.Name = "browser";
            this.browser.Size = new Size(1153, 669);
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
            this.btnClose.Location = new Point(1129, 11);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new Size(14, 14);
            this.btnClose.Click += new EventHandler(this.btn_Click);
            this.btnClose.MouseEnter += new EventHandler(this.btn_MouseEnter);
            this.btnClose.MouseLeave += new EventHandler(this.btn_MouseLeave);
            // 
            // btnMin
            // 
            this.btnMin.Anchor = AnchorStyles.Top | AnchorStyles.Right;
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
            this.picLogo.MouseMove += new MouseEventHandler(this.picLogo_MouseMove);
            // 
            // EditorWindow
            // 
            this.ClientSize = new Size(1157, 706);
            this.Controls.Add(this.picLogo);
            this.Controls.Add(this.btnClose);
            this.Controls.Add(this.btnMin);
            this.Controls.Add(this.browser);
            this.FormBorderStyle = FormBorderStyle.None;
            this.Name = "EditorWindow";
            this.Text = "EditorWindow";
            this.ResumeLayout(false);
        }
    }
}
