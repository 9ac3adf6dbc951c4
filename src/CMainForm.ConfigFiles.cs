/*
 * Loads, saves and resets logger configuration files, switches device databases for the main form,
 * and offers a data export once a logged-data dump is read. Loading takes one of two paths by file
 * extension: a .spt file is read into m_configfile, and any other file is read as a dump through a
 * new CECUConfiguration whose returned tuple fills the m_loggeddata fields. Each path updates the
 * most-recent list in m_usersettings and rebuilds the matching combo box while an m_bUpdating flag
 * is set, so the selection handlers return early. It then reloads the channel views and sets
 * m_ecustate to REFRESH_NEEDED, with m_bDataTransferECU raised around these steps and lowered at
 * their end unless an export job is started.
 */
using System;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using static ECULogger.strings;

#pragma warning disable CA1416, CA1825
#pragma warning disable IDE0060, IDE0300

namespace ECULogger
{
    public partial class CMainForm : Form
    {
        /// <summary>
        /// Loads a file picked in a dialog, either a .spt snapshot or a dump. OnSelectCmbConfigFile
        /// repeats the same steps for a file picked from the recent list, so a change to one path
        /// usually needs the same change in the other.
        /// </summary>
        private void ClickedBtnLoadConfigFile(object sender, EventArgs e)
        {
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.Title = txtDlgTitleLoadLoggerConfig;
            dialog.InitialDirectory = m_usersettings.getStoragePathConfig();
            // FilterIndex 1 selects this first entry, so the dialog opens showing .spt files; the
            // .bin entry is the second filter.
            dialog.Filter = txtDlgFilterSnapshotFiles + " (*.spt)|*.spt|" + txtDlgFilterDumpfiles + " (*.bin)|*.bin";
            dialog.FilterIndex = 1;
            dialog.Multiselect = false;
            if (dialog.ShowDialog() != DialogResult.OK)
            {
                return;
            }

            // The file is added to the recent list before it is loaded, and every later step reads
            // the path back through getMostRecentConfig. The code therefore relies on the added
            // entry being the one returned as most recent.
            m_usersettings.addToMostRecentConfigs(dialog.FileName, m_tempfile);
            logDebugMsg("selected config file: " + m_usersettings.getMostRecentConfig());
            // The save prompt only appears when there are unsaved edits and at least one channel.
            // An empty modified configuration is dropped without asking.
            if (m_configfile.IsModified() && m_configfile.GetNrOfChannels() > 0)
            {
                PromptSaveConfig();
            }

            string errorMsg = string.Empty;
            // A successful load keeps 0, which selects the top combo entry, the file just added.
            // Each failure branch sets -1 so the rebuilt combo shows no selection after the bad
            // entry is removed.
            int selectedIndex = 0;

            // The extension test is case-insensitive: "Run.SPT" lowers to "run.spt" and takes this
            // branch. Anything else, .bin or not, falls through to the dump loader below.
            if (dialog.FileName.ToLower().EndsWith(".spt"))
            {
                try
                {
                    m_configfile.LoadConfigurationFile(m_usersettings.getMostRecentConfig());
                    logDebugMsg("successfully loaded config file: " + Path.GetFileNameWithoutExtension(m_usersettings.getMostRecentConfig()));
                }
                catch (ApplicationException ex)
                {
                    errorMsg = txtErrCfgFileLoad + " " + m_usersettings.getMostRecentConfig() + ":\n " + ex.Message;
                    m_usersettings.removeMostRecentConfig(m_tempfile);
                    selectedIndex = -1;
                }
                catch (FileNotFoundException ex)
                {
                    errorMsg = txtErrCfgFileNotFound + ": " + m_usersettings.getMostRecentConfig();
                    logDebugMsg(errorMsg + ", " + ex.Message);
                    m_usersettings.removeMostRecentConfig(m_tempfile);
                    selectedIndex = -1;
                }
                catch (IOException ex)
                {
                    errorMsg = txtErrCfgFileNoAccess + ": " + m_usersettings.getMostRecentConfig();
                    logDebugMsg(errorMsg + ", " + ex.Message);
                    m_usersettings.removeMostRecentConfig(m_tempfile);
                    selectedIndex = -1;
                }

                // While this flag is set, OnSelectCmbConfigFile returns at once, so clearing the
                // items and setting SelectedIndex here does not start a second load through that
                // handler.
                m_bUpdatingConfigFile = true;
                cmbLoggerConfigFile.Items.Clear();
                foreach (string file in m_usersettings.getMostRecentConfigsList())
                {
                    // Entries whose name part is empty are skipped, so the combo can hold fewer
                    // items than the recent list.
                    if (Path.GetFileNameWithoutExtension(file).Length > 0)
                    {
                        cmbLoggerConfigFile.Items.Add(Path.GetFileNameWithoutExtension(file));
                    }
                }
                cmbLoggerConfigFile.SelectedIndex = selectedIndex;
                m_bUpdatingConfigFile = false;
                LoadConfigChannels();
                LoadDeviceChannels();
                UpdateGUIElements();
                // The flag is held true while the status and message box are shown. It is cleared
                // together with setting REFRESH_NEEDED once the box is closed.
                m_bDataTransferECU = true;
                if (string.IsNullOrEmpty(errorMsg))
                {
                    txtStatusMsg.Text = txtStatusLoadingConfigFileOK;
                    txtStatusMsg.BackColor = Color.LimeGreen;
                    MessageBox.Show(this, txtWarningLoadedConfigFileOK + " " + Path.GetFileNameWithoutExtension(m_usersettings.getMostRecentConfig()), txtDone, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                }
                else
                {
                    txtStatusMsg.Text = txtStatusLoadingConfigFileErr;
                    txtStatusMsg.BackColor = Color.IndianRed;
                    MessageBox.Show(this, errorMsg, txtError, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                }
                m_ecustate = ecustate_t.REFRESH_NEEDED;
                m_bDataTransferECU = false;
                return;
            }

            try
            {
                // A new CECUConfiguration is built for every dump load, so errors reported by
                // GetConfigurationErrors in the catch below belong only to this attempt.
                m_ecuconfigfile = new CECUConfiguration(m_tempfile, encoding);
                // The returned tuple is unpacked by position: Item1 is the data, Item2 and Item3
                // the start and end, Item4 the reversed flag, and Item5 the timestamp that
                // PromptExportData later uses for file names.
                var dump = m_ecuconfigfile.LoadECUConfigDump(dialog.FileName);
                m_loggeddata = dump.Item1;
                m_loggeddata_start = dump.Item2;
                m_loggeddata_end = dump.Item3;
                m_loggeddata_reversed = dump.Item4;
                m_loggeddata_datetime = dump.Item5;
                logDebugMsg("successfully loaded dump file " + Path.GetFileName(dialog.FileName));
            }
            catch (ApplicationException ex)
            {
                errorMsg = ex.Message;
                logDebugMsg("ERROR loading dump file " + Path.GetFileName(dialog.FileName) + ":");
                foreach (string error in m_ecuconfigfile.GetConfigurationErrors())
                {
                    logDebugMsg("    " + error);
                }
                m_usersettings.removeMostRecentConfig(m_tempfile);
                selectedIndex = -1;
            }

            m_bUpdatingConfigFile = true;
            cmbLoggerConfigFile.Items.Clear();
            foreach (string file in m_usersettings.getMostRecentConfigsList())
            {
                if (Path.GetFileNameWithoutExtension(file).Length > 0)
                {
                    cmbLoggerConfigFile.Items.Add(Path.GetFileNameWithoutExtension(file));
                }
            }
            cmbLoggerConfigFile.SelectedIndex = selectedIndex;
            m_bUpdatingConfigFile = false;
            // This runs even after a failed dump load. m_configfile is marked unmodified right
            // after it, so the next IsModified check does not ask to save this state.
            LoadECUConfigChannels();
            m_configfile.SetAsUnmodified();
            LoadConfigChannels();
            LoadDeviceChannels();
            UpdateGUIElements();
            m_bDataTransferECU = true;
            if (string.IsNullOrEmpty(errorMsg))
            {
                txtStatusMsg.Text = txtStatusLoadingDumpFileOK;
                txtStatusMsg.BackColor = Color.LimeGreen;
                // With channels present, the export prompt takes over and returns early, leaving
                // m_bDataTransferECU true and m_ecustate unchanged here. PromptExportData clears
                // or keeps them depending on whether an export job starts.
                if (m_configfile.GetNrOfChannels() > 0)
                {
                    PromptExportData();
                    return;
                }
                MessageBox.Show(this, txtWarningLoadedDumpFileOK + " " + Path.GetFileNameWithoutExtension(m_usersettings.getMostRecentConfig()), txtDone, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                m_ecustate = ecustate_t.REFRESH_NEEDED;
                m_bDataTransferECU = false;
                return;
            }
            txtStatusMsg.Text = txtStatusLoadingDumpFileErr;
            txtStatusMsg.BackColor = Color.IndianRed;
            MessageBox.Show(this, errorMsg, txtError, MessageBoxButtons.OK, MessageBoxIcon.Hand);
            m_ecustate = ecustate_t.REFRESH_NEEDED;
            m_bDataTransferECU = false;
        }

        /// <summary>
        /// Handles a pick from the recent-files combo and loads that entry with the same two paths
        /// as ClickedBtnLoadConfigFile, using the stored path instead of a dialog result.
        /// </summary>
        private void OnSelectCmbConfigFile(object sender, EventArgs e)
        {
            // Returns during the programmatic rebuilds of the combo done in this file, which would
            // otherwise reload a file while it is being listed.
            if (m_bUpdatingConfigFile)
            {
                return;
            }
            // Only indexes 0 to 5 are acted on; -1 (no selection) and anything higher are ignored.
            if (cmbLoggerConfigFile.SelectedIndex < 0 || cmbLoggerConfigFile.SelectedIndex > 5)
            {
                return;
            }

            // The picked index is used directly on getMostRecentConfigsList. This matches the
            // combo only while no list entry was skipped for having an empty name.
            m_usersettings.addToMostRecentConfigs(m_usersettings.getMostRecentConfigsList()[cmbLoggerConfigFile.SelectedIndex], m_tempfile);
            logDebugMsg("selected config file: " + m_usersettings.getMostRecentConfig());
            if (m_configfile.IsModified() && m_configfile.GetNrOfChannels() > 0)
            {
                PromptSaveConfig();
            }

            string errorMsg = string.Empty;
            int selectedIndex = 0;

            if (m_usersettings.getMostRecentConfig().ToLower().EndsWith(".spt"))
            {
                try
                {
                    m_configfile.LoadConfigurationFile(m_usersettings.getMostRecentConfig());
                    logDebugMsg("successfully loaded config file: " + Path.GetFileNameWithoutExtension(m_usersettings.getMostRecentConfig()));
                }
                catch (ApplicationException ex)
                {
                    errorMsg = txtErrCfgFileLoad + " " + m_usersettings.getMostRecentConfig() + ":\n " + ex.Message;
                    m_usersettings.removeMostRecentConfig(m_tempfile);
                    selectedIndex = -1;
                }
                catch (FileNotFoundException ex)
                {
                    errorMsg = txtErrCfgFileNotFound + ": " + m_usersettings.getMostRecentConfig();
                    logDebugMsg(errorMsg + ", " + ex.Message);
                    m_usersettings.removeMostRecentConfig(m_tempfile);
                    selectedIndex = -1;
                }
                catch (IOException ex)
                {
                    errorMsg = txtErrCfgFileNoAccess + ": " + m_usersettings.getMostRecentConfig();
                    logDebugMsg(errorMsg + ", " + ex.Message);
                    m_usersettings.removeMostRecentConfig(m_tempfile);
                    selectedIndex = -1;
                }

                m_bUpdatingConfigFile = true;
                cmbLoggerConfigFile.Items.Clear();
                foreach (string file in m_usersettings.getMostRecentConfigsList())
                {
                    if (Path.GetFileNameWithoutExtension(file).Length > 0)
                    {
                        cmbLoggerConfigFile.Items.Add(Path.GetFileNameWithoutExtension(file));
                    }
                }
                cmbLoggerConfigFile.SelectedIndex = selectedIndex;
                m_bUpdatingConfigFile = false;
                LoadConfigChannels();
                LoadDeviceChannels();
                UpdateGUIElements();
                m_bDataTransferECU = true;
                if (string.IsNullOrEmpty(errorMsg))
                {
                    txtStatusMsg.Text = txtStatusLoadingConfigFileOK;
                    txtStatusMsg.BackColor = Color.LimeGreen;
                    MessageBox.Show(this, txtWarningLoadedConfigFileOK + " " + Path.GetFileNameWithoutExtension(m_usersettings.getMostRecentConfig()), txtDone, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                }
                else
                {
                    txtStatusMsg.Text = txtStatusLoadingConfigFileErr;
                    txtStatusMsg.BackColor = Color.IndianRed;
                    MessageBox.Show(this, errorMsg, txtError, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                }
                m_ecustate = ecustate_t.REFRESH_NEEDED;
                m_bDataTransferECU = false;
                return;
            }

            try
            {
                m_ecuconfigfile = new CECUConfiguration(m_tempfile, encoding);
                // The path comes from the recent list just reordered above, not from a dialog, so
                // removeMostRecentConfig in the catch drops this same entry on failure.
                var dump = m_ecuconfigfile.LoadECUConfigDump(m_usersettings.getMostRecentConfig());
                m_loggeddata = dump.Item1;
                m_loggeddata_start = dump.Item2;
                m_loggeddata_end = dump.Item3;
                m_loggeddata_reversed = dump.Item4;
                m_loggeddata_datetime = dump.Item5;
                logDebugMsg("successfully loaded dump file " + Path.GetFileName(m_usersettings.getMostRecentConfig()));
            }
            catch (ApplicationException ex)
            {
                errorMsg = ex.Message;
                logDebugMsg("ERROR loading dump file " + Path.GetFileName(m_usersettings.getMostRecentConfig()) + ":");
                foreach (string error in m_ecuconfigfile.GetConfigurationErrors())
                {
                    logDebugMsg("    " + error);
                }
                m_usersettings.removeMostRecentConfig(m_tempfile);
                selectedIndex = -1;
            }

            m_bUpdatingConfigFile = true;
            cmbLoggerConfigFile.Items.Clear();
            foreach (string file in m_usersettings.getMostRecentConfigsList())
            {
                if (Path.GetFileNameWithoutExtension(file).Length > 0)
                {
                    cmbLoggerConfigFile.Items.Add(Path.GetFileNameWithoutExtension(file));
                }
            }
            cmbLoggerConfigFile.SelectedIndex = selectedIndex;
            m_bUpdatingConfigFile = false;
            LoadECUConfigChannels();
            m_configfile.SetAsUnmodified();
            LoadConfigChannels();
            LoadDeviceChannels();
            UpdateGUIElements();
            m_bDataTransferECU = true;
            if (string.IsNullOrEmpty(errorMsg))
            {
                txtStatusMsg.Text = txtStatusLoadingDumpFileOK;
                txtStatusMsg.BackColor = Color.LimeGreen;
                if (m_configfile.GetNrOfChannels() > 0)
                {
                    PromptExportData();
                    return;
                }
                MessageBox.Show(this, txtWarningLoadedDumpFileOK + " " + Path.GetFileNameWithoutExtension(m_usersettings.getMostRecentConfig()), txtDone, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                m_ecustate = ecustate_t.REFRESH_NEEDED;
                m_bDataTransferECU = false;
                return;
            }
            txtStatusMsg.Text = txtStatusLoadingDumpFileErr;
            txtStatusMsg.BackColor = Color.IndianRed;
            MessageBox.Show(this, errorMsg, txtError, MessageBoxButtons.OK, MessageBoxIcon.Hand);
            m_ecustate = ecustate_t.REFRESH_NEEDED;
            m_bDataTransferECU = false;
        }

        /// <summary>
        /// Saves m_configfile as a .spt file and moves it to the top of the recent list. Cancelling
        /// the dialog saves nothing and only logs it.
        /// </summary>
        private void ClickedBtnSaveConfigFile(object sender, EventArgs e)
        {
            SaveFileDialog dialog = new SaveFileDialog();
            dialog.Title = txtDlgTitleSaveLoggerConfig;
            dialog.InitialDirectory = m_usersettings.getStoragePathConfig();
            dialog.Filter = txtDlgFilterSnapshotFiles + " (*.spt)|*.spt";
            // Pre-fills the dialog with the name part of the current file, so "C:\cfg\track.spt"
            // offers "track". With no recent file the field starts empty.
            if (m_usersettings.getMostRecentConfig().Length > 0)
            {
                dialog.FileName = Path.GetFileNameWithoutExtension(m_usersettings.getMostRecentConfig());
            }
            else
            {
                dialog.FileName = "";
            }

            if (dialog.ShowDialog() == DialogResult.OK)
            {
                // The file is written before it is added to the recent list, so a save that throws
                // leaves the list unchanged.
                m_configfile.SaveConfigurationFile(dialog.FileName);
                m_usersettings.addToMostRecentConfigs(dialog.FileName, m_tempfile);
                m_bUpdatingConfigFile = true;
                cmbLoggerConfigFile.Items.Clear();
                foreach (string file in m_usersettings.getMostRecentConfigsList())
                {
                    if (Path.GetFileNameWithoutExtension(file).Length > 0)
                    {
                        cmbLoggerConfigFile.Items.Add(Path.GetFileNameWithoutExtension(file));
                    }
                }
                // Index 0 is the file just saved, since addToMostRecentConfigs put it at the head;
                // the flag set above keeps the selection handler from reloading it.
                cmbLoggerConfigFile.SelectedIndex = 0;
                logDebugMsg("successfully saved config file: " + m_usersettings.getMostRecentConfig());
                m_bUpdatingConfigFile = false;
                return;
            }
            logDebugMsg("do not save config file: " + m_usersettings.getMostRecentConfig());
        }

        /// <summary>
        /// Replaces m_configfile with an empty configuration, offering to save unsaved edits first.
        /// The new configuration inherits the device type of the loaded database when there is one.
        /// </summary>
        private void ClickedBtnNewConfigFile(object sender, EventArgs e)
        {
            if (m_configfile.IsModified() && m_configfile.GetNrOfChannels() > 0)
            {
                PromptSaveConfig();
            }
            m_configfile = new CConfigurationFile(m_tempfile);
            // Without a loaded database the device type is not set at all. With one, static-table
            // databases map to statictable and the rest to elf, passing the database's elf name.
            if (m_devicedatabase != null) m_configfile.SetDeviceType(m_devicedatabase.isStaticTableBased() ? configfile_device_t.statictable : configfile_device_t.elf, m_devicedatabase.getElfName());
            m_bUpdatingConfigFile = true;
            // The flag covers both clearing the combo selection and LoadConfigChannels, so neither
            // can re-enter OnSelectCmbConfigFile.
            cmbLoggerConfigFile.SelectedIndex = -1;
            LoadConfigChannels();
            m_bUpdatingConfigFile = false;
            LoadDeviceChannels();
            UpdateGUIElements();
        }

        /// <summary>
        /// Loads a device database chosen by file dialog after stopping ECU traffic, then rebuilds
        /// the database combo. OnSelectCmbDeviceDatabase repeats these steps for a recent entry.
        /// </summary>
        private void ClickedBtnDeviceDatabase(object sender, EventArgs e)
        {
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.Title = txtDlgTitleLoadDatabase;
            dialog.InitialDirectory = m_usersettings.getStoragePathDatabase();
            dialog.Filter = txtDlgFilterDatabaseFiles + " (*.xml)|*.xml";
            dialog.FilterIndex = 1;
            dialog.Multiselect = false;
            if (dialog.ShowDialog() != DialogResult.OK)
            {
                return;
            }

            m_usersettings.addToMostRecentDevices(dialog.FileName, m_tempfile);
            // Raised before the wait below and cleared only after the new database has been
            // loaded.
            m_bDataTransferECU = true;
            // Waits until both background jobs report idle. Application.DoEvents keeps the UI
            // message loop running, so completion callbacks posted to the UI thread can run during
            // the wait.
            while (m_ecujob_connection.IsBusy || m_ecujob_periodic.IsBusy)
            {
                Application.DoEvents();
                Thread.Yield();
            }
            ResetConnection();
            database_ecutype = ecutype_t.unknown;
            m_bUpdatingDeviceDatabase = true;
            logDebugMsg("selected database: " + m_usersettings.getMostRecentDevice());
            // The old database is dropped before the load, so LoadDeviceChannels here runs with no
            // database, and a failed load leaves m_devicedatabase null.
            m_devicedatabase = null;
            LoadDeviceChannels();
            // The recent entry is removed when the load reports failure or when no database is
            // left afterwards.
            if (!LoadDeviceDatabase(m_usersettings.getMostRecentDevice()))
            {
                m_usersettings.removeMostRecentDevice(m_tempfile);
            }
            if (m_devicedatabase == null)
            {
                m_usersettings.removeMostRecentDevice(m_tempfile);
            }
            cmbDeviceDatabase.Items.Clear();
            foreach (string file in m_usersettings.getMostRecentDevicesList())
            {
                if (Path.GetFileNameWithoutExtension(file).Length > 0)
                {
                    cmbDeviceDatabase.Items.Add(Path.GetFileNameWithoutExtension(file));
                }
            }
            // Index 0 is the database just added to the head of the list; -1 shows no selection
            // when nothing was loaded.
            cmbDeviceDatabase.SelectedIndex = m_devicedatabase != null ? 0 : -1;
            m_bUpdatingDeviceDatabase = false;
            m_ecustate = ecustate_t.REFRESH_NEEDED;
            m_bDataTransferECU = false;
            LoadConfigChannels();
            // Config channels and logging speed are refreshed only after the flags are cleared, so
            // they see the new database and the REFRESH_NEEDED state.
            UpdateGUIloggingSpeed(false);
            UpdateGUIElements();
        }

        private void OnSelectCmbDeviceDatabase(object sender, EventArgs e)
        {
            if (m_bUpdatingDeviceDatabase)
            {
                return;
            }
            // As with the config combo, only indexes 0 to 5 are used and the combo index is
            // applied directly to the recent-device list.
            if (cmbDeviceDatabase.SelectedIndex < 0 || cmbDeviceDatabase.SelectedIndex > 5)
            {
                return;
            }

            // Re-adding an existing entry moves it to the head, so getMostRecentDevice below
            // returns the database just picked.
            m_usersettings.addToMostRecentDevices(m_usersettings.getMostRecentDevicesList()[cmbDeviceDatabase.SelectedIndex], m_tempfile);
            m_bDataTransferECU = true;
            while (m_ecujob_connection.IsBusy || m_ecujob_periodic.IsBusy)
            {
                Application.DoEvents();
                Thread.Yield();
            }
            ResetConnection();
            database_ecutype = ecutype_t.unknown;
            m_bUpdatingDeviceDatabase = true;
            logDebugMsg("selected database: " + m_usersettings.getMostRecentDevice());
            m_devicedatabase = null;
            LoadDeviceChannels();
            if (!LoadDeviceDatabase(m_usersettings.getMostRecentDevice()))
            {
                m_usersettings.removeMostRecentDevice(m_tempfile);
            }
            if (m_devicedatabase == null)
            {
                m_usersettings.removeMostRecentDevice(m_tempfile);
            }
            cmbDeviceDatabase.Items.Clear();
            foreach (string file in m_usersettings.getMostRecentDevicesList())
            {
                if (Path.GetFileNameWithoutExtension(file).Length > 0)
                {
                    cmbDeviceDatabase.Items.Add(Path.GetFileNameWithoutExtension(file));
                }
            }
            cmbDeviceDatabase.SelectedIndex = m_devicedatabase != null ? 0 : -1;
            m_bUpdatingDeviceDatabase = false;
            m_ecustate = ecustate_t.REFRESH_NEEDED;
            m_bDataTransferECU = false;
            LoadConfigChannels();
            UpdateGUIloggingSpeed(false);
            UpdateGUIElements();
        }

        /// <summary>
        /// Asks whether to save the current configuration and, on Yes, shows a save dialog. Callers
        /// go on to load or reset whatever the answer, so a cancelled dialog discards the edits.
        /// </summary>
        private void PromptSaveConfig()
        {
            DialogResult answer = MessageBox.Show(this, txtDlgTitleSaveLoggerConfig + " ?", txtDlgUnsaved, MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation);
            if (answer == DialogResult.Yes)
            {
                string recentConfig = m_usersettings.getMostRecentConfig();
                SaveFileDialog dialog = new SaveFileDialog();
                dialog.Title = txtDlgTitleSaveLoggerConfig;
                dialog.InitialDirectory = m_usersettings.getStoragePathConfig();
                dialog.Filter = txtDlgFilterSnapshotFiles + " (*.spt)|*.spt";
                if (recentConfig.Length > 0)
                {
                    dialog.FileName = Path.GetFileNameWithoutExtension(recentConfig);
                }
                else
                {
                    dialog.FileName = "";
                }
                // Unlike ClickedBtnSaveConfigFile, a save from this prompt does not add the file
                // to the recent list.
                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    m_configfile.SaveConfigurationFile(dialog.FileName);
                    logDebugMsg("Saved Configuration to: " + dialog.FileName);
                }
            }
            else if (answer == DialogResult.No)
            {
                logDebugMsg("Do Not Save Configuration");
            }
        }

        /// <summary>
        /// Offers to export the dump just loaded. It preselects a format from the stored datalog
        /// extension, proposes a file name from the dump's timestamp and starts m_exportjob_create
        /// with the chosen path.
        /// </summary>
        private void PromptExportData()
        {
            string extension = m_usersettings.getStorageExtensionDatalog().ToUpper();
            // The stored extension is upper-cased and matched by prefix: ".mdf" becomes ".MDF" and
            // picks MDF, ".mes" picks 2D, and any other value, empty included, picks CSV.
            dataexport_t defaultExport = extension.StartsWith(".MDF") ? dataexport_t.EXPORT_MDF
                : extension.StartsWith(".MES") ? dataexport_t.EXPORT_2D
                : dataexport_t.EXPORT_CSV;
            using DataExportForm exportForm = new DataExportForm(defaultExport);

            if (exportForm.ShowDialog(this) == DialogResult.OK)
            {
                string datalogPath = m_usersettings.getStoragePathDatalog();
                DateTime dt = m_loggeddata_datetime;
                string fileName;
                if (exportForm.export == dataexport_t.EXPORT_MDF)
                {
                    // Each field is zero-padded to a fixed width, so a timestamp of 9:05:03 ends
                    // the name with "_090503". The year takes four digits and month and day two
                    // each.
                    fileName = string.Format("MDFLog_{0:0000}{1:00}{2:00}_{3:00}{4:00}{5:00}.mdf", dt.Year, dt.Month, dt.Day, dt.Hour, dt.Minute, dt.Second);
                }
                else if (exportForm.export == dataexport_t.EXPORT_2D)
                {
                    fileName = string.Format("2DLog_{0:0000}{1:00}{2:00}_{3:00}{4:00}{5:00}.mes", dt.Year, dt.Month, dt.Day, dt.Hour, dt.Minute, dt.Second);
                }
                else
                {
                    fileName = string.Format("CSVLog_{0:0000}{1:00}{2:00}_{3:00}{4:00}{5:00}.csv", dt.Year, dt.Month, dt.Day, dt.Hour, dt.Minute, dt.Second);
                }
                // The choice is stored in the field before the save dialog opens; the job
                // arguments below copy it from there.
                m_loggeddata_export = exportForm.export;

                SaveFileDialog dialog = new SaveFileDialog();
                dialog.Title = txtDlgTitleSaveLoggerData;
                dialog.InitialDirectory = datalogPath;
                dialog.Filter = exportForm.export == dataexport_t.EXPORT_MDF ? txtDlgFilterMDFFiles + " (*.mdf)|*.mdf"
                    : exportForm.export == dataexport_t.EXPORT_2D ? txtDlgFilter2DFiles + " (*.mes)|*.mes"
                    : txtDlgFilterCSVFiles + " (*.csv)|*.csv";
                dialog.FileName = fileName;

                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    m_usersettings.setMostRecentDatalog(dialog.FileName, m_tempfile);
                    // The arguments start from default, so any member not set below keeps its
                    // default value when the worker receives it.
                    argExportJobCreate args = default(argExportJobCreate);
                    args.export = m_loggeddata_export;
                    args.path = dialog.FileName;
                    args.ecuinfo = m_configfile.GetFirmwareName();
                    args.laptimetable = m_configfile.GetLapTable();
                    // The timestamp is passed as separate fields taken from the same dump time
                    // that named the file.
                    args.year = dt.Year;
                    args.month = dt.Month;
                    args.day = dt.Day;
                    args.hour = dt.Hour;
                    args.minute = dt.Minute;
                    args.sec = dt.Second;
                    // Stays true while the export job runs. Only the cancel branches in this
                    // method lower it and set REFRESH_NEEDED.
                    m_bDataTransferECU = true;
                    logDebugMsg(exportForm.export == dataexport_t.EXPORT_MDF ? "Start Creating MDF"
                        : exportForm.export == dataexport_t.EXPORT_2D ? "Start Creating 2D Files"
                        : "Start Creating CSV");
                    txtStatusMsg.Text = exportForm.export == dataexport_t.EXPORT_MDF ? txtStatusCreatingMDF
                        : exportForm.export == dataexport_t.EXPORT_2D ? txtStatusCreating2D
                        : txtStatusCreatingCSV;
                    txtStatusMsg.BackColor = Color.Orange;
                    // The export runs on a background worker with these arguments; this method
                    // returns without waiting for it.
                    m_exportjob_create.RunWorkerAsync(args);
                }
                else
                {
                    m_ecustate = ecustate_t.REFRESH_NEEDED;
                    m_bDataTransferECU = false;
                }
            }
            else
            {
                logDebugMsg("Data Export Dialog Cancelled");
                m_ecustate = ecustate_t.REFRESH_NEEDED;
                m_bDataTransferECU = false;
            }
            // Runs on every path, including after an export job has been started.
            UpdateGUIElements();
        }
    }
}
