#pragma warning disable CS1591
namespace ECULogger
{
    partial class ChannelFreqForm
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.RadioButton radio200Hz;
        private System.Windows.Forms.RadioButton radio100Hz;
        private System.Windows.Forms.RadioButton radio50Hz;
        private System.Windows.Forms.RadioButton radio25Hz;
        private System.Windows.Forms.RadioButton radio12Hz;
        private System.Windows.Forms.RadioButton radio6Hz;
        private System.Windows.Forms.RadioButton radio3Hz;
        private System.Windows.Forms.RadioButton radio1Hz;
        private System.Windows.Forms.Button buttonOK;
        private System.Windows.Forms.Button buttonCancel;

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
            this.radio200Hz = new System.Windows.Forms.RadioButton();
            this.radio100Hz = new System.Windows.Forms.RadioButton();
            this.radio50Hz = new System.Windows.Forms.RadioButton();
            this.radio25Hz = new System.Windows.Forms.RadioButton();
            this.radio12Hz = new System.Windows.Forms.RadioButton();
            this.radio6Hz = new System.Windows.Forms.RadioButton();
            this.radio3Hz = new System.Windows.Forms.RadioButton();
            this.radio1Hz = new System.Windows.Forms.RadioButton();
            this.buttonOK = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // radio200Hz
            // 
            this.radio200Hz.AutoSize = true;
            this.radio200Hz.Location = new System.Drawing.Point(51, 12);
            this.radio200Hz.Name = "radio200Hz";
            this.radio200Hz.Size = new System.Drawing.Size(59, 17);
            this.radio200Hz.TabIndex = 0;
            this.radio200Hz.TabStop = true;
            this.radio200Hz.Text = "200 Hz";
            this.radio200Hz.UseVisualStyleBackColor = true;
            this.radio200Hz.CheckedChanged += new System.EventHandler(this.ChangedBtnRadioChannels);
            // 
            // radio100Hz
            // 
            this.radio100Hz.AutoSize = true;
            this.radio100Hz.Location = new System.Drawing.Point(51, 35);
            this.radio100Hz.Name = "radio100Hz";
            this.radio100Hz.Size = new System.Drawing.Size(59, 17);
            this.radio100Hz.TabIndex = 1;
            this.radio100Hz.TabStop = true;
            this.radio100Hz.Text = "100 Hz";
            this.radio100Hz.UseVisualStyleBackColor = true;
            this.radio100Hz.CheckedChanged += new System.EventHandler(this.ChangedBtnRadioChannels);
            // 
            // radio50Hz
            // 
            this.radio50Hz.AutoSize = true;
            this.radio50Hz.Location = new System.Drawing.Point(51, 58);
            this.radio50Hz.Name = "radio50Hz";
            this.radio50Hz.Size = new System.Drawing.Size(53, 17);
            this.radio50Hz.TabIndex = 2;
            this.radio50Hz.TabStop = true;
            this.radio50Hz.Text = "50 Hz";
            this.radio50Hz.UseVisualStyleBackColor = true;
            this.radio50Hz.CheckedChanged += new System.EventHandler(this.ChangedBtnRadioChannels);
            // 
            // radio25Hz
            // 
            this.radio25Hz.AutoSize = true;
            this.radio25Hz.Location = new System.Drawing.Point(51, 81);
            this.radio25Hz.Name = "radio25Hz";
            this.radio25Hz.Size = new System.Drawing.Size(53, 17);
            this.radio25Hz.TabIndex = 3;
            this.radio25Hz.TabStop = true;
            this.radio25Hz.Text = "25 Hz";
            this.radio25Hz.UseVisualStyleBackColor = true;
            this.radio25Hz.CheckedChanged += new System.EventHandler(this.ChangedBtnRadioChannels);
            // 
            // radio12Hz
            // 
            this.radio12Hz.AutoSize = true;
            this.radio12Hz.Location = new System.Drawing.Point(51, 104);
            this.radio12Hz.Name = "radio12Hz";
            this.radio12Hz.Size = new System.Drawing.Size(53, 17);
            this.radio12Hz.TabIndex = 4;
            this.radio12Hz.TabStop = true;
            this.radio12Hz.Text = "12 Hz";
            this.radio12Hz.UseVisualStyleBackColor = true;
            this.radio12Hz.CheckedChanged += new System.EventHandler(this.ChangedBtnRadioChannels);
            // 
            // radio6Hz
            // 
            this.radio6Hz.AutoSize = true;
            this.radio6Hz.Location = new System.Drawing.Point(51, 127);
            this.radio6Hz.Name = "radio6Hz";
            this.radio6Hz.Size = new System.Drawing.Size(47, 17);
            this.radio6Hz.TabIndex = 5;
            this.radio6Hz.TabStop = true;
            this.radio6Hz.Text = "6 Hz";
            this.radio6Hz.UseVisualStyleBackColor = true;
            this.radio6Hz.CheckedChanged += new System.EventHandler(this.ChangedBtnRadioChannels);
            // 
            // radio3Hz
            // 
            this.radio3Hz.AutoSize = true;
            this.radio3Hz.Location = new System.Drawing.Point(51, 150);
            this.radio3Hz.Name = "radio3Hz";
            this.radio3Hz.Size = new System.Drawing.Size(47, 17);
            this.radio3Hz.TabIndex = 6;
            this.radio3Hz.TabStop = true;
            this.radio3Hz.Text = "3 Hz";
            this.radio3Hz.UseVisualStyleBackColor = true;
            this.radio3Hz.CheckedChanged += new System.EventHandler(this.ChangedBtnRadioChannels);
            // 
            // radio1Hz
            // 
            this.radio1Hz.AutoSize = true;
            this.radio1Hz.Location = new System.Drawing.Point(51, 173);
            this.radio1Hz.Name = "radio1Hz";
            this.radio1Hz.Size = new System.Drawing.Size(47, 17);
            this.radio1Hz.TabIndex = 7;
            this.radio1Hz.TabStop = true;
            this.radio1Hz.Text = "1 Hz";
            this.radio1Hz.UseVisualStyleBackColor = true;
            this.radio1Hz.CheckedChanged += new System.EventHandler(this.ChangedBtnRadioChannels);
            // 
            // buttonOK
            // 
            this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.buttonOK.Location = new System.Drawing.Point(12, 196);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new System.Drawing.Size(132, 28);
            this.buttonOK.TabIndex = 8;
            this.buttonOK.Text = "OK";
            this.buttonOK.UseVisualStyleBackColor = true;
            // 
            // buttonCancel
            // 
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.Location = new System.Drawing.Point(12, 230);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new System.Drawing.Size(132, 28);
            this.buttonCancel.TabIndex = 9;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            // 
            // ChannelFreqForm
            // 
            this.AcceptButton = this.buttonOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new System.Drawing.Size(156, 272);
            this.ControlBox = false;
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.radio1Hz);
            this.Controls.Add(this.radio3Hz);
            this.Controls.Add(this.radio6Hz);
            this.Controls.Add(this.radio12Hz);
            this.Controls.Add(this.radio25Hz);
            this.Controls.Add(this.radio50Hz);
            this.Controls.Add(this.radio100Hz);
            this.Controls.Add(this.radio200Hz);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ChannelFreqForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Select Logging Frequency";
            this.TopMost = true;
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
