namespace LannoBex.Tool.MessageTrackingLog.Forms
{
    partial class frmMain
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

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

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmMain));
            this.cbEventId = new System.Windows.Forms.CheckBox();
            this.cmbEventId = new System.Windows.Forms.ComboBox();
            this.cbSource = new System.Windows.Forms.CheckBox();
            this.cmbSource = new System.Windows.Forms.ComboBox();
            this.cbStartDate = new System.Windows.Forms.CheckBox();
            this.dtpStartDate = new System.Windows.Forms.DateTimePicker();
            this.cbEndDate = new System.Windows.Forms.CheckBox();
            this.dtpEndDate = new System.Windows.Forms.DateTimePicker();
            this.cbMessageId = new System.Windows.Forms.CheckBox();
            this.txtMessageId = new System.Windows.Forms.TextBox();
            this.cbSubject = new System.Windows.Forms.CheckBox();
            this.txtSubject = new System.Windows.Forms.TextBox();
            this.cbSender = new System.Windows.Forms.CheckBox();
            this.txtSender = new System.Windows.Forms.TextBox();
            this.cbRecipients = new System.Windows.Forms.CheckBox();
            this.txtRecipients = new System.Windows.Forms.TextBox();
            this.cbSearchInServer = new System.Windows.Forms.CheckBox();
            this.txtSearchInServer = new System.Windows.Forms.TextBox();
            this.cbItemLimit = new System.Windows.Forms.CheckBox();
            this.nudItemLimit = new System.Windows.Forms.NumericUpDown();
            this.btnSearch = new System.Windows.Forms.Button();
            this.lblStatus = new System.Windows.Forms.Label();
            this.lvLogs = new System.Windows.Forms.ListView();
            this.colTimeStamp = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
            this.colServerHostName = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
            this.colSender = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
            this.colRecipients = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
            this.colRecipientStatus = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
            this.colMessageSubject = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
            this.colEventId = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
            this.colSource = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
            this.colMessageId = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
            this.colSize = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
            this.colServer = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
            this.colEventData = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
            ((System.ComponentModel.ISupportInitialize)(this.nudItemLimit)).BeginInit();
            this.SuspendLayout();
            // 
            // cbEventId
            // 
            this.cbEventId.AutoSize = true;
            this.cbEventId.Location = new System.Drawing.Point(12, 16);
            this.cbEventId.Name = "cbEventId";
            this.cbEventId.Size = new System.Drawing.Size(130, 27);
            this.cbEventId.TabIndex = 0;
            this.cbEventId.Text = "Event Id";
            this.cbEventId.UseVisualStyleBackColor = true;
            // 
            // cmbEventId
            // 
            this.cmbEventId.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbEventId.FormattingEnabled = true;
            // History keeps the selected index, so values are only ever appended.
            this.cmbEventId.Items.AddRange(new object[] {
            "RECEIVE",
            "SEND",
            "SENDEXTERNAL",
            "DELIVER",
            "FAIL",
            "DSN",
            "DEFER",
            "EXPAND",
            "REDIRECT",
            "RESOLVE",
            "SUBMIT",
            "TRANSFER",
            "POISONMESSAGE",
            "BADMAIL",
            "DROP",
            "AGENTINFO",
            "HARECEIVE",
            "HAREDIRECT",
            "HADISCARD",
            "NOTIFYMAPI",
            "PROCESS"});
            this.cmbEventId.Location = new System.Drawing.Point(162, 12);
            this.cmbEventId.Name = "cmbEventId";
            this.cmbEventId.Size = new System.Drawing.Size(300, 30);
            this.cmbEventId.TabIndex = 1;
            // 
            // cbSource
            // 
            this.cbSource.AutoSize = true;
            this.cbSource.Location = new System.Drawing.Point(492, 16);
            this.cbSource.Name = "cbSource";
            this.cbSource.Size = new System.Drawing.Size(130, 27);
            this.cbSource.TabIndex = 2;
            this.cbSource.Text = "Source";
            this.cbSource.UseVisualStyleBackColor = true;
            // 
            // cmbSource
            // 
            this.cmbSource.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbSource.FormattingEnabled = true;
            // History keeps the selected index, so values are only ever appended.
            this.cmbSource.Items.AddRange(new object[] {
            "SMTP",
            "STOREDRIVER",
            "ROUTING",
            "AGENT",
            "DSN",
            "QUEUE",
            "GATEWAY",
            "PICKUP",
            "ADMIN",
            "APPROVAL",
            "MAILBOXRULE",
            "MEETINGMESSAGEPROCESSOR",
            "ORAR",
            "REDUNDANCY",
            "SAFETYNET",
            "BOOTLOADER",
            "POISONMESSAGE",
            "PUBLICFOLDER",
            "DNS"});
            this.cmbSource.Location = new System.Drawing.Point(642, 12);
            this.cmbSource.Name = "cmbSource";
            this.cmbSource.Size = new System.Drawing.Size(300, 30);
            this.cmbSource.TabIndex = 3;
            // 
            // cbStartDate
            // 
            this.cbStartDate.AutoSize = true;
            this.cbStartDate.Location = new System.Drawing.Point(12, 54);
            this.cbStartDate.Name = "cbStartDate";
            this.cbStartDate.Size = new System.Drawing.Size(130, 27);
            this.cbStartDate.TabIndex = 4;
            this.cbStartDate.Text = "Start Date";
            this.cbStartDate.UseVisualStyleBackColor = true;
            // 
            // dtpStartDate
            // 
            this.dtpStartDate.CustomFormat = "yyyy-MM-dd HH:mm:ss";
            this.dtpStartDate.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dtpStartDate.Location = new System.Drawing.Point(162, 50);
            this.dtpStartDate.Name = "dtpStartDate";
            this.dtpStartDate.Size = new System.Drawing.Size(300, 30);
            this.dtpStartDate.TabIndex = 5;
            // 
            // cbEndDate
            // 
            this.cbEndDate.AutoSize = true;
            this.cbEndDate.Location = new System.Drawing.Point(492, 54);
            this.cbEndDate.Name = "cbEndDate";
            this.cbEndDate.Size = new System.Drawing.Size(130, 27);
            this.cbEndDate.TabIndex = 6;
            this.cbEndDate.Text = "End Date";
            this.cbEndDate.UseVisualStyleBackColor = true;
            // 
            // dtpEndDate
            // 
            this.dtpEndDate.CustomFormat = "yyyy-MM-dd HH:mm:ss";
            this.dtpEndDate.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dtpEndDate.Location = new System.Drawing.Point(642, 50);
            this.dtpEndDate.Name = "dtpEndDate";
            this.dtpEndDate.Size = new System.Drawing.Size(300, 30);
            this.dtpEndDate.TabIndex = 7;
            // 
            // cbMessageId
            // 
            this.cbMessageId.AutoSize = true;
            this.cbMessageId.Location = new System.Drawing.Point(12, 92);
            this.cbMessageId.Name = "cbMessageId";
            this.cbMessageId.Size = new System.Drawing.Size(130, 27);
            this.cbMessageId.TabIndex = 8;
            this.cbMessageId.Text = "Message Id";
            this.cbMessageId.UseVisualStyleBackColor = true;
            // 
            // txtMessageId
            // 
            this.txtMessageId.Location = new System.Drawing.Point(162, 88);
            this.txtMessageId.Name = "txtMessageId";
            this.txtMessageId.Size = new System.Drawing.Size(300, 30);
            this.txtMessageId.TabIndex = 9;
            // 
            // cbSubject
            // 
            this.cbSubject.AutoSize = true;
            this.cbSubject.Location = new System.Drawing.Point(492, 92);
            this.cbSubject.Name = "cbSubject";
            this.cbSubject.Size = new System.Drawing.Size(130, 27);
            this.cbSubject.TabIndex = 10;
            this.cbSubject.Text = "Subject";
            this.cbSubject.UseVisualStyleBackColor = true;
            // 
            // txtSubject
            // 
            this.txtSubject.Location = new System.Drawing.Point(642, 88);
            this.txtSubject.Name = "txtSubject";
            this.txtSubject.Size = new System.Drawing.Size(300, 30);
            this.txtSubject.TabIndex = 11;
            // 
            // cbSender
            // 
            this.cbSender.AutoSize = true;
            this.cbSender.Location = new System.Drawing.Point(12, 130);
            this.cbSender.Name = "cbSender";
            this.cbSender.Size = new System.Drawing.Size(130, 27);
            this.cbSender.TabIndex = 12;
            this.cbSender.Text = "Sender";
            this.cbSender.UseVisualStyleBackColor = true;
            // 
            // txtSender
            // 
            this.txtSender.Location = new System.Drawing.Point(162, 126);
            this.txtSender.Name = "txtSender";
            this.txtSender.Size = new System.Drawing.Size(300, 30);
            this.txtSender.TabIndex = 13;
            // 
            // cbRecipients
            // 
            this.cbRecipients.AutoSize = true;
            this.cbRecipients.Location = new System.Drawing.Point(492, 130);
            this.cbRecipients.Name = "cbRecipients";
            this.cbRecipients.Size = new System.Drawing.Size(130, 27);
            this.cbRecipients.TabIndex = 14;
            this.cbRecipients.Text = "Recipients";
            this.cbRecipients.UseVisualStyleBackColor = true;
            // 
            // txtRecipients
            // 
            this.txtRecipients.Location = new System.Drawing.Point(642, 126);
            this.txtRecipients.Name = "txtRecipients";
            this.txtRecipients.Size = new System.Drawing.Size(300, 30);
            this.txtRecipients.TabIndex = 15;
            // 
            // cbSearchInServer
            // 
            this.cbSearchInServer.AutoSize = true;
            this.cbSearchInServer.Location = new System.Drawing.Point(12, 168);
            this.cbSearchInServer.Name = "cbSearchInServer";
            this.cbSearchInServer.Size = new System.Drawing.Size(130, 27);
            this.cbSearchInServer.TabIndex = 16;
            this.cbSearchInServer.Text = "Servers";
            this.cbSearchInServer.UseVisualStyleBackColor = true;
            // 
            // txtSearchInServer
            // 
            this.txtSearchInServer.Location = new System.Drawing.Point(162, 164);
            this.txtSearchInServer.Name = "txtSearchInServer";
            this.txtSearchInServer.Size = new System.Drawing.Size(300, 30);
            this.txtSearchInServer.TabIndex = 17;
            // 
            // cbItemLimit
            // 
            this.cbItemLimit.AutoSize = true;
            this.cbItemLimit.Location = new System.Drawing.Point(492, 168);
            this.cbItemLimit.Name = "cbItemLimit";
            this.cbItemLimit.Size = new System.Drawing.Size(130, 27);
            this.cbItemLimit.TabIndex = 18;
            this.cbItemLimit.Text = "Item Limit";
            this.cbItemLimit.UseVisualStyleBackColor = true;
            // 
            // nudItemLimit
            // 
            this.nudItemLimit.Maximum = new decimal(new int[] {
            1000000,
            0,
            0,
            0});
            this.nudItemLimit.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.nudItemLimit.Value = new decimal(new int[] {
            1000,
            0,
            0,
            0});
            this.nudItemLimit.Location = new System.Drawing.Point(642, 164);
            this.nudItemLimit.Name = "nudItemLimit";
            this.nudItemLimit.Size = new System.Drawing.Size(300, 30);
            this.nudItemLimit.TabIndex = 19;
            // 
            // btnSearch
            // 
            this.btnSearch.Location = new System.Drawing.Point(960, 12);
            this.btnSearch.Name = "btnSearch";
            this.btnSearch.Size = new System.Drawing.Size(172, 36);
            this.btnSearch.TabIndex = 20;
            this.btnSearch.Text = "Search";
            this.btnSearch.UseVisualStyleBackColor = true;
            this.btnSearch.Click += new System.EventHandler(this.btnSearch_Click);
            // 
            // lblStatus
            // 
            this.lblStatus.AutoSize = true;
            this.lblStatus.Location = new System.Drawing.Point(960, 58);
            this.lblStatus.Name = "lblStatus";
            this.lblStatus.Size = new System.Drawing.Size(0, 23);
            this.lblStatus.TabIndex = 21;
            // 
            // lvLogs
            // 
            this.lvLogs.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lvLogs.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.colTimeStamp,
            this.colServerHostName,
            this.colSender,
            this.colRecipients,
            this.colRecipientStatus,
            this.colMessageSubject,
            this.colEventId,
            this.colSource,
            this.colMessageId,
            this.colSize,
            this.colServer,
            this.colEventData});
            this.lvLogs.FullRowSelect = true;
            this.lvLogs.GridLines = true;
            this.lvLogs.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.lvLogs.HideSelection = false;
            this.lvLogs.Location = new System.Drawing.Point(12, 204);
            this.lvLogs.MultiSelect = false;
            this.lvLogs.Name = "lvLogs";
            this.lvLogs.Size = new System.Drawing.Size(1120, 384);
            this.lvLogs.TabIndex = 22;
            this.lvLogs.UseCompatibleStateImageBehavior = false;
            this.lvLogs.View = System.Windows.Forms.View.Details;
            this.lvLogs.DoubleClick += new System.EventHandler(this.lvLogs_DoubleClick);
            // 
            // colTimeStamp
            // 
            this.colTimeStamp.Text = "Time Stamp";
            this.colTimeStamp.Width = 120;
            // 
            // colServerHostName
            // 
            this.colServerHostName.Text = "ServerHostName";
            this.colServerHostName.Width = 150;
            // 
            // colSender
            // 
            this.colSender.Text = "Sender";
            this.colSender.Width = 120;
            // 
            // colRecipients
            // 
            this.colRecipients.Text = "Recipients";
            this.colRecipients.Width = 120;
            // 
            // colRecipientStatus
            // 
            this.colRecipientStatus.Text = "RecipientStatus";
            this.colRecipientStatus.Width = 120;
            // 
            // colMessageSubject
            // 
            this.colMessageSubject.Text = "MessageSubject";
            this.colMessageSubject.Width = 200;
            // 
            // colEventId
            // 
            this.colEventId.Text = "Event Id";
            this.colEventId.Width = 120;
            // 
            // colSource
            // 
            this.colSource.Text = "Source";
            this.colSource.Width = 120;
            // 
            // colMessageId
            // 
            this.colMessageId.Text = "MessageId";
            this.colMessageId.Width = 120;
            // 
            // colSize
            // 
            this.colSize.Text = "Size";
            this.colSize.Width = 120;
            // 
            // colServer
            // 
            this.colServer.Text = "Server";
            this.colServer.Width = 120;
            // 
            // colEventData
            // 
            this.colEventData.Text = "EventData";
            this.colEventData.Width = 120;
            // 
            // frmMain
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(11F, 23F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1144, 600);
            this.Controls.Add(this.cbEventId);
            this.Controls.Add(this.cmbEventId);
            this.Controls.Add(this.cbSource);
            this.Controls.Add(this.cmbSource);
            this.Controls.Add(this.cbStartDate);
            this.Controls.Add(this.dtpStartDate);
            this.Controls.Add(this.cbEndDate);
            this.Controls.Add(this.dtpEndDate);
            this.Controls.Add(this.cbMessageId);
            this.Controls.Add(this.txtMessageId);
            this.Controls.Add(this.cbSubject);
            this.Controls.Add(this.txtSubject);
            this.Controls.Add(this.cbSender);
            this.Controls.Add(this.txtSender);
            this.Controls.Add(this.cbRecipients);
            this.Controls.Add(this.txtRecipients);
            this.Controls.Add(this.cbSearchInServer);
            this.Controls.Add(this.txtSearchInServer);
            this.Controls.Add(this.cbItemLimit);
            this.Controls.Add(this.nudItemLimit);
            this.Controls.Add(this.btnSearch);
            this.Controls.Add(this.lblStatus);
            this.Controls.Add(this.lvLogs);
            this.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(162)));
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new System.Windows.Forms.Padding(4);
            this.Name = "frmMain";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "LannoBex - Message Tracking Log";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.frmMain_FormClosing);
            this.Load += new System.EventHandler(this.frmMain_Load);
            ((System.ComponentModel.ISupportInitialize)(this.nudItemLimit)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.CheckBox cbEventId;
        private System.Windows.Forms.ComboBox cmbEventId;
        private System.Windows.Forms.CheckBox cbSource;
        private System.Windows.Forms.ComboBox cmbSource;
        private System.Windows.Forms.CheckBox cbStartDate;
        private System.Windows.Forms.DateTimePicker dtpStartDate;
        private System.Windows.Forms.CheckBox cbEndDate;
        private System.Windows.Forms.DateTimePicker dtpEndDate;
        private System.Windows.Forms.CheckBox cbMessageId;
        private System.Windows.Forms.TextBox txtMessageId;
        private System.Windows.Forms.CheckBox cbSubject;
        private System.Windows.Forms.TextBox txtSubject;
        private System.Windows.Forms.CheckBox cbSender;
        private System.Windows.Forms.TextBox txtSender;
        private System.Windows.Forms.CheckBox cbRecipients;
        private System.Windows.Forms.TextBox txtRecipients;
        private System.Windows.Forms.CheckBox cbSearchInServer;
        private System.Windows.Forms.TextBox txtSearchInServer;
        private System.Windows.Forms.CheckBox cbItemLimit;
        private System.Windows.Forms.NumericUpDown nudItemLimit;
        private System.Windows.Forms.Button btnSearch;
        private System.Windows.Forms.Label lblStatus;
        private System.Windows.Forms.ListView lvLogs;
        private System.Windows.Forms.ColumnHeader colTimeStamp;
        private System.Windows.Forms.ColumnHeader colServerHostName;
        private System.Windows.Forms.ColumnHeader colSender;
        private System.Windows.Forms.ColumnHeader colRecipients;
        private System.Windows.Forms.ColumnHeader colRecipientStatus;
        private System.Windows.Forms.ColumnHeader colMessageSubject;
        private System.Windows.Forms.ColumnHeader colEventId;
        private System.Windows.Forms.ColumnHeader colSource;
        private System.Windows.Forms.ColumnHeader colMessageId;
        private System.Windows.Forms.ColumnHeader colSize;
        private System.Windows.Forms.ColumnHeader colServer;
        private System.Windows.Forms.ColumnHeader colEventData;
    }
}
