namespace DTU_Center
{
    partial class RemoteFile_UD
    {
        /// <summary>
        /// 設計工具所需的變數。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// 清除任何使用中的資源。
        /// </summary>
        /// <param name="disposing">如果應該處置受控資源則為 true，否則為 false。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form 設計工具產生的程式碼

        /// <summary>
        /// 此為設計工具支援所需的方法 - 請勿使用程式碼編輯器修改
        /// 這個方法的內容。
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.label1 = new System.Windows.Forms.Label();
            this.Method_LB = new System.Windows.Forms.ListBox();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.Password_TB = new System.Windows.Forms.TextBox();
            this.NAME_TB = new System.Windows.Forms.TextBox();
            this.URL_TB = new System.Windows.Forms.TextBox();
            this.label4 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.Upload_BTN = new System.Windows.Forms.Button();
            this.Download_BTN = new System.Windows.Forms.Button();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(22, 26);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(112, 15);
            this.label1.TabIndex = 0;
            this.label1.Text = "Remote Access By";
            // 
            // Method_LB
            // 
            this.Method_LB.FormattingEnabled = true;
            this.Method_LB.ItemHeight = 15;
            this.Method_LB.Items.AddRange(new object[] {
            "FTP Server",
            "Google Drive",
            "Dropbox"});
            this.Method_LB.Location = new System.Drawing.Point(140, 26);
            this.Method_LB.Name = "Method_LB";
            this.Method_LB.Size = new System.Drawing.Size(237, 19);
            this.Method_LB.TabIndex = 1;
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.Password_TB);
            this.groupBox1.Controls.Add(this.NAME_TB);
            this.groupBox1.Controls.Add(this.URL_TB);
            this.groupBox1.Controls.Add(this.label4);
            this.groupBox1.Controls.Add(this.label3);
            this.groupBox1.Controls.Add(this.label2);
            this.groupBox1.Location = new System.Drawing.Point(16, 61);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(472, 123);
            this.groupBox1.TabIndex = 2;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "FTP Server";
            // 
            // Password_TB
            // 
            this.Password_TB.Location = new System.Drawing.Point(96, 85);
            this.Password_TB.Name = "Password_TB";
            this.Password_TB.PasswordChar = '*';
            this.Password_TB.Size = new System.Drawing.Size(370, 25);
            this.Password_TB.TabIndex = 5;
            this.Password_TB.Text = "Password";
            // 
            // NAME_TB
            // 
            this.NAME_TB.Location = new System.Drawing.Point(96, 53);
            this.NAME_TB.Name = "NAME_TB";
            this.NAME_TB.Size = new System.Drawing.Size(370, 25);
            this.NAME_TB.TabIndex = 4;
            this.NAME_TB.Text = "Name";
            // 
            // URL_TB
            // 
            this.URL_TB.Location = new System.Drawing.Point(96, 22);
            this.URL_TB.Name = "URL_TB";
            this.URL_TB.Size = new System.Drawing.Size(370, 25);
            this.URL_TB.TabIndex = 3;
            this.URL_TB.Text = "192.168.0.1";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(15, 88);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(60, 15);
            this.label4.TabIndex = 2;
            this.label4.Text = "Password";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(15, 56);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(70, 15);
            this.label3.TabIndex = 1;
            this.label3.Text = "User Name";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(15, 25);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(20, 15);
            this.label2.TabIndex = 0;
            this.label2.Text = "IP";
            // 
            // contextMenuStrip1
            // 
            this.contextMenuStrip1.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.contextMenuStrip1.Name = "contextMenuStrip1";
            this.contextMenuStrip1.Size = new System.Drawing.Size(61, 4);
            // 
            // Upload_BTN
            // 
            this.Upload_BTN.Location = new System.Drawing.Point(16, 190);
            this.Upload_BTN.Name = "Upload_BTN";
            this.Upload_BTN.Size = new System.Drawing.Size(219, 29);
            this.Upload_BTN.TabIndex = 4;
            this.Upload_BTN.Text = "Upload";
            this.Upload_BTN.UseVisualStyleBackColor = true;
            this.Upload_BTN.Click += new System.EventHandler(this.Upload_BTN_Click);
            // 
            // Download_BTN
            // 
            this.Download_BTN.Location = new System.Drawing.Point(263, 191);
            this.Download_BTN.Name = "Download_BTN";
            this.Download_BTN.Size = new System.Drawing.Size(219, 29);
            this.Download_BTN.TabIndex = 5;
            this.Download_BTN.Text = "Download";
            this.Download_BTN.UseVisualStyleBackColor = true;
            this.Download_BTN.Click += new System.EventHandler(this.Download_BTN_Click);
            // 
            // RemoteFile_UD
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(500, 232);
            this.Controls.Add(this.Download_BTN);
            this.Controls.Add(this.Upload_BTN);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.Method_LB);
            this.Controls.Add(this.label1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Name = "RemoteFile_UD";
            this.Text = "Backup/restore settings from remote";
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ListBox Method_LB;
        private System.Windows.Forms.FolderBrowserDialog fbd = new System.Windows.Forms.FolderBrowserDialog();
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.TextBox Password_TB;
        private System.Windows.Forms.TextBox NAME_TB;
        private System.Windows.Forms.TextBox URL_TB;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.ContextMenuStrip contextMenuStrip1;
        private System.Windows.Forms.Button Upload_BTN;
        private System.Windows.Forms.Button Download_BTN;
        MainForm mainform;
        private IniManager iniManager = new IniManager("\\rtu_ekit_configure.ini");
    }
}
