namespace LannoBex.Console.UI.Forms
{
    partial class frmPolicyTester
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

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmPolicyTester));
            this.btnHelp1 = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnSave = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.txtFrom = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.cbFromIsInternal = new System.Windows.Forms.CheckBox();
            this.label2 = new System.Windows.Forms.Label();
            this.txtTo = new System.Windows.Forms.TextBox();
            this.cbToIsInternal = new System.Windows.Forms.CheckBox();
            this.label4 = new System.Windows.Forms.Label();
            this.lblTestingRule = new System.Windows.Forms.Label();
            this.cbRulAllRules = new System.Windows.Forms.CheckBox();
            this.label5 = new System.Windows.Forms.Label();
            this.txtSubject = new System.Windows.Forms.TextBox();
            this.label6 = new System.Windows.Forms.Label();
            this.rtbBody = new System.Windows.Forms.RichTextBox();
            this.label7 = new System.Windows.Forms.Label();
            this.lbAttachments = new System.Windows.Forms.ListBox();
            this.btnAddFile = new System.Windows.Forms.Button();
            this.btnRemoveFile = new System.Windows.Forms.Button();
            this.label8 = new System.Windows.Forms.Label();
            this.rtb1 = new System.Windows.Forms.RichTextBox();
            this.wb1 = new System.Windows.Forms.WebBrowser();
            this.lbHeaders = new System.Windows.Forms.ListBox();
            this.btnAddHeader = new System.Windows.Forms.Button();
            this.btnRemoveHeader = new System.Windows.Forms.Button();
            this.label9 = new System.Windows.Forms.Label();
            this.lblResult = new System.Windows.Forms.Label();
            this.pnlWeb = new System.Windows.Forms.Panel();
            this.btnShowSourceCode = new System.Windows.Forms.Button();
            this.pnlWeb.SuspendLayout();
            this.SuspendLayout();
            // 
            // btnHelp1
            // 
            this.btnHelp1.Image = ((System.Drawing.Image)(resources.GetObject("btnHelp1.Image")));
            this.btnHelp1.Location = new System.Drawing.Point(122, 474);
            this.btnHelp1.Name = "btnHelp1";
            this.btnHelp1.Size = new System.Drawing.Size(40, 40);
            this.btnHelp1.TabIndex = 18;
            this.btnHelp1.UseVisualStyleBackColor = true;
            // 
            // btnCancel
            // 
            this.btnCancel.Location = new System.Drawing.Point(280, 474);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(106, 40);
            this.btnCancel.TabIndex = 17;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // btnSave
            // 
            this.btnSave.Location = new System.Drawing.Point(168, 474);
            this.btnSave.Name = "btnSave";
            this.btnSave.Size = new System.Drawing.Size(106, 40);
            this.btnSave.TabIndex = 16;
            this.btnSave.Text = "Run";
            this.btnSave.UseVisualStyleBackColor = true;
            this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(16, 72);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(118, 26);
            this.label1.TabIndex = 24;
            this.label1.Text = "From :";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // txtFrom
            // 
            this.txtFrom.Location = new System.Drawing.Point(122, 72);
            this.txtFrom.Name = "txtFrom";
            this.txtFrom.Size = new System.Drawing.Size(375, 26);
            this.txtFrom.TabIndex = 2;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(16, 532);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(95, 18);
            this.label3.TabIndex = 30;
            this.label3.Text = "Test Results:";
            // 
            // cbFromIsInternal
            // 
            this.cbFromIsInternal.AutoSize = true;
            this.cbFromIsInternal.Checked = true;
            this.cbFromIsInternal.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cbFromIsInternal.Location = new System.Drawing.Point(503, 75);
            this.cbFromIsInternal.Name = "cbFromIsInternal";
            this.cbFromIsInternal.Size = new System.Drawing.Size(91, 22);
            this.cbFromIsInternal.TabIndex = 3;
            this.cbFromIsInternal.Text = "Is Internal";
            this.cbFromIsInternal.UseVisualStyleBackColor = true;
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(16, 103);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(118, 26);
            this.label2.TabIndex = 24;
            this.label2.Text = "To :";
            this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // txtTo
            // 
            this.txtTo.Location = new System.Drawing.Point(122, 103);
            this.txtTo.Name = "txtTo";
            this.txtTo.Size = new System.Drawing.Size(375, 26);
            this.txtTo.TabIndex = 4;
            // 
            // cbToIsInternal
            // 
            this.cbToIsInternal.AutoSize = true;
            this.cbToIsInternal.Checked = true;
            this.cbToIsInternal.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cbToIsInternal.Location = new System.Drawing.Point(503, 106);
            this.cbToIsInternal.Name = "cbToIsInternal";
            this.cbToIsInternal.Size = new System.Drawing.Size(91, 22);
            this.cbToIsInternal.TabIndex = 5;
            this.cbToIsInternal.Text = "Is Internal";
            this.cbToIsInternal.UseVisualStyleBackColor = true;
            // 
            // label4
            // 
            this.label4.Location = new System.Drawing.Point(12, 9);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(118, 26);
            this.label4.TabIndex = 24;
            this.label4.Text = "Testing Rule :";
            this.label4.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lblTestingRule
            // 
            this.lblTestingRule.AutoSize = true;
            this.lblTestingRule.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblTestingRule.Location = new System.Drawing.Point(118, 12);
            this.lblTestingRule.Name = "lblTestingRule";
            this.lblTestingRule.Size = new System.Drawing.Size(14, 19);
            this.lblTestingRule.TabIndex = 0;
            this.lblTestingRule.Text = "-";
            // 
            // cbRulAllRules
            // 
            this.cbRulAllRules.AutoSize = true;
            this.cbRulAllRules.Location = new System.Drawing.Point(122, 40);
            this.cbRulAllRules.Name = "cbRulAllRules";
            this.cbRulAllRules.Size = new System.Drawing.Size(110, 22);
            this.cbRulAllRules.TabIndex = 1;
            this.cbRulAllRules.Text = "Run all rules";
            this.cbRulAllRules.UseVisualStyleBackColor = true;
            // 
            // label5
            // 
            this.label5.Location = new System.Drawing.Point(16, 135);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(118, 26);
            this.label5.TabIndex = 24;
            this.label5.Text = "Subject :";
            this.label5.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // txtSubject
            // 
            this.txtSubject.Location = new System.Drawing.Point(122, 135);
            this.txtSubject.Name = "txtSubject";
            this.txtSubject.Size = new System.Drawing.Size(472, 26);
            this.txtSubject.TabIndex = 6;
            // 
            // label6
            // 
            this.label6.Location = new System.Drawing.Point(16, 168);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(118, 26);
            this.label6.TabIndex = 24;
            this.label6.Text = "Body :";
            this.label6.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // rtbBody
            // 
            this.rtbBody.Location = new System.Drawing.Point(122, 168);
            this.rtbBody.Margin = new System.Windows.Forms.Padding(4);
            this.rtbBody.Name = "rtbBody";
            this.rtbBody.Size = new System.Drawing.Size(472, 93);
            this.rtbBody.TabIndex = 7;
            this.rtbBody.Text = "";
            // 
            // label7
            // 
            this.label7.Location = new System.Drawing.Point(17, 268);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(118, 26);
            this.label7.TabIndex = 24;
            this.label7.Text = "Attachments :";
            this.label7.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // lbAttachments
            // 
            this.lbAttachments.FormattingEnabled = true;
            this.lbAttachments.ItemHeight = 18;
            this.lbAttachments.Location = new System.Drawing.Point(122, 268);
            this.lbAttachments.Name = "lbAttachments";
            this.lbAttachments.Size = new System.Drawing.Size(472, 94);
            this.lbAttachments.TabIndex = 8;
            // 
            // btnAddFile
            // 
            this.btnAddFile.Location = new System.Drawing.Point(600, 268);
            this.btnAddFile.Name = "btnAddFile";
            this.btnAddFile.Size = new System.Drawing.Size(140, 40);
            this.btnAddFile.TabIndex = 10;
            this.btnAddFile.Text = "Add File";
            this.btnAddFile.UseVisualStyleBackColor = true;
            this.btnAddFile.Click += new System.EventHandler(this.btnAddFile_Click);
            // 
            // btnRemoveFile
            // 
            this.btnRemoveFile.Location = new System.Drawing.Point(600, 314);
            this.btnRemoveFile.Name = "btnRemoveFile";
            this.btnRemoveFile.Size = new System.Drawing.Size(140, 40);
            this.btnRemoveFile.TabIndex = 11;
            this.btnRemoveFile.Text = "Remove File";
            this.btnRemoveFile.UseVisualStyleBackColor = true;
            this.btnRemoveFile.Click += new System.EventHandler(this.btnRemoveFile_Click);
            // 
            // label8
            // 
            this.label8.Location = new System.Drawing.Point(16, 375);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(119, 26);
            this.label8.TabIndex = 24;
            this.label8.Text = "Headers :";
            this.label8.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // rtb1
            // 
            this.rtb1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.rtb1.Location = new System.Drawing.Point(19, 567);
            this.rtb1.Margin = new System.Windows.Forms.Padding(4);
            this.rtb1.Name = "rtb1";
            this.rtb1.Size = new System.Drawing.Size(1530, 193);
            this.rtb1.TabIndex = 14;
            this.rtb1.Text = "";
            // 
            // wb1
            // 
            this.wb1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.wb1.Location = new System.Drawing.Point(0, 0);
            this.wb1.MinimumSize = new System.Drawing.Size(20, 20);
            this.wb1.Name = "wb1";
            this.wb1.Size = new System.Drawing.Size(777, 458);
            this.wb1.TabIndex = 15;
            // 
            // lbHeaders
            // 
            this.lbHeaders.FormattingEnabled = true;
            this.lbHeaders.ItemHeight = 18;
            this.lbHeaders.Location = new System.Drawing.Point(122, 374);
            this.lbHeaders.Name = "lbHeaders";
            this.lbHeaders.Size = new System.Drawing.Size(472, 94);
            this.lbHeaders.TabIndex = 9;
            // 
            // btnAddHeader
            // 
            this.btnAddHeader.Location = new System.Drawing.Point(600, 374);
            this.btnAddHeader.Name = "btnAddHeader";
            this.btnAddHeader.Size = new System.Drawing.Size(140, 40);
            this.btnAddHeader.TabIndex = 12;
            this.btnAddHeader.Text = "Add Header";
            this.btnAddHeader.UseVisualStyleBackColor = true;
            this.btnAddHeader.Click += new System.EventHandler(this.btnAddHeader_Click);
            // 
            // btnRemoveHeader
            // 
            this.btnRemoveHeader.Location = new System.Drawing.Point(600, 420);
            this.btnRemoveHeader.Name = "btnRemoveHeader";
            this.btnRemoveHeader.Size = new System.Drawing.Size(140, 40);
            this.btnRemoveHeader.TabIndex = 13;
            this.btnRemoveHeader.Text = "Remove Header";
            this.btnRemoveHeader.UseVisualStyleBackColor = true;
            this.btnRemoveHeader.Click += new System.EventHandler(this.btnRemoveHeader_Click);
            // 
            // label9
            // 
            this.label9.AutoSize = true;
            this.label9.Location = new System.Drawing.Point(769, 17);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(106, 18);
            this.label9.TabIndex = 30;
            this.label9.Text = "Final Preview:";
            // 
            // lblResult
            // 
            this.lblResult.AutoSize = true;
            this.lblResult.Font = new System.Drawing.Font("Tahoma", 13F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblResult.Location = new System.Drawing.Point(118, 530);
            this.lblResult.Name = "lblResult";
            this.lblResult.Size = new System.Drawing.Size(18, 22);
            this.lblResult.TabIndex = 31;
            this.lblResult.Text = "-";
            // 
            // pnlWeb
            // 
            this.pnlWeb.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.pnlWeb.Controls.Add(this.wb1);
            this.pnlWeb.Location = new System.Drawing.Point(772, 56);
            this.pnlWeb.Name = "pnlWeb";
            this.pnlWeb.Size = new System.Drawing.Size(777, 458);
            this.pnlWeb.TabIndex = 32;
            // 
            // btnShowSourceCode
            // 
            this.btnShowSourceCode.Location = new System.Drawing.Point(772, 520);
            this.btnShowSourceCode.Name = "btnShowSourceCode";
            this.btnShowSourceCode.Size = new System.Drawing.Size(193, 40);
            this.btnShowSourceCode.TabIndex = 33;
            this.btnShowSourceCode.Text = "Show Html Source";
            this.btnShowSourceCode.UseVisualStyleBackColor = true;
            this.btnShowSourceCode.Click += new System.EventHandler(this.btnShowSourceCode_Click);
            // 
            // frmPolicyTester
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(9F, 18F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1561, 773);
            this.Controls.Add(this.btnShowSourceCode);
            this.Controls.Add(this.pnlWeb);
            this.Controls.Add(this.lblResult);
            this.Controls.Add(this.btnRemoveHeader);
            this.Controls.Add(this.btnRemoveFile);
            this.Controls.Add(this.btnAddHeader);
            this.Controls.Add(this.btnAddFile);
            this.Controls.Add(this.lbHeaders);
            this.Controls.Add(this.lbAttachments);
            this.Controls.Add(this.cbRulAllRules);
            this.Controls.Add(this.lblTestingRule);
            this.Controls.Add(this.cbToIsInternal);
            this.Controls.Add(this.cbFromIsInternal);
            this.Controls.Add(this.label9);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.txtSubject);
            this.Controls.Add(this.txtTo);
            this.Controls.Add(this.rtb1);
            this.Controls.Add(this.rtbBody);
            this.Controls.Add(this.txtFrom);
            this.Controls.Add(this.label8);
            this.Controls.Add(this.label7);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.btnHelp1);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.btnSave);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.label1);
            this.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new System.Windows.Forms.Padding(4);
            this.Name = "frmPolicyTester";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Policy Tester";
            this.Load += new System.EventHandler(this.frmPolicyTester_Load);
            this.pnlWeb.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Button btnHelp1;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Button btnSave;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox txtFrom;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.CheckBox cbFromIsInternal;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox txtTo;
        private System.Windows.Forms.CheckBox cbToIsInternal;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label lblTestingRule;
        private System.Windows.Forms.CheckBox cbRulAllRules;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.TextBox txtSubject;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.RichTextBox rtbBody;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.ListBox lbAttachments;
        private System.Windows.Forms.Button btnAddFile;
        private System.Windows.Forms.Button btnRemoveFile;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.RichTextBox rtb1;
        private System.Windows.Forms.WebBrowser wb1;
        private System.Windows.Forms.ListBox lbHeaders;
        private System.Windows.Forms.Button btnAddHeader;
        private System.Windows.Forms.Button btnRemoveHeader;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.Label lblResult;
        private System.Windows.Forms.Panel pnlWeb;
        private System.Windows.Forms.Button btnShowSourceCode;
    }
}
