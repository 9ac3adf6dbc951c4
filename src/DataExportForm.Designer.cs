namespace ECULogger
{
    partial class DataExportForm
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
            this.buttonCancel = new System.Windows.Forms.Button();
            this.buttonMDF = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.button2D = new System.Windows.Forms.Button();
            this.buttonCSV = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // buttonCancel
            // 
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.buttonCancel.Location = new System.Drawing.Point(43, 295);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(145, 35);
            this.buttonCancel.TabIndex = 3;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            // 
            // buttonMDF
            // 
            this.buttonMDF.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.buttonMDF.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.buttonMDF.Location = new System.Drawing.Point(43, 70);
            this.buttonMDF.Name = "buttonMDF";
            this.buttonMDF.Size = new System.Drawing.Size(145, 35);
            this.buttonMDF.TabIndex = 0;
            this.buttonMDF.Text = "Save As MDF";
            this.buttonMDF.UseVisualStyleBackColor = true;
            this.buttonMDF.Click += new System.EventHandler(this.buttonMDF_Click);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label1.Location = new System.Drawing.Point(40, 22);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(157, 18);
            this.label1.TabIndex = 4;
            this.label1.Text = "Save the logged data ?";
            // 
            // button2D
            // 
            this.button2D.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.button2D.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.button2D.Location = new System.Drawing.Point(43, 128);
            this.button2D.Name = "button2D";
            this.button2D.Size = new System.Drawing.Size(145, 35);
            this.button2D.TabIndex = 1;
            this.button2D.Text = "Save As 2D";
            this.button2D.UseVisualStyleBackColor = true;
            this.button2D.Click += new System.EventHandler(this.button2D_Click);
            // 
            // buttonCSV
            // 
            this.buttonCSV.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.buttonCSV.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.buttonCSV.Location = new System.Drawing.Point(43, 189);
            this.buttonCSV.Name = "buttonCSV";
            this.buttonCSV.Size = new System.Drawing.Size(145, 35);
            this.buttonCSV.TabIndex = 2;
            this.buttonCSV.Text = "Save As CSV";
            this.buttonCSV.UseVisualStyleBackColor = true;
            this.buttonCSV.Click += new System.EventHandler(this.buttonCSV_Click);
            // 
            // DataExportForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new System.Drawing.Size(232, 351);
            this.ControlBox = false;
            this.Controls.Add(this.buttonCSV);
            this.Controls.Add(this.button2D);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonMDF);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "DataExportForm";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Data Export";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Button buttonCancel;
        private System.Windows.Forms.Button buttonMDF;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button button2D;
        private System.Windows.Forms.Button buttonCSV;
    }
}
