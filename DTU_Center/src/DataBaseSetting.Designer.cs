namespace DTU_Center
{
    partial class DataBaseSetting
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.radioBnDbTypeMySql = new System.Windows.Forms.RadioButton();
            this.radioBnDbTypeSql = new System.Windows.Forms.RadioButton();
            this.radioBnDbTypeNone = new System.Windows.Forms.RadioButton();
            this.mainDBgroup = new System.Windows.Forms.GroupBox();
            this.bnDashboard = new System.Windows.Forms.Button();
            this.label5 = new System.Windows.Forms.Label();
            this.label16 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.textPass = new System.Windows.Forms.TextBox();
            this.bnVerifyDb = new System.Windows.Forms.Button();
            this.textUserName = new System.Windows.Forms.TextBox();
            this.nudSqlSizeLimit = new System.Windows.Forms.NumericUpDown();
            this.textPortNumber = new System.Windows.Forms.TextBox();
            this.textIpAddr = new System.Windows.Forms.TextBox();
            this.chkBoxSqlSizeLimit = new System.Windows.Forms.CheckBox();
            this.label2 = new System.Windows.Forms.Label();
            this.label12 = new System.Windows.Forms.Label();
            this.textDbName = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.txSqlGb = new System.Windows.Forms.Label();
            this.backupDBgroup = new System.Windows.Forms.GroupBox();
            this.bnVerifyDbBackup = new System.Windows.Forms.Button();
            this.label6 = new System.Windows.Forms.Label();
            this.label7 = new System.Windows.Forms.Label();
            this.label11 = new System.Windows.Forms.Label();
            this.label8 = new System.Windows.Forms.Label();
            this.textPassBackup = new System.Windows.Forms.TextBox();
            this.textUserNameBackup = new System.Windows.Forms.TextBox();
            this.textPortNumberBackup = new System.Windows.Forms.TextBox();
            this.textIpAddrBackup = new System.Windows.Forms.TextBox();
            this.label9 = new System.Windows.Forms.Label();
            this.textDbNameBackup = new System.Windows.Forms.TextBox();
            this.label10 = new System.Windows.Forms.Label();
            this.labelErrorImg = new System.Windows.Forms.Label();
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnOK = new System.Windows.Forms.Button();
            this.labelErrorTxt = new System.Windows.Forms.Label();
            this.groupBox1.SuspendLayout();
            this.mainDBgroup.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudSqlSizeLimit)).BeginInit();
            this.backupDBgroup.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.radioBnDbTypeMySql);
            this.groupBox1.Controls.Add(this.radioBnDbTypeSql);
            this.groupBox1.Controls.Add(this.radioBnDbTypeNone);
            this.groupBox1.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            this.groupBox1.Location = new System.Drawing.Point(15, 10);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(336, 49);
            this.groupBox1.TabIndex = 22;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Database Type";
            // 
            // radioBnDbTypeMySql
            // 
            this.radioBnDbTypeMySql.AutoSize = true;
            this.radioBnDbTypeMySql.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
            this.radioBnDbTypeMySql.ForeColor = System.Drawing.Color.Blue;
            this.radioBnDbTypeMySql.Location = new System.Drawing.Point(250, 20);
            this.radioBnDbTypeMySql.Name = "radioBnDbTypeMySql";
            this.radioBnDbTypeMySql.Size = new System.Drawing.Size(74, 20);
            this.radioBnDbTypeMySql.TabIndex = 25;
            this.radioBnDbTypeMySql.Text = "My SQL";
            this.radioBnDbTypeMySql.UseVisualStyleBackColor = true;
            this.radioBnDbTypeMySql.CheckedChanged += new System.EventHandler(this.RadioBnDbTypeMySql_CheckedChanged);
            // 
            // radioBnDbTypeSql
            // 
            this.radioBnDbTypeSql.AutoSize = true;
            this.radioBnDbTypeSql.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
            this.radioBnDbTypeSql.ForeColor = System.Drawing.Color.Blue;
            this.radioBnDbTypeSql.Location = new System.Drawing.Point(109, 20);
            this.radioBnDbTypeSql.Name = "radioBnDbTypeSql";
            this.radioBnDbTypeSql.Size = new System.Drawing.Size(122, 20);
            this.radioBnDbTypeSql.TabIndex = 1;
            this.radioBnDbTypeSql.Text = "MS SQL Server";
            this.radioBnDbTypeSql.UseVisualStyleBackColor = true;
            this.radioBnDbTypeSql.CheckedChanged += new System.EventHandler(this.RadioBnDbTypeSql_CheckedChanged);
            // 
            // radioBnDbTypeNone
            // 
            this.radioBnDbTypeNone.AutoSize = true;
            this.radioBnDbTypeNone.Checked = true;
            this.radioBnDbTypeNone.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
            this.radioBnDbTypeNone.ForeColor = System.Drawing.Color.Blue;
            this.radioBnDbTypeNone.Location = new System.Drawing.Point(31, 20);
            this.radioBnDbTypeNone.Name = "radioBnDbTypeNone";
            this.radioBnDbTypeNone.Size = new System.Drawing.Size(58, 20);
            this.radioBnDbTypeNone.TabIndex = 0;
            this.radioBnDbTypeNone.TabStop = true;
            this.radioBnDbTypeNone.Text = "None";
            this.radioBnDbTypeNone.UseVisualStyleBackColor = true;
            this.radioBnDbTypeNone.CheckedChanged += new System.EventHandler(this.RadioBnDbTypeNone_CheckedChanged);
            // 
            // mainDBgroup
            // 
            this.mainDBgroup.Controls.Add(this.bnDashboard);
            this.mainDBgroup.Controls.Add(this.label5);
            this.mainDBgroup.Controls.Add(this.label16);
            this.mainDBgroup.Controls.Add(this.label4);
            this.mainDBgroup.Controls.Add(this.label3);
            this.mainDBgroup.Controls.Add(this.textPass);
            this.mainDBgroup.Controls.Add(this.bnVerifyDb);
            this.mainDBgroup.Controls.Add(this.textUserName);
            this.mainDBgroup.Controls.Add(this.nudSqlSizeLimit);
            this.mainDBgroup.Controls.Add(this.textPortNumber);
            this.mainDBgroup.Controls.Add(this.textIpAddr);
            this.mainDBgroup.Controls.Add(this.chkBoxSqlSizeLimit);
            this.mainDBgroup.Controls.Add(this.label2);
            this.mainDBgroup.Controls.Add(this.label12);
            this.mainDBgroup.Controls.Add(this.textDbName);
            this.mainDBgroup.Controls.Add(this.label1);
            this.mainDBgroup.Controls.Add(this.txSqlGb);
            this.mainDBgroup.Location = new System.Drawing.Point(15, 72);
            this.mainDBgroup.Name = "mainDBgroup";
            this.mainDBgroup.Size = new System.Drawing.Size(605, 255);
            this.mainDBgroup.TabIndex = 23;
            this.mainDBgroup.TabStop = false;
            this.mainDBgroup.Text = "SQL Database Communication Configuration";
            this.mainDBgroup.Visible = false;
            // 
            // bnDashboard
            // 
            this.bnDashboard.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Bold);
            this.bnDashboard.ForeColor = System.Drawing.Color.Blue;
            this.bnDashboard.Location = new System.Drawing.Point(459, 95);
            this.bnDashboard.Name = "bnDashboard";
            this.bnDashboard.Size = new System.Drawing.Size(96, 35);
            this.bnDashboard.TabIndex = 42;
            this.bnDashboard.Text = "Dashboard";
            this.bnDashboard.UseVisualStyleBackColor = true;
            this.bnDashboard.Click += new System.EventHandler(this.BtnDashboard_Click);
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            this.label5.ForeColor = System.Drawing.SystemColors.ControlText;
            this.label5.Location = new System.Drawing.Point(343, 68);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(72, 16);
            this.label5.TabIndex = 28;
            this.label5.Text = "Password :";
            // 
            // label16
            // 
            this.label16.AutoSize = true;
            this.label16.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            this.label16.ForeColor = System.Drawing.SystemColors.ControlText;
            this.label16.Location = new System.Drawing.Point(73, 252);
            this.label16.Name = "label16";
            this.label16.Size = new System.Drawing.Size(0, 16);
            this.label16.TabIndex = 41;
            this.label16.Visible = false;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            this.label4.ForeColor = System.Drawing.SystemColors.ControlText;
            this.label4.Location = new System.Drawing.Point(335, 32);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(80, 16);
            this.label4.TabIndex = 25;
            this.label4.Text = "User Name :";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            this.label3.ForeColor = System.Drawing.SystemColors.ControlText;
            this.label3.Location = new System.Drawing.Point(49, 104);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(88, 16);
            this.label3.TabIndex = 25;
            this.label3.Text = "Port Number :";
            // 
            // textPass
            // 
            this.textPass.BackColor = System.Drawing.SystemColors.Info;
            this.textPass.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            this.textPass.Location = new System.Drawing.Point(427, 65);
            this.textPass.Name = "textPass";
            this.textPass.Size = new System.Drawing.Size(149, 22);
            this.textPass.TabIndex = 27;
            this.textPass.UseSystemPasswordChar = true;
            // 
            // bnVerifyDb
            // 
            this.bnVerifyDb.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
            this.bnVerifyDb.ForeColor = System.Drawing.Color.Blue;
            this.bnVerifyDb.Location = new System.Drawing.Point(335, 95);
            this.bnVerifyDb.Name = "bnVerifyDb";
            this.bnVerifyDb.Size = new System.Drawing.Size(75, 35);
            this.bnVerifyDb.TabIndex = 24;
            this.bnVerifyDb.Text = "Verify DB";
            this.bnVerifyDb.UseVisualStyleBackColor = true;
            this.bnVerifyDb.Visible = false;
            this.bnVerifyDb.Click += new System.EventHandler(this.BnVerifyDb_Click);
            // 
            // textUserName
            // 
            this.textUserName.BackColor = System.Drawing.SystemColors.Info;
            this.textUserName.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            this.textUserName.Location = new System.Drawing.Point(427, 29);
            this.textUserName.Name = "textUserName";
            this.textUserName.Size = new System.Drawing.Size(149, 22);
            this.textUserName.TabIndex = 26;
            // 
            // nudSqlSizeLimit
            // 
            this.nudSqlSizeLimit.Location = new System.Drawing.Point(203, 150);
            this.nudSqlSizeLimit.Maximum = new decimal(new int[] { 2097152, 0, 0, 0 });
            this.nudSqlSizeLimit.Minimum = new decimal(new int[] { 10, 0, 0, 0 });
            this.nudSqlSizeLimit.Name = "nudSqlSizeLimit";
            this.nudSqlSizeLimit.Size = new System.Drawing.Size(120, 22);
            this.nudSqlSizeLimit.TabIndex = 38;
            this.nudSqlSizeLimit.Value = new decimal(new int[] { 1024, 0, 0, 0 });
            // 
            // textPortNumber
            // 
            this.textPortNumber.BackColor = System.Drawing.Color.WhiteSmoke;
            this.textPortNumber.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            this.textPortNumber.Location = new System.Drawing.Point(153, 104);
            this.textPortNumber.Name = "textPortNumber";
            this.textPortNumber.ReadOnly = true;
            this.textPortNumber.Size = new System.Drawing.Size(149, 22);
            this.textPortNumber.TabIndex = 25;
            this.textPortNumber.Text = "1433";
            // 
            // textIpAddr
            // 
            this.textIpAddr.BackColor = System.Drawing.SystemColors.Info;
            this.textIpAddr.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            this.textIpAddr.Location = new System.Drawing.Point(153, 68);
            this.textIpAddr.Name = "textIpAddr";
            this.textIpAddr.Size = new System.Drawing.Size(149, 22);
            this.textIpAddr.TabIndex = 24;
            this.textIpAddr.Text = "127.0.0.1";
            this.textIpAddr.TextChanged += new System.EventHandler(this.TextBoxIPAddress_TextChanged);
            // 
            // chkBoxSqlSizeLimit
            // 
            this.chkBoxSqlSizeLimit.AutoSize = true;
            this.chkBoxSqlSizeLimit.Location = new System.Drawing.Point(52, 153);
            this.chkBoxSqlSizeLimit.Name = "chkBoxSqlSizeLimit";
            this.chkBoxSqlSizeLimit.Size = new System.Drawing.Size(15, 14);
            this.chkBoxSqlSizeLimit.TabIndex = 37;
            this.chkBoxSqlSizeLimit.UseVisualStyleBackColor = true;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            this.label2.ForeColor = System.Drawing.SystemColors.ControlText;
            this.label2.Location = new System.Drawing.Point(58, 68);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(78, 16);
            this.label2.TabIndex = 24;
            this.label2.Text = "IP Address :";
            // 
            // label12
            // 
            this.label12.AutoSize = true;
            this.label12.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            this.label12.ForeColor = System.Drawing.SystemColors.ControlText;
            this.label12.Location = new System.Drawing.Point(73, 150);
            this.label12.Name = "label12";
            this.label12.Size = new System.Drawing.Size(73, 16);
            this.label12.TabIndex = 29;
            this.label12.Text = "Size Limit :";
            // 
            // textDbName
            // 
            this.textDbName.BackColor = System.Drawing.SystemColors.Info;
            this.textDbName.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            this.textDbName.Location = new System.Drawing.Point(153, 32);
            this.textDbName.Name = "textDbName";
            this.textDbName.Size = new System.Drawing.Size(149, 22);
            this.textDbName.TabIndex = 1;
            this.textDbName.Text = "rtu_db";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            this.label1.ForeColor = System.Drawing.SystemColors.ControlText;
            this.label1.Location = new System.Drawing.Point(29, 32);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(108, 16);
            this.label1.TabIndex = 0;
            this.label1.Text = "Database Name :";
            // 
            // txSqlGb
            // 
            this.txSqlGb.AutoSize = true;
            this.txSqlGb.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            this.txSqlGb.ForeColor = System.Drawing.SystemColors.ControlText;
            this.txSqlGb.Location = new System.Drawing.Point(329, 151);
            this.txSqlGb.Name = "txSqlGb";
            this.txSqlGb.Size = new System.Drawing.Size(95, 16);
            this.txSqlGb.TabIndex = 31;
            this.txSqlGb.Text = "MB (Max. 2TB)";
            // 
            // backupDBgroup
            // 
            this.backupDBgroup.Controls.Add(this.bnVerifyDbBackup);
            this.backupDBgroup.Controls.Add(this.label6);
            this.backupDBgroup.Controls.Add(this.label7);
            this.backupDBgroup.Controls.Add(this.label11);
            this.backupDBgroup.Controls.Add(this.label8);
            this.backupDBgroup.Controls.Add(this.textPassBackup);
            this.backupDBgroup.Controls.Add(this.textUserNameBackup);
            this.backupDBgroup.Controls.Add(this.textPortNumberBackup);
            this.backupDBgroup.Controls.Add(this.textIpAddrBackup);
            this.backupDBgroup.Controls.Add(this.label9);
            this.backupDBgroup.Controls.Add(this.textDbNameBackup);
            this.backupDBgroup.Controls.Add(this.label10);
            this.backupDBgroup.Location = new System.Drawing.Point(16, 380);
            this.backupDBgroup.Name = "backupDBgroup";
            this.backupDBgroup.Size = new System.Drawing.Size(604, 186);
            this.backupDBgroup.TabIndex = 25;
            this.backupDBgroup.TabStop = false;
            this.backupDBgroup.Text = "SQL Database Communication Configuration";
            // 
            // bnVerifyDbBackup
            // 
            this.bnVerifyDbBackup.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
            this.bnVerifyDbBackup.ForeColor = System.Drawing.Color.ForestGreen;
            this.bnVerifyDbBackup.Location = new System.Drawing.Point(337, 130);
            this.bnVerifyDbBackup.Name = "bnVerifyDbBackup";
            this.bnVerifyDbBackup.Size = new System.Drawing.Size(75, 35);
            this.bnVerifyDbBackup.TabIndex = 28;
            this.bnVerifyDbBackup.Text = "Verify DB";
            this.bnVerifyDbBackup.UseVisualStyleBackColor = true;
            this.bnVerifyDbBackup.Visible = false;
            this.bnVerifyDbBackup.Click += new System.EventHandler(this.BnVerifyDbBackup_Click);
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            this.label6.ForeColor = System.Drawing.SystemColors.ControlText;
            this.label6.Location = new System.Drawing.Point(338, 100);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(72, 16);
            this.label6.TabIndex = 28;
            this.label6.Text = "Password :";
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            this.label7.ForeColor = System.Drawing.SystemColors.ControlText;
            this.label7.Location = new System.Drawing.Point(331, 64);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(80, 16);
            this.label7.TabIndex = 25;
            this.label7.Text = "User Name :";
            // 
            // label11
            // 
            this.label11.AutoSize = true;
            this.label11.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
            this.label11.ForeColor = System.Drawing.Color.ForestGreen;
            this.label11.Location = new System.Drawing.Point(6, 25);
            this.label11.Name = "label11";
            this.label11.Size = new System.Drawing.Size(97, 19);
            this.label11.TabIndex = 26;
            this.label11.Text = "[ BACKUP ]";
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            this.label8.ForeColor = System.Drawing.SystemColors.ControlText;
            this.label8.Location = new System.Drawing.Point(49, 136);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(88, 16);
            this.label8.TabIndex = 25;
            this.label8.Text = "Port Number :";
            // 
            // textPassBackup
            // 
            this.textPassBackup.BackColor = System.Drawing.SystemColors.Info;
            this.textPassBackup.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            this.textPassBackup.Location = new System.Drawing.Point(426, 100);
            this.textPassBackup.Name = "textPassBackup";
            this.textPassBackup.Size = new System.Drawing.Size(149, 22);
            this.textPassBackup.TabIndex = 27;
            this.textPassBackup.UseSystemPasswordChar = true;
            // 
            // textUserNameBackup
            // 
            this.textUserNameBackup.BackColor = System.Drawing.SystemColors.Info;
            this.textUserNameBackup.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            this.textUserNameBackup.Location = new System.Drawing.Point(426, 64);
            this.textUserNameBackup.Name = "textUserNameBackup";
            this.textUserNameBackup.Size = new System.Drawing.Size(149, 22);
            this.textUserNameBackup.TabIndex = 26;
            // 
            // textPortNumberBackup
            // 
            this.textPortNumberBackup.BackColor = System.Drawing.Color.WhiteSmoke;
            this.textPortNumberBackup.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            this.textPortNumberBackup.Location = new System.Drawing.Point(153, 136);
            this.textPortNumberBackup.Name = "textPortNumberBackup";
            this.textPortNumberBackup.ReadOnly = true;
            this.textPortNumberBackup.Size = new System.Drawing.Size(149, 22);
            this.textPortNumberBackup.TabIndex = 25;
            this.textPortNumberBackup.Text = "1433";
            // 
            // textIpAddrBackup
            // 
            this.textIpAddrBackup.BackColor = System.Drawing.SystemColors.Info;
            this.textIpAddrBackup.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            this.textIpAddrBackup.Location = new System.Drawing.Point(153, 100);
            this.textIpAddrBackup.Name = "textIpAddrBackup";
            this.textIpAddrBackup.Size = new System.Drawing.Size(149, 22);
            this.textIpAddrBackup.TabIndex = 24;
            this.textIpAddrBackup.Text = "127.0.0.1";
            this.textIpAddrBackup.TextChanged += new System.EventHandler(this.TextBoxIPAddress_TextChanged);
            // 
            // label9
            // 
            this.label9.AutoSize = true;
            this.label9.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            this.label9.ForeColor = System.Drawing.SystemColors.ControlText;
            this.label9.Location = new System.Drawing.Point(58, 100);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(78, 16);
            this.label9.TabIndex = 24;
            this.label9.Text = "IP Address :";
            // 
            // textDbNameBackup
            // 
            this.textDbNameBackup.BackColor = System.Drawing.SystemColors.Info;
            this.textDbNameBackup.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            this.textDbNameBackup.Location = new System.Drawing.Point(153, 64);
            this.textDbNameBackup.Name = "textDbNameBackup";
            this.textDbNameBackup.Size = new System.Drawing.Size(149, 22);
            this.textDbNameBackup.TabIndex = 1;
            this.textDbNameBackup.Text = "rtu_db";
            // 
            // label10
            // 
            this.label10.AutoSize = true;
            this.label10.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            this.label10.ForeColor = System.Drawing.SystemColors.ControlText;
            this.label10.Location = new System.Drawing.Point(29, 64);
            this.label10.Name = "label10";
            this.label10.Size = new System.Drawing.Size(108, 16);
            this.label10.TabIndex = 0;
            this.label10.Text = "Database Name :";
            // 
            // labelErrorImg
            // 
            this.labelErrorImg.Image = global::DTU_Center.Properties.Resources.status_warning_36;
            this.labelErrorImg.Location = new System.Drawing.Point(374, 23);
            this.labelErrorImg.Name = "labelErrorImg";
            this.labelErrorImg.Size = new System.Drawing.Size(39, 36);
            this.labelErrorImg.TabIndex = 39;
            this.labelErrorImg.Visible = false;
            // 
            // btnCancel
            // 
            this.btnCancel.BackColor = System.Drawing.Color.White;
            this.btnCancel.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
            this.btnCancel.Image = global::DTU_Center.Properties.Resources.button_cancel_36;
            this.btnCancel.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnCancel.Location = new System.Drawing.Point(138, 591);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(125, 65);
            this.btnCancel.TabIndex = 21;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = false;
            this.btnCancel.Click += new System.EventHandler(this.BtnCancel_Click);
            // 
            // btnOK
            // 
            this.btnOK.BackColor = System.Drawing.Color.White;
            this.btnOK.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
            this.btnOK.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
            this.btnOK.Image = global::DTU_Center.Properties.Resources.button_ok_36;
            this.btnOK.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnOK.Location = new System.Drawing.Point(376, 591);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(125, 65);
            this.btnOK.TabIndex = 20;
            this.btnOK.Tag = "";
            this.btnOK.Text = "OK";
            this.btnOK.UseVisualStyleBackColor = false;
            this.btnOK.Click += new System.EventHandler(this.BtnOK_Click);
            // 
            // labelErrorTxt
            // 
            this.labelErrorTxt.AutoSize = true;
            this.labelErrorTxt.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
            this.labelErrorTxt.ForeColor = System.Drawing.Color.Red;
            this.labelErrorTxt.Location = new System.Drawing.Point(439, 32);
            this.labelErrorTxt.Name = "labelErrorTxt";
            this.labelErrorTxt.Size = new System.Drawing.Size(131, 16);
            this.labelErrorTxt.TabIndex = 40;
            this.labelErrorTxt.Text = "SQL Disconnected!!";
            this.labelErrorTxt.Visible = false;
            // 
            // DataBaseSetting
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.WhiteSmoke;
            this.ClientSize = new System.Drawing.Size(631, 697);
            this.Controls.Add(this.labelErrorTxt);
            this.Controls.Add(this.labelErrorImg);
            this.Controls.Add(this.backupDBgroup);
            this.Controls.Add(this.mainDBgroup);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOK);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Name = "DataBaseSetting";
            this.Text = "Database Properties";
            this.Load += new System.EventHandler(this.DataBaseSetting_Load);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.mainDBgroup.ResumeLayout(false);
            this.mainDBgroup.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudSqlSizeLimit)).EndInit();
            this.backupDBgroup.ResumeLayout(false);
            this.backupDBgroup.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.RadioButton radioBnDbTypeSql;
        private System.Windows.Forms.RadioButton radioBnDbTypeNone;
        private System.Windows.Forms.GroupBox mainDBgroup;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox textDbName;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox textUserName;
        private System.Windows.Forms.TextBox textPortNumber;
        private System.Windows.Forms.TextBox textIpAddr;
        private System.Windows.Forms.TextBox textPass;
        private System.Windows.Forms.Button bnVerifyDb;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.RadioButton radioBnDbTypeMySql;
        private System.Windows.Forms.GroupBox backupDBgroup;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.TextBox textPassBackup;
        private System.Windows.Forms.TextBox textUserNameBackup;
        private System.Windows.Forms.TextBox textPortNumberBackup;
        private System.Windows.Forms.TextBox textIpAddrBackup;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.TextBox textDbNameBackup;
        private System.Windows.Forms.Label label10;
        private System.Windows.Forms.Label label11;
        private System.Windows.Forms.Button bnVerifyDbBackup;
        private System.Windows.Forms.Label label12;
        private System.Windows.Forms.Label txSqlGb;
        private System.Windows.Forms.CheckBox chkBoxSqlSizeLimit;
        private System.Windows.Forms.NumericUpDown nudSqlSizeLimit;
        private System.Windows.Forms.Label labelErrorImg;
        private System.Windows.Forms.Label labelErrorTxt;
        private System.Windows.Forms.Label label16;
        private System.Windows.Forms.Button bnDashboard;
    }
}
