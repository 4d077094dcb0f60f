namespace ImageLinker
{
    partial class frmLinker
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmLinker));
            this.txtFile = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.btBrowse = new System.Windows.Forms.Button();
            this.picBox = new System.Windows.Forms.PictureBox();
            this.btSave = new System.Windows.Forms.Button();
            this.chListPoints = new System.Windows.Forms.CheckedListBox();
            this.lbPoints = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.picBox)).BeginInit();
            this.SuspendLayout();
            // 
            // txtFile
            // 
            this.txtFile.Location = new System.Drawing.Point(102, 12);
            this.txtFile.Name = "txtFile";
            this.txtFile.Size = new System.Drawing.Size(665, 20);
            this.txtFile.TabIndex = 0;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 15);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(84, 13);
            this.label1.TabIndex = 1;
            this.label1.Text = "Seleziona un file";
            // 
            // btBrowse
            // 
            this.btBrowse.Location = new System.Drawing.Point(773, 12);
            this.btBrowse.Name = "btBrowse";
            this.btBrowse.Size = new System.Drawing.Size(180, 23);
            this.btBrowse.TabIndex = 2;
            this.btBrowse.Text = "Sfoglia";
            this.btBrowse.UseVisualStyleBackColor = true;
            // 
            // picBox
            // 
            this.picBox.Location = new System.Drawing.Point(0, 38);
            this.picBox.Name = "picBox";
            this.picBox.Size = new System.Drawing.Size(962, 590);
            this.picBox.TabIndex = 3;
            this.picBox.TabStop = false;
            // 
            // btSave
            // 
            this.btSave.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.btSave.Location = new System.Drawing.Point(0, 634);
            this.btSave.Name = "btSave";
            this.btSave.Size = new System.Drawing.Size(1176, 23);
            this.btSave.TabIndex = 4;
            this.btSave.Text = "Salva";
            this.btSave.UseVisualStyleBackColor = true;
            // 
            // chListPoints
            // 
            this.chListPoints.CheckOnClick = true;
            this.chListPoints.FormattingEnabled = true;
            this.chListPoints.Location = new System.Drawing.Point(968, 42);
            this.chListPoints.Name = "chListPoints";
            this.chListPoints.Size = new System.Drawing.Size(196, 589);
            this.chListPoints.TabIndex = 5;
            // 
            // lbPoints
            // 
            this.lbPoints.AutoSize = true;
            this.lbPoints.Location = new System.Drawing.Point(965, 15);
            this.lbPoints.Name = "lbPoints";
            this.lbPoints.Size = new System.Drawing.Size(64, 13);
            this.lbPoints.TabIndex = 6;
            this.lbPoints.Text = "Lista marker";
            // 
            // frmLinker
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1176, 657);
            this.Controls.Add(this.lbPoints);
            this.Controls.Add(this.chListPoints);
            this.Controls.Add(this.btSave);
            this.Controls.Add(this.picBox);
            this.Controls.Add(this.btBrowse);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.txtFile);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "frmLinker";
            this.Text = "ImageLinker";
            ((System.ComponentModel.ISupportInitialize)(this.picBox)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.TextBox txtFile;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button btBrowse;
        private System.Windows.Forms.PictureBox picBox;
        private System.Windows.Forms.Button btSave;
        private System.Windows.Forms.CheckedListBox chListPoints;
        private System.Windows.Forms.Label lbPoints;
    }
}
