/*
 * Shows a modal choice of save format. The constructor preselects the format passed in by giving
 * its button the first tab stop and making it the Enter-key action. Each format button stores its
 * choice in export and closes the dialog with OK, while Cancel leaves export at the value passed
 * in.
 */
using System;
using System.Windows.Forms;

namespace ECULogger
{
    public partial class DataExportForm : Form
    {
        /// <summary>
        /// The caller reads this after the dialog closes; only this form can change it.
        /// </summary>
        public dataexport_t export
        {
            get;
            protected set;
        }
        public DataExportForm(dataexport_t export)
        {
            InitializeComponent();
            this.export = export;
            // Any value other than MDF or 2D falls through to the CSV case.
            if(export == dataexport_t.EXPORT_MDF)
            {
                buttonMDF.TabIndex = 0;
                button2D.TabIndex = 1;
                buttonCSV.TabIndex = 2;
                AcceptButton = buttonMDF;
            }
            else if(export == dataexport_t.EXPORT_2D)
            {
                buttonMDF.TabIndex = 1;
                button2D.TabIndex = 0;
                buttonCSV.TabIndex = 2;
                AcceptButton = button2D;
            }
            else
            {
                buttonMDF.TabIndex = 2;
                button2D.TabIndex = 1;
                buttonCSV.TabIndex = 0;
                AcceptButton = buttonCSV;
            }
        }

        private void buttonMDF_Click(object sender, EventArgs e)
        {
            export = dataexport_t.EXPORT_MDF;
            DialogResult = DialogResult.OK;
            Close();
        }

        private void button2D_Click(object sender, EventArgs e)
        {
            export = dataexport_t.EXPORT_2D;
            DialogResult = DialogResult.OK;
            Close();
        }

        private void buttonCSV_Click(object sender, EventArgs e)
        {
            export = dataexport_t.EXPORT_CSV;
            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
