/*
 * Manages the device-database side of the main form: it reports progress and the result of the
 * background export job, loads a device database file (plain or behind an encryption header) into
 * m_devicedatabase, and shows its channels in a virtual list view backed by a small item cache. It
 * also turns the search box into up to three wildcard filter strings, sorts the database list by
 * header clicks, and moves chosen channels into m_configfile's channel lists or removes them
 * again. The radio buttons decide which channel subset (logger, offset-correctable or all) both
 * the row count and every index-to-channel lookup use, so the two must always agree. Any change to
 * filter, mode or sort order goes through LoadDeviceChannels, which drops the cache and resets the
 * list size, followed by UpdateGUIElements.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Resources;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using System.Xml.Schema;
using static System.Windows.Forms.VisualStyles.VisualStyleElement;

namespace ECULogger
{
    public partial class CMainForm : Form
    {
        /// <summary>
        /// Progress callback of the export BackgroundWorker: it rebuilds the status text from a
        /// prefix chosen by m_loggeddata_export and the reported percentage.
        /// </summary>
        protected void exportJobCreate_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // MDF and 2D exports get their own prefix and every other export type falls back to
            // the CSV text, so reporting 42 during an MDF export shows the MDF prefix followed by
            // "42%".
            txtStatusMsg.Text = string.Format("{0}{1}%",
                (m_loggeddata_export == dataexport_t.EXPORT_MDF ? strings.txtStatusCreatingMDF :
                (m_loggeddata_export == dataexport_t.EXPORT_2D ? strings.txtStatusCreating2D :
                 strings.txtStatusCreatingCSV)), e.ProgressPercentage);
        }

        /// <summary>
        /// Completion callback of the export worker: it shows success or failure in the status
        /// field and a message box, then hands the controls back to the normal state.
        /// </summary>
        private void exportJobCreate_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // The worker reports its outcome as a string result; null or empty means success and
            // any other text is the error to show.
            string errorMessage = (string)e.Result;

            // Success path: the status text uses the same three-way choice on m_loggeddata_export
            // as the progress handler, and the background turns green.
            if (string.IsNullOrEmpty(errorMessage))
            {
                if (m_loggeddata_export == dataexport_t.EXPORT_MDF)
                    txtStatusMsg.Text = strings.txtStatusCreatedMDFOK;
                else if(m_loggeddata_export == dataexport_t.EXPORT_2D)
                    txtStatusMsg.Text = strings.txtStatusCreated2DOK;
                else
                    txtStatusMsg.Text = strings.txtStatusCreatedCSVOK;
                txtStatusMsg.BackColor = Color.LimeGreen;

                // The dialog repeats the status text chosen just above through the same nested
                // choice on the export type.
                MessageBox.Show(this,
                    ((m_loggeddata_export == dataexport_t.EXPORT_MDF) ? strings.txtStatusCreatedMDFOK : ((m_loggeddata_export == dataexport_t.EXPORT_2D) ? strings.txtStatusCreated2DOK : strings.txtStatusCreatedCSVOK)),
                    strings.txtDone,
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Information);
            }
            else
            {
                if (m_loggeddata_export == dataexport_t.EXPORT_MDF)
                    txtStatusMsg.Text = strings.txtStatusCreatedMDFErr;
                else if (m_loggeddata_export == dataexport_t.EXPORT_2D)
                    txtStatusMsg.Text = strings.txtStatusCreated2DErr;
                else
                    txtStatusMsg.Text = strings.txtStatusCreatedCSVErr;

                txtStatusMsg.BackColor = Color.IndianRed;

                // On failure the status field only gets a generic per-format error text, while the
                // dialog shows the worker's own message.
                MessageBox.Show(this,
                    errorMessage,
                    strings.txtError,
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
            }

            // reset GUI element states
            m_ecustate = ecustate_t.REFRESH_NEEDED;
            // Clearing the transfer flag and marking the ECU state as needing a refresh must
            // happen before UpdateGUIElements, which rebuilds the enabled state of the controls
            // from these fields.
            m_bDataTransferECU = false;
            UpdateGUIElements();
        }

        /// <summary>
        /// Reads a device database file, builds m_devicedatabase from it and refreshes the channel
        /// list and configuration device type. It returns false only when the file can't be opened
        /// or read (not found or other IO error). Once the file is open it returns true even if
        /// decryption or parsing fails; that case is reported to the user in a message box and
        /// leaves m_devicedatabase null.
        /// </summary>
        private bool LoadDeviceDatabase(string database) 
        {
            try
            {
                using FileStream fileStrm = File.OpenRead(database);
                // The write time is remembered as soon as the file is opened, before any parsing,
                // so it is recorded even when the contents later prove unusable.
                m_lastModifiedDatabase = File.GetLastWriteTime(database);
                logDebugMsg(string.Format("loading device database: {0}...", Path.GetFileNameWithoutExtension(database)));
                string errorMessage = string.Empty;

                byte[] bXMLdata = null;

                // read the first bytes to identify the encrypted xml
                byte[] encryptionTag = new byte[CCryptoLib.encryption_header.Length];
                // Only as many bytes as the encryption header string holds are read, so they can
                // be compared with that header as UTF-8 text.
                fileStrm.Read(encryptionTag, 0, CCryptoLib.encryption_header.Length);
                // A match sends the whole file through CCryptoLib by path; otherwise the file is
                // treated as plain XML.
                if (string.Compare(Encoding.UTF8.GetString(encryptionTag), CCryptoLib.encryption_header) == 0)
                {
                    // XML data is encrypted
                    try
                    {
                        // Decryption failures surface as ApplicationException and are turned into
                        // errorMessage, so they take the same error path as a missing header would
                        // not.
                        CCryptoLib cyptLib = new CCryptoLib();
                        bXMLdata = cyptLib.read(database);

                        logDebugMsg(string.Format("successfully read {0} bytes of encrypted data from the xml {1}",
                            bXMLdata.Length, Path.GetFileNameWithoutExtension(database)));
                    }
                    catch (ApplicationException ex)
                    {
                        // An error here skips the CDeviceXML step below and goes straight to the
                        // branch that clears the database and shows the message.
                        errorMessage = ex.Message;
                    }

                }
                else
                {
                    // XML data is not encrypted
                    fileStrm.Seek(0L, SeekOrigin.Begin);
                    // The stream was already moved past the header bytes, hence the seek back to
                    // the start above, so the buffer receives the complete file including those
                    // first bytes.
                    bXMLdata = new byte[fileStrm.Length];
                    int readBytes = fileStrm.Read(bXMLdata, 0, (int)fileStrm.Length);
                    logDebugMsg(string.Format("successfully read {0} bytes of data from the xml {1}",
                            readBytes, Path.GetFileNameWithoutExtension(database)));
                }
                // bXMLdata is only set when no error was recorded, so the parse step runs only on
                // successfully read data.
                if (string.IsNullOrEmpty(errorMessage))
                {
                    try
                    {
                        // The parsed database uses the user's language setting and the temp file
                        // path; parse errors raise ApplicationException and are handled in the
                        // catch below.
                        m_devicedatabase = new CDeviceXML(ref bXMLdata, m_usersettings.getLanguage(), m_tempfile);
                        // The current search-box filters are applied to the new database right
                        // away, so a reload keeps the list filtered the way the user last typed.
                        m_devicedatabase.SetChannelFilters(wildcard_startstr, wildcard_middlestr, wildcard_endstr);
                        logDebugMsg("active search strings: " +
                            (wildcard_startstr != null ? "\"" + wildcard_startstr + "\"" : "") +
                            (wildcard_middlestr != null ? " and \"" + wildcard_middlestr + "\"" : "") +
                            (wildcard_endstr != null ? " and \"" + wildcard_endstr + "\"" : ""));

                        // get some device properties from the selected database for later use...
                        database_canaddr_reception = m_devicedatabase.getCANIDEcuToPc();
                        database_canaddr_transmit = m_devicedatabase.getCANIDPcToEcu();
                        database_canspeed = m_devicedatabase.getDeviceBitRate();
                        // The database reports whether the controller is little-endian;
                        // database_isBigEndian stores the inverse.
                        database_isBigEndian = !m_devicedatabase.isMicrochipLittleEndian();
                        database_memorysize = m_devicedatabase.getDataloggerMemorySize();
                        database_pagesize = m_devicedatabase.getDataloggerPageSize();
                        database_maxchannels = m_devicedatabase.getDataloggerMaxChannels();
                        database_ecutype = m_devicedatabase.GetDatabaseEcuType();

                        // Add all found device channels to the GUI lists...
                        LoadDeviceChannels();
                        // LoadDeviceChannels must run first so the list size and cache match the
                        // new database before UpdateGUIElements refreshes the rest of the form.
                        UpdateGUIElements();

                        // update the GUIs save button state
                        if (m_devicedatabase.isStaticTableBased())
                        {
                            // Static-table databases identify channels by table index, so the
                            // configuration gets no ELF name; the virtual-list marking code relies
                            // on this device type to decide which stored field to compare.
                            m_configfile.SetDeviceType(configfile_device_t.statictable, null);
                        }
                        else
                        {
                            // Address-based databases record the ELF name in the configuration
                            // together with the device type.
                            m_configfile.SetDeviceType(configfile_device_t.elf, m_devicedatabase.getElfName());
                        }
                    }
                    catch (ApplicationException exception)
                    {
                        // Parsing failed: the database is dropped and the list falls back to its
                        // single placeholder row before the error is shown.
                        m_devicedatabase = null;
                        LoadDeviceChannels();
                        UpdateGUIElements();
                        MessageBox.Show(this,
                            exception.Message,
                            strings.txtError,
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Error);
                    }
                }
                else
                {
                    // Reading or decryption failed: same reset as a parse failure, showing the
                    // message collected earlier.
                    m_devicedatabase = null;
                    LoadDeviceChannels();
                    UpdateGUIElements();
                    MessageBox.Show(this,
                        errorMessage,
                        strings.txtError,
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Error);
                }

                // The using declaration also disposes the stream when the method leaves, including
                // through the catch blocks below.
                fileStrm.Close();
                return true;
            }
            catch (FileNotFoundException ex) 
            {
                // A missing file is only logged; the caller learns of it through the false result.
                logDebugMsg("database file " + database + " not found: " + ex.Message); 
                return false; 
            }
            catch (IOException ex) 
            { 
                // Other IO errors, such as a file locked by another process, are also only logged
                // and return false.
                logDebugMsg("failed to get access to database file " + database + ": " + ex.Message); 
                return false;
            }
        }

        /// <summary>
        /// Resets the virtual list so its row count matches the channel subset picked by the radio
        /// buttons. It must run after any change to the database, filter, mode or sort order,
        /// because the cached rows and the index mapping are no longer valid then.
        /// </summary>
        private void LoadDeviceChannels()
        {
            // loads all device channels into the database list
            this.lstViewChannels.BeginUpdate();
            // Dropping the cache forces RetrieveVirtualItem and CacheVirtualItems to rebuild rows
            // instead of serving items from the old ordering.
            databaseCache = null;

            // Setting the size to 0 first discards every row, even when the new count equals the
            // old one.
            lstViewChannels.VirtualListSize = 0;
            if (m_devicedatabase != null)
            {
                if (btnRadioFiltered.Checked == true)
                {
                    // Each radio mode uses its own count; the same mode also picks the lookup
                    // method in the item handlers, so indices stay within the subset counted here.
                    lstViewChannels.VirtualListSize = m_devicedatabase.GetNrOfLoggerChannels();
                }
                else if (btnRadioOffsetCorrectable.Checked == true)
                {
                    lstViewChannels.VirtualListSize = m_devicedatabase.GetNrOfOffsetCorrectableChannels();
                }
                else
                {
                    lstViewChannels.VirtualListSize = m_devicedatabase.GetNrOfChannels();
                }
                // The list is only enabled here when rows exist; with zero matching channels
                // Enabled keeps its previous state.
                if (lstViewChannels.VirtualListSize > 0)
                {
                    lstViewChannels.Enabled = true;
                }
            }
            else
            {
                // Without a database one placeholder row is shown and the list is disabled; the
                // item handlers fill that row with the "no channels available" text.
                lstViewChannels.VirtualListSize = 1;
                lstViewChannels.Enabled = false;
            }
            this.lstViewChannels.EndUpdate();
            // The notes box is cleared because the row it described may no longer be at the same
            // index.
            txtChannelNotes.Text = "";
        }

        //fires for each table row, so it should operate as fast as possible
        private void lstViewChannels_RetrieveVirtualItem(object sender, RetrieveVirtualItemEventArgs e)
        {
            // Serves from the cache when the requested index lies in the range [databaseFirstItem,
            // databaseFirstItem + cache length); e.g. with first item 10 and 20 cached rows, index
            // 25 uses databaseCache[15].
            if (databaseCache != null && e.ItemIndex >= databaseFirstItem &&
                e.ItemIndex < databaseFirstItem + databaseCache.Length)
            {
                e.Item = databaseCache[e.ItemIndex - databaseFirstItem];
            }
            else {
                // Cache miss: the row is built here the same way CacheVirtualItems builds it, so
                // both paths must be changed together.
                CDeviceXML.Channel_t channel;

                if (m_devicedatabase != null)
                {
                    if (btnRadioFiltered.Checked == true)
                    {
                        // no offset correctable channel show highest speed fields
                        channel = m_devicedatabase.GetLoggerChannel(e.ItemIndex);
                    }
                    else if (btnRadioOffsetCorrectable.Checked == true)
                    {
                        // offset correctable fields
                        channel = m_devicedatabase.GetOffsetCorrectableChannel(e.ItemIndex);
                    }
                    else
                    {
                        // all fields one after each other
                        channel = m_devicedatabase.GetChannel(e.ItemIndex);
                    }
                    // Subitem order is name, unit, frequency, description, which matches the
                    // column numbers 0 to 3 used by the header sort handler.
                    ListViewItem item = new ListViewItem(channel.VarName);
                    item.SubItems.Add(channel.Unit);

                    uint freq;
                    // LoggerMaxPer is bucketed into a display rate; each bound doubles (10, 20,
                    // 40, 80, 160, 320, 640). For example 25 is not below 10 or 20 but below 40,
                    // so the row shows 50 Hz; anything from 640 up shows 1 Hz.
                    if (channel.LoggerMaxPer < 0x0A)
                        freq = 200u; //200Hz
                    else if (channel.LoggerMaxPer < 0x14)
                        freq = 100u; //100Hz
                    else if (channel.LoggerMaxPer < 0x28)
                        freq = 50u; //50Hz
                    else if (channel.LoggerMaxPer < 0x50)
                        freq = 25u; //25Hz
                    else if (channel.LoggerMaxPer < 0xA0)
                        freq = 12u; //12Hz
                    else if (channel.LoggerMaxPer < 0x140)
                        freq = 6u; //6Hz
                    else if (channel.LoggerMaxPer < 0x280)
                        freq = 3u; //3Hz
                    else
                        freq = 1u; //1Hz

                    // Only the bucketed rate is shown; the raw LoggerMaxPer value itself is copied
                    // into the configuration when the channel is added.
                    item.SubItems.Add(String.Format("{0} Hz", freq));
                    item.SubItems.Add(channel.Desc);

                    // mark items which are already in the configuration file
                    for (int i = 0; i < m_configfile.GetNrOfChannels(); i++)
                    {
                        // Every configured channel is scanned for every row built, so building a
                        // row costs time linear in the configuration size.
                        CConfigurationFile.channelinfo_t cfgChannel = m_configfile.GetChannel(i);

                        // A configured channel may have been stored under either the English or
                        // the Italian name variant, so both are compared.
                        if (channel.VarNameEN.Equals(cfgChannel.channelName) ||
                            channel.VarNameIT.Equals(cfgChannel.channelName))
                        {
                            uint databaseIndex;
                            // The database side picks the table address or the memory address by
                            // its own type.
                            if (m_devicedatabase.isStaticTableBased())
                                databaseIndex = channel.TabAdr;
                            else
                                databaseIndex = channel.Address;

                            uint channelIndex;
                            // The configuration side picks the matching stored field from its
                            // recorded device type, which LoadDeviceDatabase keeps in step with
                            // the database type.
                            if (m_configfile.GetDeviceType() == configfile_device_t.statictable)
                                channelIndex = cfgChannel.databaseIndex;
                            else
                                channelIndex = cfgChannel.channelAddress;

                            // A row is greyed and checked only when both the name and the address
                            // agree, so a channel with the same name at a different address stays
                            // selectable.
                            if (databaseIndex == channelIndex)
                            {
                                item.BackColor = SystemColors.InactiveBorder;
                                item.ForeColor = SystemColors.GrayText;
                                item.Checked = true;
                            }
                        }
                    }
                    // The built row is handed to the list but not stored in databaseCache.
                    e.Item = item;
                }
                else
                {
                    // Placeholder row shown while no database is loaded; the three empty subitems
                    // keep the column count equal to a real row.
                    ListViewItem item = new ListViewItem("no channels available");
                    item.SubItems.Add("");
                    item.SubItems.Add("");
                    item.SubItems.Add("");
                    e.Item = item;
                }
            }
        }

        // to make advantage of virtual items!
        private void lstViewChannels_CacheVirtualItems(object sender, CacheVirtualItemsEventArgs e)
        {
            // When the requested range starts inside the current cache and ends no further than
            // its length past databaseFirstItem, the existing cache is kept; any index it does not
            // hold is built on demand by RetrieveVirtualItem.
            if (databaseCache != null && e.StartIndex >= databaseFirstItem &&
                e.EndIndex <= databaseFirstItem + databaseCache.Length)
            {
                // If the newly requested cache is the same as the previous
                // one, just reuse the previous one.
                return;
            }
            else
            {
                // Otherwise the cache is replaced completely with the new range, built in the
                // current radio mode.
                if (m_devicedatabase != null)
                {
                    databaseFirstItem = e.StartIndex;
                    // StartIndex 10 and EndIndex 29 give a length of 20, covering indices 10
                    // through 29.
                    int length = e.EndIndex - e.StartIndex + 1;  // Indexes are inclusive
                    // Fill the cache with the appropriate ListViewItems.
                    CDeviceXML.Channel_t channel;
                    // Rows are built exactly as in RetrieveVirtualItem, including the rate buckets
                    // and the marking of configured channels.
                    databaseCache = new ListViewItem[length];

                    for (int i = 0; i < length; i++)
                    {
                        if (btnRadioFiltered.Checked == true)
                        {
                            // no offset correctable channel show highest speed fields
                            channel = m_devicedatabase.GetLoggerChannel(databaseFirstItem + i);
                        }
                        else if (btnRadioOffsetCorrectable.Checked == true)
                        {
                            // offset correctable fields
                            channel = m_devicedatabase.GetOffsetCorrectableChannel(databaseFirstItem + i);
                        }
                        else
                        {
                            // all fields one after each other
                            channel = m_devicedatabase.GetChannel(databaseFirstItem + i);
                        }
                        ListViewItem item = new ListViewItem(channel.VarName);
                        item.SubItems.Add(channel.Unit);

                        uint freq;
                        if (channel.LoggerMaxPer < 0x0A)
                            freq = 200u; //200Hz
                        else if (channel.LoggerMaxPer < 0x14)
                            freq = 100u; //100Hz
                        else if (channel.LoggerMaxPer < 0x28)
                            freq = 50u; //50Hz
                        else if (channel.LoggerMaxPer < 0x50)
                            freq = 25u; //25Hz
                        else if (channel.LoggerMaxPer < 0xA0)
                            freq = 12u; //12Hz
                        else if (channel.LoggerMaxPer < 0x140)
                            freq = 6u; //6Hz
                        else if (channel.LoggerMaxPer < 0x280)
                            freq = 3u; //3Hz
                        else
                            freq = 1u; //1Hz

                        item.SubItems.Add(String.Format("{0} Hz", freq));
                        item.SubItems.Add(channel.Desc);

                        // mark items which are already in the configuration file
                        for (int j = 0; j < m_configfile.GetNrOfChannels(); j++)
                        {
                            CConfigurationFile.channelinfo_t cfgChannel = m_configfile.GetChannel(j);

                            if (channel.VarNameEN.Equals(cfgChannel.channelName) ||
                                channel.VarNameIT.Equals(cfgChannel.channelName))
                            {
                                uint databaseIndex;
                                if (m_devicedatabase.isStaticTableBased())
                                    databaseIndex = channel.TabAdr;
                                else
                                    databaseIndex = channel.Address;

                                uint channelIndex;
                                if (m_configfile.GetDeviceType() == configfile_device_t.statictable)
                                    channelIndex = cfgChannel.databaseIndex;
                                else
                                    channelIndex = cfgChannel.channelAddress;

                                if (databaseIndex == channelIndex)
                                {
                                    item.BackColor = SystemColors.InactiveBorder;
                                    item.ForeColor = SystemColors.GrayText;
                                    item.Checked = true;
                                }
                            }
                        }
                        // Cache slot i holds list index databaseFirstItem + i.
                        databaseCache[i] = item;
                    }
                }
                else 
                {
                    // Without a database the cache is filled with placeholder rows so cached
                    // lookups still find an item.
                    databaseFirstItem = e.StartIndex;
                    int length = e.EndIndex - e.StartIndex + 1;  // Indexes are inclusive

                    databaseCache = new ListViewItem[length];

                    for(int i=0; i<length; i++)
                    {
                        ListViewItem item = new ListViewItem("no channels available");
                        item.SubItems.Add("");
                        item.SubItems.Add("");
                        item.SubItems.Add("");
                        databaseCache[i] = item;
                    }
                }
            }
        }

        /// <summary>
        /// Changing the channel mode changes both the row count and the meaning of each index, so
        /// the list is rebuilt before the other controls refresh.
        /// </summary>
        private void ChangedBtnRadioChannels(object sender, EventArgs e)
        {
            LoadDeviceChannels();
            UpdateGUIElements();
        }

        /// <summary>
        /// Copies every selected database channel into the configuration, subject to the channel
        /// limit. Afterwards it moves the selection to the next unconfigured row, re-sorts the
        /// configured list and refreshes the views. Space in the database list triggers the same
        /// routine.
        /// </summary>
        private void ClickedBtnAddChannel(object sender, EventArgs e)
        {
            CDeviceXML.Channel_t channel;
            CConfigurationFile.channelinfo_t channelInfo;
            int maxIndex = -1;
            // The database's channel maximum is used when it is positive, otherwise the ECU
            // constant; half of that limit is passed to AddChannel. For example a database maximum
            // of 32 gives a limit of 32 and 16 for the second value.
            uint maxchannels = (database_maxchannels > 0) ? (uint)database_maxchannels : CECUConfiguration.ECUCONFIG_MAX_CHANNELS;
            uint nonoffsetchannels = (database_maxchannels > 0) ? ((uint)database_maxchannels / 2u) : (CECUConfiguration.ECUCONFIG_MAX_CHANNELS / 2);
            bool bChannelAdded = false;

            // The selected indices refer to rows of the current mode and order, so the lookup
            // below must use the same radio mode as the list.
            if (lstViewChannels.SelectedIndices.Count > 0)
            {
                foreach (int index in lstViewChannels.SelectedIndices)
                {
                    if (btnRadioFiltered.Checked == true)
                    {
                        // no offset correctable channel show highest speed fields
                        channel = m_devicedatabase.GetLoggerChannel(index);
                    }
                    else if (btnRadioOffsetCorrectable.Checked == true)
                    {
                        // offset correctable fields
                        channel = m_devicedatabase.GetOffsetCorrectableChannel(index);
                    }
                    else
                    {
                        // all fields one after each other
                        channel = m_devicedatabase.GetChannel(index);
                    }
                    // Builds the configuration record from the database channel; speed fields
                    // start at the channel's LoggerMaxPer.
                    channelInfo = new CConfigurationFile.channelinfo_t();
                    channelInfo.databaseIndex = channel.TabAdr;
                    // Static-table channels store uint.MaxValue as address and rely on
                    // databaseIndex (TabAdr), which is always copied.
                    if (m_devicedatabase.isStaticTableBased())
                        channelInfo.channelAddress = uint.MaxValue;
                    else
                        channelInfo.channelAddress = channel.Address;
                    channelInfo.channelDescription = channel.Desc;
                    channelInfo.channelName = channel.VarName;
                    channelInfo.channelSize = channel.NByte;
                    channelInfo.channelType = channel.Type;
                    channelInfo.factoryName = channel.FactoryName;
                    channelInfo.gain1 = channel.scalingG1;
                    channelInfo.gain2 = channel.scalingG2;
                    channelInfo.offset1 = channel.scalingO1;
                    channelInfo.offset2 = channel.scalingO2;
                    channelInfo.selectedSpeed = channel.LoggerMaxPer;
                    channelInfo.typicalSpeed = channel.LoggerMaxPer;
                    channelInfo.unit = channel.Unit;
                    // zeroconst is the raw value giving zero under the linear part of the scaling:
                    // -O1/G1, rounded by adding 0.5 before truncation. For example O1 = -40 and G1
                    // = 0.5 give 80.5, stored as 80.
                    channelInfo.zeroconst = (uint)(-1.0f * channel.scalingO1 / channel.scalingG1 + 0.5f);
                    channelInfo.zeroflag = channel.OffsetCorrectable;
                    channelInfo.min = channel.Min;
                    channelInfo.max = channel.Max;
                    channelInfo.channelNotes = channel.Notes;
                    // Solves phys = (G1·raw + O1)/(G2·raw + O2) for raw at the channel Min and
                    // Max, giving raw thresholds. For example G1 = 0.5, O1 = -40, G2 = 0, O2 = 1
                    // and Max = 100 give (100 + 40)/0.5 = 280.
                    uint threshold1 = (uint)(((channel.Min * channelInfo.offset2 - channelInfo.offset1) / (channelInfo.gain1 - channel.Min * channelInfo.gain2)) + 0.5f);
                    uint threshold2 = (uint)(((channel.Max * channelInfo.offset2 - channelInfo.offset1) / (channelInfo.gain1 - channel.Max * channelInfo.gain2)) + 0.5f);
                    //limit threshold values to type specified
                    if (channelInfo.channelType == channeltype_t.decimalsigned)
                    {
                        //signed type support
                        channelInfo.thresholdlow = (int)threshold1 < Int16.MinValue ? unchecked((uint)Int16.MinValue) : threshold1;
                        // For signed channels the low threshold, read as int, is raised to at
                        // least Int16.MinValue, stored in its unsigned two's-complement form; for
                        // all types the high threshold is capped at Int16.MaxValue (32767).
                        channelInfo.thresholdhigh = threshold2 > Int16.MaxValue ? (uint)Int16.MaxValue : threshold2;
                    }
                    else
                    {
                        channelInfo.thresholdlow = threshold1;
                        channelInfo.thresholdhigh = threshold2 > Int16.MaxValue ? (uint)Int16.MaxValue : threshold2;
                    }

                    // add the database channel to configuration
                    if ((uint)m_configfile.GetNrOfChannels() < maxchannels)
                    {
                        // The limit is checked per channel against the current count, so a
                        // multi-selection stops adding once the configuration is full and logs a
                        // warning for each remaining channel.
                        bChannelAdded |= m_configfile.AddChannel(channelInfo, nonoffsetchannels);
                        lstViewChannels.Items[index].Checked = true;
                        lstViewChannels.Items[index].BackColor = SystemColors.InactiveBorder;
                        lstViewChannels.Items[index].ForeColor = SystemColors.GrayText;
                    }
                    else
                    {
                        logDebugMsg(String.Format("WARNING - not able to add {0} to configuration list, already full (max {1} channels)", channelInfo.channelName, maxchannels));
                    }

                    // save max index
                    if (maxIndex < index)
                    {
                        // The highest selected row is tracked so the selection can move on past
                        // the whole block.
                        maxIndex = index;
                    }
                }
                // When nothing was added, the selection and the configured-list order stay as they
                // were.
                if (bChannelAdded)
                {
                    // select next item, find next unselected
                    lstViewChannels.SelectedIndices.Clear();

                    // Picks the first unchecked row after the block, so the user can keep pressing
                    // Space to add consecutive channels; when none follows, nothing stays
                    // selected.
                    for (int index = maxIndex + 1; index < lstViewChannels.Items.Count; index++)
                    {
                        ListViewItem item = lstViewChannels.Items[index];
                        if (item.Checked == false)
                        {
                            item.Selected = true;
                            break;
                        }
                    }

                    // sort selected list according to specified order
                    // sort
                    if (sorterListSelChannels.SortColumn == 4)
                    { // sort by description
                        // The configured list is re-sorted by its current sort column (4
                        // description, 3 speed, 2 unit, 1 name); any other column leaves the
                        // insertion order.
                        m_configfile.SortChannelsByDesc(sorterListSelChannels.Order);
                    }
                    else if (sorterListSelChannels.SortColumn == 3)
                    { // sort by freq
                        m_configfile.SortChannelsBySpeed(sorterListSelChannels.Order);
                    }
                    else if (sorterListSelChannels.SortColumn == 2)
                    { // sort by unit
                        m_configfile.SortChannelsByUnit(sorterListSelChannels.Order);
                    }
                    else if (sorterListSelChannels.SortColumn == 1)
                    { // sort by name
                        m_configfile.SortChannelsByName(sorterListSelChannels.Order);
                    }
                }
            }
            
            // update GUI
            if (bChannelAdded)
            {
                // The configured lists are reloaded first so UpdateGUIDatabaseChannels works from
                // the new configuration.
                LoadConfigChannels();
                UpdateGUIDatabaseChannels();
                UpdateGUIElements();
            }
        }

        /// <summary>
        /// Removes every selected entry from the non-offset-correctable configured list, then
        /// selects the row that now sits where the first removed one was, or the last row.
        /// </summary>
        private void ClickedBtnRemoveChannel(object sender, EventArgs e)
        {
            int minIndex = CECUConfiguration.ECUCONFIG_MAX_CHANNELS;
            // Each pass removes the first selected item, which drops it from SelectedIndices, so
            // the loop ends once the selection is empty.
            while (lstViewSelectedChannels.SelectedIndices.Count > 0)
            {
                // The same index is used for the configuration and for the list item, which keeps
                // both in step as later rows shift up.
                int index = lstViewSelectedChannels.SelectedIndices[0];
                if (index < minIndex)
                {
                    minIndex = index;
                }
                // A failed removal is only logged; the list item is still removed below.
                if (!m_configfile.RemoveSelectedChannel(index))
                {
                    logDebugMsg(string.Format("WARNING - not able to remove the channel with index {0} from non offset correctable channel list (channels:{1})",
                        index, m_configfile.GetNrOfSelectedChannels()));

                }
                // Example: with rows 2 and 5 selected out of 8, row 2 goes first, old row 5
                // becomes row 4 and goes next; minIndex stays 2.
                lstViewSelectedChannels.Items[index].Remove();
            }
            // minIndex starts at the channel maximum, so when nothing was selected it fails this
            // test and the last row is chosen instead.
            if (minIndex < lstViewSelectedChannels.Items.Count)
            {
                lstViewSelectedChannels.Items[minIndex].Selected = true;
            }
            else if (lstViewSelectedChannels.Items.Count > 0)
            {
                // When the removed block reached the end, the new last row is selected.
                lstViewSelectedChannels.Items[lstViewSelectedChannels.Items.Count - 1].Selected = true;
            }

            LoadConfigChannels();
            UpdateGUIDatabaseChannels();
            UpdateGUIElements();
        }

        /// <summary>
        /// Same removal flow as ClickedBtnRemoveChannel, applied to the offset-correctable list and
        /// its configuration store.
        /// </summary>
        private void ClickedBtnRemoveOffsetCorrectable(object sender, EventArgs e)
        {
            // ECUCONFIG_MAX_CHANNELS serves as the start value for minIndex, meaning no row
            // removed yet.
            int minIndex = CECUConfiguration.ECUCONFIG_MAX_CHANNELS;
            while (lstViewOffsetCorrChannels.SelectedIndices.Count > 0)
            {
                int index = lstViewOffsetCorrChannels.SelectedIndices[0];
                if (index < minIndex)
                {
                    minIndex = index;
                }
                if (!m_configfile.RemoveOffsetCorrectableChannel(index))
                {
                    logDebugMsg(string.Format("WARNING - not able to remove the channel with index {0} from offset correctable channel list (channels:{1})",
                        index, m_configfile.GetNrOfOffsetCorrChannels()));

                }
                lstViewOffsetCorrChannels.Items[index].Remove();
            }
            if (minIndex < lstViewOffsetCorrChannels.Items.Count)
            {
                lstViewOffsetCorrChannels.Items[minIndex].Selected = true;
            }
            else if (lstViewOffsetCorrChannels.Items.Count > 0)
            {
                lstViewOffsetCorrChannels.Items[lstViewOffsetCorrChannels.Items.Count - 1].Selected = true;
            }

            LoadConfigChannels();
            UpdateGUIDatabaseChannels();
            UpdateGUIElements();
        }

        /// <summary>
        /// Splits the search text at '*' into up to three non-empty pieces, stores them as start,
        /// middle and end filter strings, and reloads the list.
        /// </summary>
        private void OnTextChangedSearchBar(object sender, EventArgs e)
        {
            // filters for channels containing a keyword
            int searchIndex = 0;
            int searchIndexAfter;
            string searchStr = edtSearchChannel.Text;
            // All three strings are reset on every keystroke; a null string means that part of the
            // filter is unused.
            wildcard_startstr = wildcard_middlestr = wildcard_endstr = null;

            if (searchStr.Length > 0)
            {
                // check search pattern
                do
                {
                    // Example "ab*cd*ef": the star at 2 gives start "ab", the one at 5 gives
                    // middle "cd", and the remaining "ef" becomes the end string.
                    searchIndexAfter = searchStr.IndexOf('*', searchIndex);
                    if (searchIndexAfter >= 0)
                    {
                        // we found a wildcard in the search string, remember position
                        if (searchIndexAfter - searchIndex > 0)
                        {
                            // at least one letter...
                            if (wildcard_startstr == null)
                            {
                                // Empty pieces such as a leading star or "**" assign nothing, so
                                // "*abc" yields start "abc" and "a**b" yields start "a" and middle
                                // "b".
                                wildcard_startstr = searchStr.Substring(searchIndex, searchIndexAfter - searchIndex);

                            }
                            else if (wildcard_middlestr == null)
                            {
                                wildcard_middlestr = searchStr.Substring(searchIndex, searchIndexAfter - searchIndex);

                            }
                            else if (wildcard_endstr == null)
                            {
                                wildcard_endstr = searchStr.Substring(searchIndex, searchIndexAfter - searchIndex);
                                break; // more wildcards are just ignored
                            }
                        }
                        // Moves past the star; the do-while condition then ends the loop when the
                        // star was the last character, as in "ab*".
                        searchIndex = searchIndexAfter + 1;
                        continue;
                    }
                    // no more wildcards found, save rest of string too
                    if (searchIndex < searchStr.Length)
                    {
                        if (wildcard_startstr == null)
                        {
                            // The text after the last star fills the first still-empty slot; with
                            // four pieces such as "a*b*c*d" the break above has already left the
                            // loop, so "d" is ignored.
                            wildcard_startstr = searchStr.Substring(searchIndex, searchStr.Length - searchIndex).Replace("*", "");
                        }
                        else if (wildcard_middlestr == null)
                        {
                            wildcard_middlestr = searchStr.Substring(searchIndex, searchStr.Length - searchIndex).Replace("*", "");
                        }
                        else if (wildcard_endstr == null)
                        {
                            wildcard_endstr = searchStr.Substring(searchIndex, searchStr.Length - searchIndex).Replace("*", "");
                        }
                    }
                    break;
                } while (searchIndex < searchStr.Length);
            }

            // The filters are passed to the loaded database before the list is rebuilt, so the new
            // row count reflects them.
            m_devicedatabase.SetChannelFilters(wildcard_startstr, wildcard_middlestr, wildcard_endstr);
            logDebugMsg("active search strings: " +
                            (wildcard_startstr != null ? "\"" + wildcard_startstr + "\"" : "") +
                            (wildcard_middlestr != null ? " and \"" + wildcard_middlestr + "\"" : "") +
                            (wildcard_endstr != null ? " and \"" + wildcard_endstr + "\"" : ""));

            LoadDeviceChannels();
            UpdateGUIElements();
        }

        /// <summary>
        /// Adds the single database channel under the mouse on double-click, building the record
        /// the same way as ClickedBtnAddChannel and then re-sorting and refreshing.
        /// </summary>
        private void OnDoubleClickLstChannels(object sender, MouseEventArgs e)
        {
            ListViewItem hoveringOverItem;
            CDeviceXML.Channel_t channel;
            CConfigurationFile.channelinfo_t channelInfo;

            uint maxchannels = (database_maxchannels > 0) ? (uint)database_maxchannels : CECUConfiguration.ECUCONFIG_MAX_CHANNELS;
            uint nonoffsetchannels = (database_maxchannels > 0) ? ((uint)database_maxchannels / 2u) : (CECUConfiguration.ECUCONFIG_MAX_CHANNELS / 2);
            bool bChannelAdded = false;

            // GetItemAt returns null when the click hit empty space, and then nothing happens.
            hoveringOverItem = lstViewChannels.GetItemAt(e.X, e.Y);
            if (hoveringOverItem != null)
            {
                if (btnRadioFiltered.Checked == true)
                {
                    // no offset correctable channel show highest speed fields
                    channel = m_devicedatabase.GetLoggerChannel(hoveringOverItem.Index);
                }
                else if (btnRadioOffsetCorrectable.Checked == true)
                {
                    // offset correctable fields
                    channel = m_devicedatabase.GetOffsetCorrectableChannel(hoveringOverItem.Index);
                }
                else
                {
                    // all fields one after each other
                    channel = m_devicedatabase.GetChannel(hoveringOverItem.Index);
                }
                channelInfo = new CConfigurationFile.channelinfo_t();
                channelInfo.databaseIndex = channel.TabAdr;
                if (m_devicedatabase.isStaticTableBased())
                    channelInfo.channelAddress = uint.MaxValue;
                else
                    channelInfo.channelAddress = channel.Address;
                channelInfo.channelDescription = channel.Desc;
                channelInfo.channelName = channel.VarName;
                channelInfo.channelSize = channel.NByte;
                channelInfo.channelType = channel.Type;
                channelInfo.factoryName = channel.FactoryName;
                channelInfo.gain1 = channel.scalingG1;
                channelInfo.gain2 = channel.scalingG2;
                channelInfo.offset1 = channel.scalingO1;
                channelInfo.offset2 = channel.scalingO2;
                channelInfo.selectedSpeed = channel.LoggerMaxPer;
                channelInfo.typicalSpeed = channel.LoggerMaxPer;
                channelInfo.unit = channel.Unit;
                channelInfo.zeroconst = (uint)(-1.0f * channel.scalingO1 / channel.scalingG1 + 0.5f);
                channelInfo.zeroflag = channel.OffsetCorrectable;
                channelInfo.min = channel.Min;
                channelInfo.max = channel.Max;
                channelInfo.channelNotes = channel.Notes;
                uint threshold1 = (uint)(((channel.Min * channelInfo.offset2 - channelInfo.offset1) / (channelInfo.gain1 - channel.Min * channelInfo.gain2)) + 0.5f);
                uint threshold2 = (uint)(((channel.Max * channelInfo.offset2 - channelInfo.offset1) / (channelInfo.gain1 - channel.Max * channelInfo.gain2)) + 0.5f);
                //limit threshold values to type specified
                if (channelInfo.channelType == channeltype_t.decimalsigned)
                {
                    //signed type support
                    channelInfo.thresholdlow = (int)threshold1 < Int16.MinValue ? unchecked((uint)Int16.MinValue) : threshold1;
                    channelInfo.thresholdhigh = threshold2 > Int16.MaxValue ? (uint)Int16.MaxValue : threshold2;
                }
                else
                {
                    channelInfo.thresholdlow = threshold1;
                    channelInfo.thresholdhigh = threshold2 > Int16.MaxValue ? (uint)Int16.MaxValue : threshold2;
                }

                // add the database channel to configuration
                if ((uint)m_configfile.GetNrOfChannels() < maxchannels)
                {
                    // Unlike the multi-add, this handler keeps the current selection and does not
                    // move it to the next row.
                    bChannelAdded = m_configfile.AddChannel(channelInfo, nonoffsetchannels);
                    lstViewChannels.Items[hoveringOverItem.Index].Checked = true;
                    lstViewChannels.Items[hoveringOverItem.Index].BackColor = SystemColors.InactiveBorder;
                    lstViewChannels.Items[hoveringOverItem.Index].ForeColor = SystemColors.GrayText;
                }
                else
                {
                    logDebugMsg(String.Format("WARNING - not able to add {0} to configuration list, already full (max {1} channels)", channelInfo.channelName, maxchannels));
                }

                // The views are refreshed only when AddChannel reports success, so a full
                // configuration only produces the warning above.
                if (bChannelAdded)
                {
                    // sort selected list according to specified order
                    // sort
                    if (sorterListSelChannels.SortColumn == 4)
                    { // sort by description
                        m_configfile.SortChannelsByDesc(sorterListSelChannels.Order);
                    }
                    else if (sorterListSelChannels.SortColumn == 3)
                    { // sort by freq
                        m_configfile.SortChannelsBySpeed(sorterListSelChannels.Order);
                    }
                    else if (sorterListSelChannels.SortColumn == 2)
                    { // sort by unit
                        m_configfile.SortChannelsByUnit(sorterListSelChannels.Order);
                    }
                    else if (sorterListSelChannels.SortColumn == 1)
                    { // sort by name
                        m_configfile.SortChannelsByName(sorterListSelChannels.Order);
                    }

                    // update GUI
                    LoadConfigChannels();
                    UpdateGUIDatabaseChannels();
                    UpdateGUIElements();
                }
            }
        }

        /// <summary>
        /// A single click shows the notes of the clicked channel, looked up in the current radio
        /// mode.
        /// </summary>
        private void OnClickLstChannels(object sender, MouseEventArgs e)
        {
            ListViewItem hoveringOverItem;
            CDeviceXML.Channel_t channel;

            // Clicks outside any row return null and leave the notes box unchanged.
            hoveringOverItem = lstViewChannels.GetItemAt(e.X, e.Y);
            if (hoveringOverItem != null)
            {
                if (btnRadioFiltered.Checked == true)
                {
                    // no offset correctable channel show highest speed fields
                    channel = m_devicedatabase.GetLoggerChannel(hoveringOverItem.Index);
                }
                else if (btnRadioOffsetCorrectable.Checked == true)
                {
                    // offset correctable fields
                    channel = m_devicedatabase.GetOffsetCorrectableChannel(hoveringOverItem.Index);
                }
                else
                {
                    // all fields one after each other
                    channel = m_devicedatabase.GetChannel(hoveringOverItem.Index);
                }
                txtChannelNotes.Text = channel.Notes;
            }
        }

        /// <summary>
        /// Range-selection handler of the virtual list: it deselects rows that are already
        /// configured (checked) and shows the notes of the range's last row.
        /// </summary>
        private void OnMultiSelectionChangedLstChannels(object sender, ListViewVirtualItemsSelectionRangeChangedEventArgs e)
        {
            CDeviceXML.Channel_t channel;
            // EndIndex is inclusive, so the loop covers every row of the reported range.
            for (int i = e.StartIndex; i <= e.EndIndex; i++)
            {
                ListViewItem item = lstViewChannels.Items[i];
                if (item.Checked == true && item.Selected)
                {
                    item.Selected = false;
                }
            }
            // The notes come from EndIndex whether or not that row was just deselected.
            if (btnRadioFiltered.Checked == true)
            {
                // no offset correctable channel show highest speed fields
                channel = m_devicedatabase.GetLoggerChannel(e.EndIndex);
            }
            else if (btnRadioOffsetCorrectable.Checked == true)
            {
                // offset correctable fields
                channel = m_devicedatabase.GetOffsetCorrectableChannel(e.EndIndex);
            }
            else
            {
                // all fields one after each other
                channel = m_devicedatabase.GetChannel(e.EndIndex);
            }
            txtChannelNotes.Text = channel.Notes;

            UpdateGUIElements();
        }

        /// <summary>
        /// Single-selection handler: it deselects configured rows and shows the notes of the last
        /// selected index.
        /// </summary>
        private void OnSelectionChangedLstChannels(object sender, EventArgs e)
        {
            int index = 0;
            // The indices are copied to an array first because setting Selected = false changes
            // SelectedIndices while it is being enumerated.
            foreach (int i in lstViewChannels.SelectedIndices.Cast<int>().ToArray())
            {
                index = i;
                ListViewItem item = lstViewChannels.Items[i];

                if (item.Checked == true)
                {
                    item.Selected = false;
                }
            }
            // With no selection index stays 0, so the first row's notes are shown.
            CDeviceXML.Channel_t channel;
            if (btnRadioFiltered.Checked == true)
            {
                // no offset correctable channel show highest speed fields
                channel = m_devicedatabase.GetLoggerChannel(index);
            }
            else if (btnRadioOffsetCorrectable.Checked == true)
            {
                // offset correctable fields
                channel = m_devicedatabase.GetOffsetCorrectableChannel(index);
            }
            else
            {
                // all fields one after each other
                channel = m_devicedatabase.GetChannel(index);
            }
            txtChannelNotes.Text = channel.Notes;

            UpdateGUIElements();
        }

        /// <summary>
        /// Space adds the selected channels, like the add button.
        /// </summary>
        private void OnKeyDownDatabaseChannels(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Space && lstViewChannels.SelectedIndices.Count > 0)
            {
                ClickedBtnAddChannel(sender, e);
                // Marking the key as handled keeps the list view from processing Space itself.
                e.Handled = true;
            }
        }

        /// <summary>
        /// Changes the database list's sort column or direction, draws the sort arrow in the native
        /// header, sorts the database and rebuilds the virtual list.
        /// </summary>
        private void OnClickColumnLstChannels(object sender, ColumnClickEventArgs e)
        {

            // The list view's header control handle is fetched with LVM_GETHEADER so its item
            // formats can be read and written through HDM_GETITEM and HDM_SETITEM.
            IntPtr p_header = SendMessage(lstViewChannels.Handle, LVM_GETHEADER,
                    IntPtr.Zero, IntPtr.Zero);
            // Change the sort.
            IntPtr p_col = new IntPtr(e.Column);
            IntPtr p_old_col = new IntPtr(sorterListChannels.SortColumn);

            // if we have a sorted column get and cleanup sort formatting
            if (sorterListChannels.SortColumn > -1)
            {
                // The arrow is first cleared from the previously sorted column; -1 means no column
                // was sorted yet.
                HDITEM col_hditem = new HDITEM();
                col_hditem.mask = HDI_FORMAT;
                SendMessageITEM(p_header, HDM_GETITEM, p_old_col, ref col_hditem);
                // Only the two sort-arrow flags are cleared; the other format bits read back with
                // HDI_FORMAT are kept.
                col_hditem.fmt &= ~HDF_SORTUP & ~HDF_SORTDOWN;
                SendMessageITEM(p_header, HDM_SETITEM, p_old_col, ref col_hditem);
            }

            // get && format new column
            if (e.Column > -1)
            {
                HDITEM col_hditem = new HDITEM();
                col_hditem.mask = HDI_FORMAT;
                SendMessageITEM(p_header, HDM_GETITEM, new IntPtr
                   (e.Column), ref col_hditem);
                // Clicking the already sorted column flips the direction and swaps the arrow flag.
                if (e.Column == sorterListChannels.SortColumn)
                {
                    // Reverse the current sort direction for this column.
                    if (sorterListChannels.Order == SortOrder.Ascending)
                    {
                        sorterListChannels.Order = SortOrder.Descending;
                        col_hditem.fmt &= ~HDF_SORTUP;
                        col_hditem.fmt |= HDF_SORTDOWN;
                    }
                    else
                    {
                        sorterListChannels.Order = SortOrder.Ascending;
                        col_hditem.fmt &= ~HDF_SORTDOWN;
                        col_hditem.fmt |= HDF_SORTUP;
                    }
                }
                else
                {
                    // sort asc on first click on header
                    sorterListChannels.SortColumn = e.Column;
                    // A new column always starts ascending with the up arrow.
                    sorterListChannels.Order = SortOrder.Ascending;
                    col_hditem.fmt &= ~HDF_SORTDOWN;
                    col_hditem.fmt |= HDF_SORTUP;

                }
                // The new format is written back to the clicked column, after the old column's
                // arrow was cleared.
                SendMessageITEM(p_header, HDM_SETITEM, p_col, ref col_hditem);
            }

            // sort
            if (sorterListChannels.SortColumn == 3)
            { // sort by description
                // Column numbers follow the row layout built in RetrieveVirtualItem: 3
                // description, 2 frequency, 1 unit; 0 and any other value sort by name.
                m_devicedatabase.SortChannelsByDesc(sorterListChannels.Order);
            }
            else if (sorterListChannels.SortColumn == 2)
            { // sort by freq
                m_devicedatabase.SortChannelsBySpeed(sorterListChannels.Order);
            }
            else if (sorterListChannels.SortColumn == 1)
            { // sort by unit
                m_devicedatabase.SortChannelsByUnit(sorterListChannels.Order);
            }
            else
            { // sort by name
                m_devicedatabase.SortChannelsByName(sorterListChannels.Order);
            }

            // Sorting changes which channel each index maps to, so the list and its cache must be
            // rebuilt.
            LoadDeviceChannels();
        }
    }
}
