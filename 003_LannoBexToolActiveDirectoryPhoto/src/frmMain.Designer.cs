namespace LannoBex.Tool.ActiveDirectoryPhotoExport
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
            this.btnSingleExport = new System.Windows.Forms.Button();
            this.txtSamAccountName = new System.Windows.Forms.TextBox();
            this.label11 = new System.Windows.Forms.Label();
            this.rtbLog2 = new System.Windows.Forms.RichTextBox();
            this.btnPhotoSync = new System.Windows.Forms.Button();
            this.btnPhotoImportAll = new System.Windows.Forms.Button();
            this.btnSingleImport = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // btnSingleExport
            // 
            this.btnSingleExport.Location = new System.Drawing.Point(617, 9);
            this.btnSingleExport.Name = "btnSingleExport";
            this.btnSingleExport.Size = new System.Drawing.Size(181, 36);
            this.btnSingleExport.TabIndex = 23;
            this.btnSingleExport.Text = "Single Export";
            this.btnSingleExport.UseVisualStyleBackColor = true;
            this.btnSingleExport.Click += new System.EventHandler(this.btnSingleExport_Click);
            // 
            // txtSamAccountName
            // 
            this.txtSamAccountName.Location = new System.Drawing.Point(364, 15);
            this.txtSamAccountName.Name = "txtSamAccountName";
            this.txtSamAccountName.Size = new System.Drawing.Size(247, 30);
            this.txtSamAccountName.TabIndex = 22;
            // 
            // label11
            // 
            this.label11.AutoSize = true;
            this.label11.Location = new System.Drawing.Point(210, 18);
            this.label11.Name = "label11";
            this.label11.Size = new System.Drawing.Size(186, 23);
            this.label11.TabIndex = 25;
            this.label11.Text = "SamAccount name :";
            // 
            // rtbLog2
            // 
            this.rtbLog2.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.rtbLog2.Location = new System.Drawing.Point(12, 107);
            this.rtbLog2.Name = "rtbLog2";
            this.rtbLog2.Size = new System.Drawing.Size(839, 323);
            this.rtbLog2.TabIndex = 24;
            this.rtbLog2.Text = "";
            // 
            // btnPhotoSync
            // 
            this.btnPhotoSync.Location = new System.Drawing.Point(12, 9);
            this.btnPhotoSync.Name = "btnPhotoSync";
            this.btnPhotoSync.Size = new System.Drawing.Size(181, 36);
            this.btnPhotoSync.TabIndex = 21;
            this.btnPhotoSync.Text = "Photo Export All";
            this.btnPhotoSync.UseVisualStyleBackColor = true;
            this.btnPhotoSync.Click += new System.EventHandler(this.btnPhotoSync_Click);
            // 
            // btnPhotoImportAll
            // 
            this.btnPhotoImportAll.Location = new System.Drawing.Point(12, 51);
            this.btnPhotoImportAll.Name = "btnPhotoImportAll";
            this.btnPhotoImportAll.Size = new System.Drawing.Size(181, 36);
            this.btnPhotoImportAll.TabIndex = 26;
            this.btnPhotoImportAll.Text = "Photo Import All";
            this.btnPhotoImportAll.UseVisualStyleBackColor = true;
            this.btnPhotoImportAll.Click += new System.EventHandler(this.btnPhotoImportAll_Click);
            // 
            // btnSingleImport
            // 
            this.btnSingleImport.Location = new System.Drawing.Point(617, 51);
            this.btnSingleImport.Name = "btnSingleImport";
            this.btnSingleImport.Size = new System.Drawing.Size(181, 36);
            this.btnSingleImport.TabIndex = 27;
            this.btnSingleImport.Text = "Single Import";
            this.btnSingleImport.UseVisualStyleBackColor = true;
            this.btnSingleImport.Click += new System.EventHandler(this.btnSingleImport_Click);
            // 
            // frmMain
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(11F, 23F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(863, 442);
            this.Controls.Add(this.btnSingleImport);
            this.Controls.Add(this.btnPhotoImportAll);
            this.Controls.Add(this.btnSingleExport);
            this.Controls.Add(this.txtSamAccountName);
            this.Controls.Add(this.label11);
            this.Controls.Add(this.rtbLog2);
            this.Controls.Add(this.btnPhotoSync);
            this.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new System.Windows.Forms.Padding(4);
            this.Name = "frmMain";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "LannoBex - Active Directory Photo Export";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Button btnSingleExport;
        private System.Windows.Forms.TextBox txtSamAccountName;
        private System.Windows.Forms.Label label11;
        private System.Windows.Forms.RichTextBox rtbLog2;
        private System.Windows.Forms.Button btnPhotoSync;
        private System.Windows.Forms.Button btnPhotoImportAll;
        private System.Windows.Forms.Button btnSingleImport;
    }
}
