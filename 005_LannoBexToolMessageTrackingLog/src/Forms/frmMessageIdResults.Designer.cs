namespace LannoBex.Tool.MessageTrackingLog.Forms
{
    partial class frmMessageIdResults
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
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmMessageIdResults));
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
            this.cmsLogs = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.tsmShowDetails = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.copyToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmCopyTimeStamp = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmCopySender = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmCopyRecipients = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmCopyRecipientsStatus = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmCopyMessageSubject = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmCopyEventId = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmCopySource = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmCopyMessageId = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmCopySize = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmCopyServer = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmCopyEventData = new System.Windows.Forms.ToolStripMenuItem();
            this.cmsLogs.SuspendLayout();
            this.SuspendLayout();
            // 
            // lvLogs
            // 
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
            this.lvLogs.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lvLogs.FullRowSelect = true;
            this.lvLogs.GridLines = true;
            this.lvLogs.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.lvLogs.HideSelection = false;
            this.lvLogs.Location = new System.Drawing.Point(0, 0);
            this.lvLogs.MultiSelect = false;
            this.lvLogs.Name = "lvLogs";
            this.lvLogs.Size = new System.Drawing.Size(1144, 556);
            this.lvLogs.TabIndex = 1;
            this.lvLogs.UseCompatibleStateImageBehavior = false;
            this.lvLogs.View = System.Windows.Forms.View.Details;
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
            // cmsLogs
            // 
            this.cmsLogs.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.cmsLogs.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsmShowDetails,
            this.toolStripSeparator1,
            this.copyToolStripMenuItem});
            this.cmsLogs.Name = "cmsLogs";
            this.cmsLogs.Size = new System.Drawing.Size(165, 58);
            // 
            // tsmShowDetails
            // 
            this.tsmShowDetails.Name = "tsmShowDetails";
            this.tsmShowDetails.Size = new System.Drawing.Size(164, 24);
            this.tsmShowDetails.Text = "Show Details";
            this.tsmShowDetails.Click += new System.EventHandler(this.tsmShowDetails_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(161, 6);
            // 
            // copyToolStripMenuItem
            // 
            this.copyToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsmCopyTimeStamp,
            this.tsmCopySender,
            this.tsmCopyRecipients,
            this.tsmCopyRecipientsStatus,
            this.tsmCopyMessageSubject,
            this.tsmCopyEventId,
            this.tsmCopySource,
            this.tsmCopyMessageId,
            this.tsmCopySize,
            this.tsmCopyServer,
            this.tsmCopyEventData});
            this.copyToolStripMenuItem.Name = "copyToolStripMenuItem";
            this.copyToolStripMenuItem.Size = new System.Drawing.Size(164, 24);
            this.copyToolStripMenuItem.Text = "Copy";
            // 
            // tsmCopyTimeStamp
            // 
            this.tsmCopyTimeStamp.Name = "tsmCopyTimeStamp";
            this.tsmCopyTimeStamp.Size = new System.Drawing.Size(203, 26);
            this.tsmCopyTimeStamp.Text = "Time Stamp";
            this.tsmCopyTimeStamp.Click += new System.EventHandler(this.tsmCopyTimeStamp_Click);
            // 
            // tsmCopySender
            // 
            this.tsmCopySender.Name = "tsmCopySender";
            this.tsmCopySender.Size = new System.Drawing.Size(203, 26);
            this.tsmCopySender.Text = "Sender";
            this.tsmCopySender.Click += new System.EventHandler(this.tsmCopySender_Click);
            // 
            // tsmCopyRecipients
            // 
            this.tsmCopyRecipients.Name = "tsmCopyRecipients";
            this.tsmCopyRecipients.Size = new System.Drawing.Size(203, 26);
            this.tsmCopyRecipients.Text = "Recipients";
            this.tsmCopyRecipients.Click += new System.EventHandler(this.tsmCopyRecipients_Click);
            // 
            // tsmCopyRecipientsStatus
            // 
            this.tsmCopyRecipientsStatus.Name = "tsmCopyRecipientsStatus";
            this.tsmCopyRecipientsStatus.Size = new System.Drawing.Size(203, 26);
            this.tsmCopyRecipientsStatus.Text = "RecipientStatus";
            this.tsmCopyRecipientsStatus.Click += new System.EventHandler(this.tsmCopyRecipientsStatus_Click);
            // 
            // tsmCopyMessageSubject
            // 
            this.tsmCopyMessageSubject.Name = "tsmCopyMessageSubject";
            this.tsmCopyMessageSubject.Size = new System.Drawing.Size(203, 26);
            this.tsmCopyMessageSubject.Text = "Message Subject";
            this.tsmCopyMessageSubject.Click += new System.EventHandler(this.tsmCopyMessageSubject_Click);
            // 
            // tsmCopyEventId
            // 
            this.tsmCopyEventId.Name = "tsmCopyEventId";
            this.tsmCopyEventId.Size = new System.Drawing.Size(203, 26);
            this.tsmCopyEventId.Text = "Event Id";
            this.tsmCopyEventId.Click += new System.EventHandler(this.tsmCopyEventId_Click);
            // 
            // tsmCopySource
            // 
            this.tsmCopySource.Name = "tsmCopySource";
            this.tsmCopySource.Size = new System.Drawing.Size(203, 26);
            this.tsmCopySource.Text = "Source";
            this.tsmCopySource.Click += new System.EventHandler(this.tsmCopySource_Click);
            // 
            // tsmCopyMessageId
            // 
            this.tsmCopyMessageId.Name = "tsmCopyMessageId";
            this.tsmCopyMessageId.Size = new System.Drawing.Size(203, 26);
            this.tsmCopyMessageId.Text = "Message Id";
            this.tsmCopyMessageId.Click += new System.EventHandler(this.tsmCopyMessageId_Click);
            // 
            // tsmCopySize
            // 
            this.tsmCopySize.Name = "tsmCopySize";
            this.tsmCopySize.Size = new System.Drawing.Size(203, 26);
            this.tsmCopySize.Text = "Size";
            this.tsmCopySize.Click += new System.EventHandler(this.tsmCopySize_Click);
            // 
            // tsmCopyServer
            // 
            this.tsmCopyServer.Name = "tsmCopyServer";
            this.tsmCopyServer.Size = new System.Drawing.Size(203, 26);
            this.tsmCopyServer.Text = "Server";
            this.tsmCopyServer.Click += new System.EventHandler(this.tsmCopyServer_Click);
            // 
            // tsmCopyEventData
            // 
            this.tsmCopyEventData.Name = "tsmCopyEventData";
            this.tsmCopyEventData.Size = new System.Drawing.Size(203, 26);
            this.tsmCopyEventData.Text = "Event Data";
            this.tsmCopyEventData.Click += new System.EventHandler(this.tsmCopyEventData_Click);
            // 
            // frmMessageIdResults
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(11F, 23F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1144, 556);
            this.Controls.Add(this.lvLogs);
            this.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(162)));
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.Name = "frmMessageIdResults";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "MessageId Results";
            this.Load += new System.EventHandler(this.frmMessageIdResults_Load);
            this.cmsLogs.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion
        private System.Windows.Forms.ListView lvLogs;
        private System.Windows.Forms.ColumnHeader colTimeStamp;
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
        private System.Windows.Forms.ContextMenuStrip cmsLogs;
        private System.Windows.Forms.ToolStripMenuItem tsmShowDetails;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripMenuItem copyToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem tsmCopyTimeStamp;
        private System.Windows.Forms.ToolStripMenuItem tsmCopySender;
        private System.Windows.Forms.ToolStripMenuItem tsmCopyRecipients;
        private System.Windows.Forms.ToolStripMenuItem tsmCopyRecipientsStatus;
        private System.Windows.Forms.ToolStripMenuItem tsmCopyMessageSubject;
        private System.Windows.Forms.ToolStripMenuItem tsmCopyEventId;
        private System.Windows.Forms.ToolStripMenuItem tsmCopySource;
        private System.Windows.Forms.ToolStripMenuItem tsmCopyMessageId;
        private System.Windows.Forms.ToolStripMenuItem tsmCopySize;
        private System.Windows.Forms.ToolStripMenuItem tsmCopyServer;
        private System.Windows.Forms.ToolStripMenuItem tsmCopyEventData;
        private System.Windows.Forms.ColumnHeader colServerHostName;
    }
}
