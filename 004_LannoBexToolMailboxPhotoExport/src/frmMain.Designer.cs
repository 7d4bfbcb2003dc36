namespace LannoBex.Tool.MailboxPhotoExport
{
    partial class frmMain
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmMain));
            this.btnSingleExport = new System.Windows.Forms.Button();
            this.txtSamAccountName = new System.Windows.Forms.TextBox();
            this.label11 = new System.Windows.Forms.Label();
            this.rtbLog2 = new System.Windows.Forms.RichTextBox();
            this.btnPhotoSync = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // btnSingleExport
            // 
            this.btnSingleExport.Location = new System.Drawing.Point(617, 12);
            this.btnSingleExport.Name = "btnSingleExport";
            this.btnSingleExport.Size = new System.Drawing.Size(181, 36);
            this.btnSingleExport.TabIndex = 18;
            this.btnSingleExport.Text = "Single Export";
            this.btnSingleExport.UseVisualStyleBackColor = true;
            this.btnSingleExport.Click += new System.EventHandler(this.btnSingleExport_Click);
            // 
            // txtSamAccountName
            // 
            this.txtSamAccountName.Location = new System.Drawing.Point(364, 18);
            this.txtSamAccountName.Name = "txtSamAccountName";
            this.txtSamAccountName.Size = new System.Drawing.Size(247, 30);
            this.txtSamAccountName.TabIndex = 17;
            // 
            // label11
            // 
            this.label11.AutoSize = true;
            this.label11.Location = new System.Drawing.Point(210, 21);
            this.label11.Name = "label11";
            this.label11.Size = new System.Drawing.Size(186, 23);
            this.label11.TabIndex = 20;
            this.label11.Text = "SamAccount name :";
            // 
            // rtbLog2
            // 
            this.rtbLog2.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.rtbLog2.Location = new System.Drawing.Point(12, 54);
            this.rtbLog2.Name = "rtbLog2";
            this.rtbLog2.Size = new System.Drawing.Size(895, 358);
            this.rtbLog2.TabIndex = 19;
            this.rtbLog2.Text = "";
            // 
            // btnPhotoSync
            // 
            this.btnPhotoSync.Location = new System.Drawing.Point(12, 12);
            this.btnPhotoSync.Name = "btnPhotoSync";
            this.btnPhotoSync.Size = new System.Drawing.Size(181, 36);
            this.btnPhotoSync.TabIndex = 16;
            this.btnPhotoSync.Text = "Photo Export All";
            this.btnPhotoSync.UseVisualStyleBackColor = true;
            this.btnPhotoSync.Click += new System.EventHandler(this.btnPhotoSync_Click);
            // 
            // frmMain
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(11F, 23F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(916, 419);
            this.Controls.Add(this.btnSingleExport);
            this.Controls.Add(this.txtSamAccountName);
            this.Controls.Add(this.label11);
            this.Controls.Add(this.rtbLog2);
            this.Controls.Add(this.btnPhotoSync);
            this.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(162)));
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new System.Windows.Forms.Padding(4);
            this.Name = "frmMain";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "LannoBex - Mailbox Photo Export";
            this.Load += new System.EventHandler(this.frmMain_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.Button btnSingleExport;
        private System.Windows.Forms.TextBox txtSamAccountName;
        private System.Windows.Forms.Label label11;
        private System.Windows.Forms.RichTextBox rtbLog2;
        private System.Windows.Forms.Button btnPhotoSync;
    }
}
