namespace FenleVia
{
    partial class MainWindow
    {
        /// <summary>
        /// 必需的设计器变量。
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private CefSharp.WinForms.ChromiumWebBrowser browser;
        private System.Windows.Forms.PictureBox picLogo;
        private CustomButton btnMin;
        private CustomButton btnClose;
        private CustomButton btnSetting;
        private System.Windows.Forms.Timer timer;
        private System.Windows.Forms.Timer timerUpd;
        private System.Windows.Forms.Panel panel;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.Button btnCopyDfe;
        private System.Windows.Forms.Button btnCopyDce;
        private CustomButton btnSticky;

        /// <summary>
        /// 清理所有正在使用的资源。
        /// </summary>
        /// <param name="disposing">如果应释放托管资源，为 true；否则为 false。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows 窗体设计器生成的代码

        /// <summary>
        /// 设计器支持所需的方法 - 不要修改
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainWindow));
            this.browser = new CefSharp.WinForms.ChromiumWebBrowser();
            this.picLogo = new System.Windows.Forms.PictureBox();
            this.panel = new System.Windows.Forms.Panel();
            this.btnSticky = new FenleVia.CustomButton();
            this.btnMin = new FenleVia.CustomButton();
            this.btnClose = new FenleVia.CustomButton();
            this.btnSetting = new FenleVia.CustomButton();
            this.timer = new System.Windows.Forms.Timer(this.components);
            this.timerUpd = new System.Windows.Forms.Timer(this.components);
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.btnCopyDfe = new System.Windows.Forms.Button();
            this.btnCopyDce = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.picLogo)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // browser
            // 
            this.browser.ActivateBrowserOnCreation = false;
            this.browser.Location = new System.Drawing.Point(2, 35);
            this.browser.Name = "browser";
            this.browser.Size = new System.Drawing.Size(476, 734);
            this.browser.TabIndex = 1;
            // 
            // picLogo
            // 
            this.picLogo.BackColor = System.Drawing.Color.Transparent;
            this.picLogo.Image = global::FenleVia.Properties.Resources.logo;
            this.picLogo.Location = new System.Drawing.Point(5, 3);
            this.picLogo.Name = "picLogo";
            this.picLogo.Size = new System.Drawing.Size(100, 30);
            this.picLogo.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.picLogo.TabIndex = 2;
            this.picLogo.TabStop = false;
            this.picLogo.MouseMove += new System.Windows.Forms.MouseEventHandler(this.picLogo_MouseMove);
            // 
            // panel
            // 
            this.panel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.panel.BackColor = System.Drawing.Color.Transparent;
            this.panel.Location = new System.Drawing.Point(111, 3);
            this.panel.Name = "panel";
            this.panel.Size = new System.Drawing.Size(232, 30);
            this.panel.TabIndex = 7;
            this.panel.MouseMove += new System.Windows.Forms.MouseEventHandler(this.picLogo_MouseMove);
            // 
            // btnSticky
            // 
            this.btnSticky.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnSticky.BackColor = System.Drawing.Color.Transparent;
            this.btnSticky.BackgroundImage = global::FenleVia.Properties.Resources.sticky0;
            this.btnSticky.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
            this.btnSticky.FlatAppearance.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
            this.btnSticky.FlatAppearance.BorderSize = 0;
            this.btnSticky.FlatAppearance.MouseDownBackColor = System.Drawing.Color.Transparent;
            this.btnSticky.FlatAppearance.MouseOverBackColor = System.Drawing.Color.Transparent;
            this.btnSticky.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnSticky.Location = new System.Drawing.Point(422, 8);
            this.btnSticky.Name = "btnSticky";
            this.btnSticky.Size = new System.Drawing.Size(20, 20);
            this.btnSticky.TabIndex = 11;
            this.btnSticky.UseVisualStyleBackColor = false;
            this.btnSticky.Click += new System.EventHandler(this.btnSticky_Click);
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
            this.btnMin.Location = new System.Drawing.Point(349, 8);
            this.btnMin.Name = "btnMin";
            this.btnMin.Size = new System.Drawing.Size(18, 18);
            this.btnMin.TabIndex = 4;
            this.btnMin.UseVisualStyleBackColor = false;
            this.btnMin.Visible = false;
            this.btnMin.Click += new System.EventHandler(this.btn_Click);
            this.btnMin.MouseEnter += new System.EventHandler(this.btn_MouseEnter);
            this.btnMin.MouseLeave += new System.EventHandler(this.btn_MouseLeave);
            // 
            // btnClose
            // 
            this.btnClose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnClose.BackColor = System.Drawing.Color.Transparent;
            this.btnClose.BackgroundImage = global::FenleVia.Properties.Resources.min;
            this.btnClose.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
            this.btnClose.FlatAppearance.BorderSize = 0;
            this.btnClose.FlatAppearance.MouseDownBackColor = System.Drawing.Color.Transparent;
            this.btnClose.FlatAppearance.MouseOverBackColor = System.Drawing.Color.Transparent;
            this.btnClose.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnClose.Location = new System.Drawing.Point(452, 11);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new System.Drawing.Size(14, 14);
            this.btnClose.TabIndex = 5;
            this.btnClose.UseVisualStyleBackColor = false;
            this.btnClose.Click += new System.EventHandler(this.btn_Click);
            this.btnClose.MouseEnter += new System.EventHandler(this.btn_MouseEnter);
            this.btnClose.MouseLeave += new System.EventHandler(this.btn_MouseLeave);
            // 
            // btnSetting
            // 
            this.btnSetting.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnSetting.BackColor = System.Drawing.Color.Transparent;
            this.btnSetting.BackgroundImage = global::FenleVia.Properties.Resources.setting;
            this.btnSetting.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
            this.btnSetting.FlatAppearance.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))), ((int)(((byte)(0)))));
            this.btnSetting.FlatAppearance.BorderSize = 0;
            this.btnSetting.FlatAppearance.MouseDownBackColor = System.Drawing.Color.Transparent;
            this.btnSetting.FlatAppearance.MouseOverBackColor = System.Drawing.Color.Transparent;
            this.btnSetting.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnSetting.Location = new System.Drawing.Point(390, 8);
            this.btnSetting.Name = "btnSetting";
            this.btnSetting.Size = new System.Drawing.Size(20, 20);
            this.btnSetting.TabIndex = 6;
            this.btnSetting.UseVisualStyleBackColor = false;
            this.btnSetting.Visible = false;
            this.btnSetting.Click += new System.EventHandler(this.btn_Click);
            this.btnSetting.MouseEnter += new System.EventHandler(this.btn_MouseEnter);
            this.btnSetting.MouseLeave += new System.EventHandler(this.btn_MouseLeave);
            // 
            // timer
            // 
            this.timer.Tick += new System.EventHandler(this.timer_Tick);
            // 
            // timerUpd
            // 
            this.timerUpd.Enabled = true;
            this.timerUpd.Interval = 5000;
            this.timerUpd.Tick += new System.EventHandler(this.timerUpd_Tick);
            // 
            // pictureBox1
            // 
            this.pictureBox1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.pictureBox1.BackColor = System.Drawing.Color.Transparent;
            this.pictureBox1.Image = global::FenleVia.Properties.Resources.logo;
            this.pictureBox1.Location = new System.Drawing.Point(2, 776);
            this.pictureBox1.Margin = new System.Windows.Forms.Padding(0);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(100, 22);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.pictureBox1.TabIndex = 8;
            this.pictureBox1.TabStop = false;
            this.pictureBox1.MouseMove += new System.Windows.Forms.MouseEventHandler(this.picLogo_MouseMove);
            // 
            // btnCopyDfe
            // 
            this.btnCopyDfe.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCopyDfe.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(26)))), ((int)(((byte)(104)))), ((int)(((byte)(64)))));
            this.btnCopyDfe.FlatAppearance.BorderSize = 0;
            this.btnCopyDfe.FlatAppearance.MouseDownBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(50)))), ((int)(((byte)(150)))), ((int)(((byte)(80)))));
            this.btnCopyDfe.FlatAppearance.MouseOverBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(50)))), ((int)(((byte)(150)))), ((int)(((byte)(80)))));
            this.btnCopyDfe.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnCopyDfe.Font = new System.Drawing.Font("Microsoft YaHei UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
            this.btnCopyDfe.ForeColor = System.Drawing.Color.White;
            this.btnCopyDfe.Image = ((System.Drawing.Image)(resources.GetObject("btnCopyDfe.Image")));
            this.btnCopyDfe.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnCopyDfe.Location = new System.Drawing.Point(311, 773);
            this.btnCopyDfe.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
            this.btnCopyDfe.Name = "btnCopyDfe";
            this.btnCopyDfe.Size = new System.Drawing.Size(78, 24);
            this.btnCopyDfe.TabIndex = 9;
            this.btnCopyDfe.Text = "    检查";
            this.btnCopyDfe.UseVisualStyleBackColor = false;
            this.btnCopyDfe.Click += new System.EventHandler(this.btnCopyDfe_Click);
            // 
            // btnCopyDce
            // 
            this.btnCopyDce.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCopyDce.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(26)))), ((int)(((byte)(104)))), ((int)(((byte)(64)))));
            this.btnCopyDce.FlatAppearance.BorderSize = 0;
            this.btnCopyDce.FlatAppearance.MouseDownBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(50)))), ((int)(((byte)(150)))), ((int)(((byte)(80)))));
            this.btnCopyDce.FlatAppearance.MouseOverBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(50)))), ((int)(((byte)(150)))), ((int)(((byte)(80)))));
            this.btnCopyDce.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnCopyDce.Font = new System.Drawing.Font("Microsoft YaHei UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
            this.btnCopyDce.ForeColor = System.Drawing.Color.White;
            this.btnCopyDce.Image = ((System.Drawing.Image)(resources.GetObject("btnCopyDce.Image")));
            this.btnCopyDce.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnCopyDce.Location = new System.Drawing.Point(395, 773);
            this.btnCopyDce.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
            this.btnCopyDce.Name = "btnCopyDce";
            this.btnCopyDce.Size = new System.Drawing.Size(78, 24);
            this.btnCopyDce.TabIndex = 10;
            this.btnCopyDce.Text = "    诊断";
            this.btnCopyDce.UseVisualStyleBackColor = false;
            this.btnCopyDce.Click += new System.EventHandler(this.btnCopyDce_Click);
            // 
            // MainWindow
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 17F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(480, 800);
            this.Controls.Add(this.btnSetting);
            this.Controls.Add(this.btnCopyDce);
            this.Controls.Add(this.btnCopyDfe);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.btnClose);
            this.Controls.Add(this.btnMin);
            this.Controls.Add(this.picLogo);
            this.Controls.Add(this.panel);
            this.Controls.Add(this.browser);
            this.Controls.Add(this.btnSticky);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "MainWindow";
            this.Text = "MainWindow";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MainWindow_FormClosing);
            this.Load += new System.EventHandler(this.MainWindow_Load);
            ((System.ComponentModel.ISupportInitialize)(this.picLogo)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion
    }

#pragma warning restore
}
