/*
 * Lets the user pick one channel's sampling rate from eight fixed steps and returns the matching
 * interval. The constructor maps the typical and current intervals onto those steps, marking one
 * button as typical and checking one, then disables steps flagged full. Any check, by the
 * constructor or the user, runs ChangedBtnRadioChannels, which rewrites logginginterval to that
 * step's fixed value; the caller reads it through GetSelectedFrequency after OK.
 */
using System;
using System.Windows.Forms;

namespace ECULogger
{
    /// <inheritdoc />
    public partial class ChannelFreqForm : Form
    {
        /// <summary>
        /// After construction this holds one of the eight step values written by the change
        /// handler, not the raw constructor argument.
        /// </summary>
        public uint logginginterval;
        public uint typicalinterval;

        public ChannelFreqForm(uint logginginterval, uint typicalinterval, bool full200Hz,
            bool full100Hz, bool full50Hz, bool full25Hz, bool full12Hz, bool full6Hz,
            bool full3Hz, bool full1Hz)
        {
            InitializeComponent();

            this.logginginterval = logginginterval;
            this.typicalinterval = typicalinterval;
            // Each range doubles the last: a typical interval of 30 is not below 20 but is below
            // 40, so the 50 Hz label gets the suffix.
            if (typicalinterval < 10)
                radio200Hz.Text = "200 Hz (Typ.)";
            else if (typicalinterval < 20)
                radio100Hz.Text = "100 Hz (Typ.)";
            else if (typicalinterval < 40)
                radio50Hz.Text = "50 Hz (Typ.)";
            else if (typicalinterval < 80)
                radio25Hz.Text = "25 Hz (Typ.)";
            else if (typicalinterval < 160)
                radio12Hz.Text = "12 Hz (Typ.)";
            else if (typicalinterval < 320)
                radio6Hz.Text = "6 Hz (Typ.)";
            else if (typicalinterval < 640)
                radio3Hz.Text = "3 Hz (Typ.)";
            else
                radio1Hz.Text = "1 Hz (Typ.)";

            // Checking a button raises its CheckedChanged handler, so an input of 100 checks 12 Hz
            // and logginginterval becomes 80.
            if (logginginterval < 10)
                radio200Hz.Checked = true;
            else if (logginginterval < 20)
                radio100Hz.Checked = true;
            else if (logginginterval < 40)
                radio50Hz.Checked = true;
            else if (logginginterval < 80)
                radio25Hz.Checked = true;
            else if (logginginterval < 160)
                radio12Hz.Checked = true;
            else if (logginginterval < 320)
                radio6Hz.Checked = true;
            else if (logginginterval < 640)
                radio3Hz.Checked = true;
            else
                radio1Hz.Checked = true;

            // Must follow the checks above: a full step stays enabled when it is the current one,
            // so the user can keep it.
            radio200Hz.Enabled = !full200Hz || radio200Hz.Checked ;
            radio100Hz.Enabled = !full100Hz || radio100Hz.Checked ;
            radio50Hz.Enabled = !full50Hz || radio50Hz.Checked ;
            radio25Hz.Enabled = !full25Hz || radio25Hz.Checked ;
            radio12Hz.Enabled = !full12Hz || radio12Hz.Checked ;
            radio6Hz.Enabled = !full6Hz || radio6Hz.Checked ;
            radio3Hz.Enabled = !full3Hz || radio3Hz.Checked ;
            radio1Hz.Enabled = !full1Hz || radio1Hz.Checked;
        }

        public uint GetSelectedFrequency()
        {
            return logginginterval;
        }

        private void ChangedBtnRadioChannels(object sender, EventArgs e)
        {
            // Maps the checked step to its interval, 200 Hz to 5 and so on down to 1 Hz at 640;
            // when no button is checked the else branch also gives 640.
            if (radio200Hz.Checked == true)
                logginginterval = 5;
            else if (radio100Hz.Checked == true)
                logginginterval = 10;
            else if (radio50Hz.Checked == true)
                logginginterval = 20;
            else if (radio25Hz.Checked == true)
                logginginterval = 40;
            else if (radio12Hz.Checked == true)
                logginginterval = 80;
            else if (radio6Hz.Checked == true)
                logginginterval = 160;
            else if (radio3Hz.Checked == true)
                logginginterval = 320;
            else
                logginginterval = 640;
        }
    }
}
