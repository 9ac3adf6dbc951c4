/*
 * Sets up ECU communication for the logger form and hands the ECU transfers to background jobs.
 * The read and write button handlers run on the UI thread. Each one raises m_bDataTransferECU and
 * waits until the connection and periodic workers are idle. It then connects to the comm server,
 * checks the interface and sets the CAN filter. Next it resolves the logger addresses, either
 * through the ECU static table or straight from the device database, then locks the server and
 * flushes its buffers. Only then does it pass an argument object to the read-config or
 * write-config worker. UpdateGUIDatabaseChannels marks the database channels that the loaded
 * configuration file already holds. The connection job caches the static table start address in a
 * static field and uses UInt32.MaxValue to mean "not yet resolved".
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

namespace ECULogger
{
    public partial class CMainForm : Form
    {
        // *****************
        // member variables
        // *****************
        private static uint statictable_address;

        // ***********************
        // voids                 *
        // ***********************
        private void UpdateGUIDatabaseChannels()
        {
            // Does nothing while databaseCache is null. List item i is paired with database
            // channel i from the list chosen by the radio buttons, so the list view rows must be
            // in the same order as that list. A row counts as configured only when both the name
            // and the address match a config file channel.
            if (databaseCache != null) 
            {
                // BeginUpdate/EndUpdate stop the list from repainting once per changed row while
                // every item's colours and check state are rewritten.
                lstViewChannels.BeginUpdate();
                
                for (int i = 0; i < lstViewChannels.Items.Count; i++)
                {
                    ListViewItem lvi = lstViewChannels.Items[i];
                    // The radio buttons choose the list: btnRadioFiltered gives logger channels,
                    // btnRadioOffsetCorrectable gives offset-correctable channels, and anything
                    // else gives the full channel list. The index must be read from the same list
                    // that filled the view.
                    CDeviceXML.Channel_t c;
                    if (btnRadioFiltered.Checked)
                    {
                        c = m_devicedatabase.GetLoggerChannel(i);
                    }
                    else if (btnRadioOffsetCorrectable.Checked)
                    {
                        c = m_devicedatabase.GetOffsetCorrectableChannel(i);
                    }
                    else
                    {
                        c = m_devicedatabase.GetChannel(i);
                    }

                    // A linear scan over all config channels. The break stops at the first entry
                    // whose name and address both agree, so duplicate config entries do not change
                    // the result.
                    bool bMatch = false;
                    for (int j = 0; j < m_configfile.GetNrOfChannels(); j++)
                    {
                        CConfigurationFile.channelinfo_t ch = m_configfile.GetChannel(j);
                        // The config channel name may equal either VarNameEN or VarNameIT. The
                        // address check below is still required, so two channels with the same
                        // name but different addresses are not confused.
                        if (c.VarNameEN.Equals(ch.channelName) || c.VarNameIT.Equals(ch.channelName))
                        {
                            uint dbAddr;
                            // Static-table devices identify a channel by its table index (TabAdr),
                            // while other devices use a memory address. The database and the
                            // config file must use the same kind of value for the comparison to
                            // mean anything.
                            if (m_devicedatabase.isStaticTableBased())
                            {
                                dbAddr = c.TabAdr;
                            }
                            else
                            {
                                dbAddr = c.Address;
                            }
                            uint configAddr;
                            // The config file records its own device type, and that type decides
                            // which kind of value it holds. For example, a database channel with
                            // TabAdr 12 matches a statictable config entry with databaseIndex 12.
                            // The same channel does not match when the config is of another type
                            // and its channelAddress holds some other value.
                            if(m_configfile.GetDeviceType() == configfile_device_t.statictable)
                            {
                                configAddr = ch.databaseIndex;
                            }
                            else
                            {
                                configAddr = ch.channelAddress;
                            }
                            if(dbAddr == configAddr)
                            {
                                bMatch = true;
                                break;
                            }
                        }
                    }

                    //select matching channel in database
                    if(bMatch == true)
                    {
                        // Configured rows are greyed, checked and deselected, so the user cannot
                        // pick them again by mistake.
                        lvi.BackColor = SystemColors.InactiveBorder;
                        lvi.ForeColor = SystemColors.GrayText;
                        lvi.Checked = true;
                        lvi.Selected = false;
                    }
                    else
                    {
                        // Unconfigured rows get the normal window colours and are unchecked. Their
                        // Selected state is left as the user set it.
                        lvi.BackColor = SystemColors.Window;
                        lvi.ForeColor = SystemColors.WindowText;
                        lvi.Checked = false;
                    }
                }
                lstViewChannels.EndUpdate();
            }
        }
        /// <summary>
        /// Managed cleanup runs only when disposing is true. m_tempfile is disposed here even
        /// though CMainForm_FormClosed has already closed it. base.Dispose is always called last,
        /// whatever the value of disposing.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                debugMsg("Disposing Main Form");
                if (components != null)
                {
                    components.Dispose();
                }
                m_tempfile.Dispose();
            }
            base.Dispose(disposing);
        }
        // ***********************
        // button clicked voids  *
        // ***********************
        private void CMainForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            // The order matters here. Workers must be idle before the configuration is saved and
            // the comm server disconnected, and the temp file is closed last.
            debugMsg("Closed Main Form, clean up resources");

            //closing main form - stop data transfer if transfer active and wait for jobs to complete
            m_bDataTransferECU = true;
            while (m_ecujob_connection.IsBusy || m_ecujob_periodic.IsBusy)
            {
                // A BackgroundWorker posts its completion back to the UI thread. Pumping messages
                // here lets that completion be delivered, so IsBusy can turn false; a bare spin
                // would keep blocking the UI thread.
                Application.DoEvents();
                Thread.Yield();
            }

            //save configuration file if modified 
            if (m_configfile.IsModified() && m_configfile.GetNrOfChannels() > 0)
            {
                // The user is asked to save only when the config is modified and holds at least
                // one channel. An empty configuration is discarded without a prompt.
                PromptSaveConfig();
            }

            //close communication with EFI
            if (m_ecbclient != null)
            {
                m_ecbclient.DisconnectFromCommServer();
            }

            //close opened log file
            m_tempfile.Close();
        }
        
        /// <summary>
        /// Prepares the ECU and comm server for a config read, then starts m_ecujob_readconfig. The
        /// worker receives the header, setup and channel-info addresses and the size of the
        /// channel-info block.
        /// </summary>
        private void ClickedBtnReadECUConfig(object sender, EventArgs e) 
        {
            // A positive database_maxchannels overrides the built-in channel limit. Zero or a
            // negative value falls back to CECUConfiguration.ECUCONFIG_MAX_CHANNELS.
            int maxChannels;                
            if (database_maxchannels > 0)
            {
                maxChannels = database_maxchannels;
            }
            else
            {
                maxChannels = CECUConfiguration.ECUCONFIG_MAX_CHANNELS;
            }
            uint addr_statictable = 0;
            uint addr_header = 0;
            uint addr_setup = 0;
            uint addr_chaninfo = 0;
            uint size_chaninfo;
            short chaninfo_maxsize = CECUConfiguration.ECUCONFIG_CHANNELINFO_SIZE; // assume maximum info size = 55 bytes
            // The default size of the channel-info block is the per-channel size times the channel
            // limit. The cast to short keeps only the low 16 bits, so the product has to stay at
            // or below 32767. An ECU-reported size replaces this value later when the database
            // names a size entry.
            chaninfo_maxsize = (short)(chaninfo_maxsize * maxChannels);
            string err = string.Empty;
            if(m_configfile.IsModified() && m_configfile.GetNrOfChannels() > 0)
            {
                PromptSaveConfig();
            }

            // Before the wait, the status turns orange and UpdateGUIElements runs, so the user
            // sees the busy state. m_bDataTransferECU stays true for the rest of the handler
            // unless an error path clears it.
            m_bDataTransferECU = true;
            logDebugMsg("Start Read Logger configuration from ECU");
            txtStatusMsg.Text = strings.txtStatusReadingConfig;
            txtStatusMsg.BackColor = Color.Orange;
            UpdateGUIElements();
            
            //wait for jobs to complete before reading config
            while(m_ecujob_connection.IsBusy || m_ecujob_periodic.IsBusy)
            {
                Application.DoEvents();
                Thread.Yield();
            }

            // Every later step runs only while err is empty, so the first failure skips the rest.
            // An ApplicationException from any client call is caught, and its message becomes err.
            // Exceptions of other types are not caught here.
            try
            {
                //connect to comm server
                if(m_ecbclient.ConnectToCommServer() == false)
                {
                    logDebugMsg("ERROR not able to connect to comm server");
                    err = strings.txtErrEFICommServer;
                }

                //set EFI interface CAN settings
                if (string.IsNullOrEmpty(err) && m_ecbclient.IsInterfaceConnected() == false)
                {
                    logDebugMsg("no EFI interface found! Please connect an EFI interface.");
                    err = strings.txtErrEFIInterface;
                }
                
                //task is to set CAN settings only the once
                if (string.IsNullOrEmpty(err))
                {
                    // The filter is set to the ECU-to-PC identifier with an all-ones mask:
                    // 0x1FFFFFFF for 29-bit extended IDs or 0x7FF for 11-bit standard IDs. This
                    // lets only that exact identifier through.
                    if (m_devicedatabase.isCANIDExtended())
                    {
                        m_ecbclient.SetExtCANSettings(m_devicedatabase.getCANIDEcuToPc(), 0x1FFFFFFF, m_devicedatabase.getDeviceBitRate());
                        logDebugMsg(string.Format("succesfully set ext CAN settings: CANID<0x{0:x8}>, MASK<0x1FFFFFFF>, bitrate<{1}bit/sec>", m_devicedatabase.getCANIDEcuToPc(), m_devicedatabase.getDeviceBitRate()));
                    }
                    else
                    {
                        m_ecbclient.SetStdCANSettings(m_devicedatabase.getCANIDEcuToPc(), 0x7FF, m_devicedatabase.getDeviceBitRate());
                        logDebugMsg(string.Format("succesfully set std CAN settings: CANID<0x{0:x3}>, MASK<0x7FF>, bitrate<{1}bit/sec>", m_devicedatabase.getCANIDEcuToPc(), m_devicedatabase.getDeviceBitRate()));
                    }
                }

                //set ECB transmission interval to 0
                if (string.IsNullOrEmpty(err))
                {
                    // Reading uses an interval of 0 ms. The write path sets 1 ms instead.
                    m_ecbclient.SetCANTransmissionInterval(0);
                    logDebugMsg("set CAN interval to 0 msec");
                }

                //get channel info addresses - static table based
                if (string.IsNullOrEmpty(err))
                {
                    // Static-table devices store the logger addresses in a table on the ECU. The
                    // database gives table indexes, and each lookup returns the address at that
                    // index. Lookups are big-endian when the device is not little-endian, or when
                    // the database forces big-endian for table addresses.
                    if (m_devicedatabase.isStaticTableBased())
                    {
                        //get static table start address
                        (addr_statictable, int readretries) = m_ecbclient.GetStaticTableAddress(m_devicedatabase.getCANIDPcToEcu());
                        // Retry counts are added to the log line only when they are greater than
                        // zero. This keeps clean reads short in the log.
                        logDebugMsg(string.Format("ECU read static table start address: 0x{0:x8}", addr_statictable) + (readretries > 0 ? string.Format(" ({0} read retries)",readretries) : ""));
                        
                        //get logger configuration addresses from static table
                        //logger header
                        uint tableindex = m_devicedatabase.getDataloggerAddrHeaderBegin();
                        (addr_header, byte size, int readretries1) = m_ecbclient.GetStaticTableChannelInfo(m_devicedatabase.getCANIDPcToEcu(), addr_statictable, tableindex, (m_devicedatabase.isMicrochipLittleEndian() == false) || m_devicedatabase.isStaticTableAddrForcedBigEndian());
                        logDebugMsg(string.Format("ECU static table read - start logger config header: 0x{0:x8} (table index: {1}) {2} bytes",addr_header,tableindex,size) + (readretries1 > 0 ? string.Format(" ({0} read retries)", readretries1) : ""));

                        //logger config setup
                        tableindex = m_devicedatabase.getDataloggerAddrSetupBegin();
                        (addr_setup, size, int readretries2) = m_ecbclient.GetStaticTableChannelInfo(m_devicedatabase.getCANIDPcToEcu(), addr_statictable, tableindex, (m_devicedatabase.isMicrochipLittleEndian() == false) || m_devicedatabase.isStaticTableAddrForcedBigEndian());
                        // The setup and channel-info addresses go into form fields rather than
                        // only into locals, because the worker argument is filled from those
                        // fields.
                        configsetup_address = addr_setup;
                        logDebugMsg(string.Format("ECU static table read - start logger config setup: 0x{0:x8} (table index: {1}) {2} bytes",configsetup_address, tableindex, size) + (readretries2 > 0 ? string.Format(" ({0} read retries)", readretries2) : ""));

                        //logger config channels info
                        tableindex = m_devicedatabase.getDataloggerAddrChannelInfoBegin();
                        (addr_chaninfo, size, int readretries3) = m_ecbclient.GetStaticTableChannelInfo(m_devicedatabase.getCANIDPcToEcu(), addr_statictable, tableindex, (m_devicedatabase.isMicrochipLittleEndian() == false) || m_devicedatabase.isStaticTableAddrForcedBigEndian());
                        channelinfo_address = addr_chaninfo;
                        logDebugMsg(string.Format("ECU static table read - start logger config channel info: 0x{0:x8} (table index: {1}) {2} bytes", addr_chaninfo, tableindex, size) + (readretries3 > 0 ? string.Format(" ({0} read retries)", readretries3) : ""));
                        // The size entry is optional. If it exists, its table index resolves to an
                        // ECU address, and the actual size is then read there as a short. That
                        // short read picks its byte order from isMicrochipLittleEndian alone,
                        // without the forced big-endian flag.
                        uint? size_cfginfo = m_devicedatabase.getDataloggerAddrChannelInfoSize();
                        if(size_cfginfo != null)
                        {
                            tableindex = (uint)size_cfginfo;
                            (size_chaninfo, size, int readretries4) = m_ecbclient.GetStaticTableChannelInfo(m_devicedatabase.getCANIDPcToEcu(), addr_statictable, tableindex, (m_devicedatabase.isMicrochipLittleEndian() == false) || m_devicedatabase.isStaticTableAddrForcedBigEndian());
                            logDebugMsg(string.Format("ECU static table read - start logger config channel info size: 0x{0:x8} (table index: {1}) {2} bytes", size_chaninfo, tableindex, size) + (readretries4 > 0 ? string.Format(" ({0} read retries)", readretries4) : ""));

                            (chaninfo_maxsize, int readretries5) = m_ecbclient.readSHORTFromECU(m_devicedatabase.getCANIDPcToEcu(), size_chaninfo, (m_devicedatabase.isMicrochipLittleEndian() == false));
                            logDebugMsg(string.Format("ECU read short - logger config channel info size: {0}", chaninfo_maxsize) + (readretries5 > 0 ? string.Format(" ({0} read retries)", readretries5) : ""));

                            //guard
                            if (chaninfo_maxsize < 0)
                            {
                                chaninfo_maxsize = 0;
                            }
                        }
                        else
                        {
                            // Without a size entry the size computed from the channel limit is
                            // kept, and the log shows it.
                            logDebugMsg(string.Format("no channel info size in database, taking default size: {0} bytes", chaninfo_maxsize));
                        }
                    }
                    else //fixed locations in device - take from database
                    {
                        // On fixed-location devices the database values are already ECU addresses,
                        // so no table lookup happens. When a size entry exists it is read from
                        // that address directly. When it does not, the default is kept without a
                        // log line.
                        addr_header = m_devicedatabase.getDataloggerAddrHeaderBegin();
                        configsetup_address = m_devicedatabase.getDataloggerAddrSetupBegin();
                        channelinfo_address = m_devicedatabase.getDataloggerAddrChannelInfoBegin();
                        uint? size_cfginfo = m_devicedatabase.getDataloggerAddrChannelInfoSize();
                        if(size_cfginfo != null)
                        {
                            size_chaninfo = (uint)size_cfginfo;
                            (chaninfo_maxsize, int readretries) = m_ecbclient.readSHORTFromECU(m_devicedatabase.getCANIDPcToEcu(), size_chaninfo, (m_devicedatabase.isMicrochipLittleEndian() == false));
                            logDebugMsg(string.Format("ECU read short - logger config channel info size: {0}", chaninfo_maxsize) + (readretries > 0 ? string.Format(" ({0} read retries)", readretries) : ""));
                        }
                    }
                }

                //lock access to comm server - ready to transfer data
                if (string.IsNullOrEmpty(err))
                {
                    // The lock and the buffer flush happen only after every address is known. The
                    // flush is the last step before the worker starts, so it begins with empty
                    // buffers.
                    m_ecbclient.lockCommServer();
                    logDebugMsg("locked comm server successfully");
                }
                if (string.IsNullOrEmpty(err))
                {
                    m_ecbclient.ClearInterfaceBuffers();
                    logDebugMsg("flush EFI Interface communication buffers");
                }
            }
            catch (ApplicationException ex)
            {
                logDebugMsg(ex.Message);
                err = ex.Message;
            }

            // Header, setup and channel-info addresses, the channel limit and the block size are
            // handed to the read worker. The form keeps m_bDataTransferECU set while the worker
            // runs.
            if(string.IsNullOrEmpty(err))
            {
                CMainForm.argEcuJobReadConfig arg = new argEcuJobReadConfig();
                arg.addrHeader = addr_header;
                arg.addrSetup = configsetup_address;
                arg.maxChannels = maxChannels;
                arg.addrChannelInfo = channelinfo_address;
                arg.sizeChannelInfo = chaninfo_maxsize;
                m_ecujob_readconfig.RunWorkerAsync(arg);
            }
            else
            {
                // On failure the status turns red and the error is shown modally. The ECU state is
                // marked REFRESH_NEEDED and the transfer flag is cleared, so the other jobs are no
                // longer held back.
                txtStatusMsg.Text = strings.txtStatusReadConfigErr;
                txtStatusMsg.BackColor = Color.IndianRed;
                MessageBox.Show(this, err, strings.txtError, MessageBoxButtons.OK, MessageBoxIcon.Error);
                m_ecustate = ecustate_t.REFRESH_NEEDED;
                m_bDataTransferECU = false;
            }
        }
        
        /// <summary>
        /// Prepares a config write: it stores the edited channels, checks that the interface may
        /// change configs, and resolves the setup, channel-info, stop, run-state and clear
        /// addresses. On static-table devices it also resolves each channel's table entry. It then
        /// asks the logger to stop and waits for it before m_ecujob_writeconfig starts.
        /// </summary>
        private void ClickedBtnWriteECUConfig(object sender, EventArgs e)
        {
            int maxChannels;
            if (database_maxchannels > 0)
            {
                maxChannels = database_maxchannels;
            }
            else
            {
                maxChannels = CECUConfiguration.ECUCONFIG_MAX_CHANNELS;
            }
            Stopwatch stopwatch;
            // addr_chaninfosize is used only on fixed-location devices, where the database value
            // is itself the address of the size short.
            uint addr_statictable = 0, addr_header = 0, addr_chaninfosize = 0;
            uint size_chaninfo;
            short chaninfo_maxsize = CECUConfiguration.ECUCONFIG_CHANNELINFO_SIZE; // assume maximum info size = 55 bytes
            chaninfo_maxsize = (short)(chaninfo_maxsize * maxChannels);
            string err = string.Empty;
            m_bDataTransferECU = true;
            logDebugMsg("Start Write Logger configuration from ECU");
            txtStatusMsg.Text = strings.txtStatusWritingConfig;
            txtStatusMsg.BackColor = Color.Orange;
            UpdateGUIElements();
            // The edited channels are stored in m_ecuconfigfile before any ECU traffic, because
            // the per-channel table step below reads from it.
            SaveECUConfigChannels();

            while (m_ecujob_connection.IsBusy || m_ecujob_periodic.IsBusy)
            {
                Application.DoEvents();
                Thread.Yield();
            }

            try
            {
                //connect to comm server
                if(m_ecbclient.ConnectToCommServer() == false)
                {
                    logDebugMsg("ERROR not able to connect to comm server");
                    err = strings.txtErrEFICommServer;
                }

                //set EFI interface CAN settings
                if (string.IsNullOrEmpty(err) && m_ecbclient.IsInterfaceConnected() == false)
                {
                    logDebugMsg("no EFI interface found! Please connect an EFI interface.");
                    err = strings.txtErrEFIInterface;
                }
                if (string.IsNullOrEmpty(err))
                {
                    // Only ALL_PERMISSIONS or CHANGECONFIG_PERMISSION allow a write. Any other
                    // value stops the write, and the error shown asks the user to contact the
                    // supplier.
                    CEcbClient.LoggerAuthorisations_t logperm = m_ecbclient.getInterfaceLoggerPermissions();
                    if (logperm != CEcbClient.LoggerAuthorisations_t.ALL_PERMISSIONS && logperm != CEcbClient.LoggerAuthorisations_t.CHANGECONFIG_PERMISSION)
                    {
                        logDebugMsg(String.Format("EFI Interface does not have correct permissions to change the config: {0}", logperm));
                        err = strings.txtErrEFIInterPermissMod + "\n" + strings.txtErrContactSupplier;
                    }
                }
                
                //task is to set CAN settings only the once
                if (string.IsNullOrEmpty(err))
                {
                    if (m_devicedatabase.isCANIDExtended())
                    {
                        m_ecbclient.SetExtCANSettings(m_devicedatabase.getCANIDEcuToPc(), 0x1FFFFFFF, m_devicedatabase.getDeviceBitRate());
                        logDebugMsg(string.Format("succesfully set ext CAN settings: CANID<0x{0:x8}>, MASK<0x1FFFFFFF>, bitrate<{1}bit/sec>", m_devicedatabase.getCANIDEcuToPc(), m_devicedatabase.getDeviceBitRate()));
                    }
                    else
                    {
                        m_ecbclient.SetStdCANSettings(m_devicedatabase.getCANIDEcuToPc(), 0x7FF, m_devicedatabase.getDeviceBitRate());
                        logDebugMsg(string.Format("succesfully set std CAN settings: CANID<0x{0:x3}>, MASK<0x7FF>, bitrate<{1}bit/sec>", m_devicedatabase.getCANIDEcuToPc(), m_devicedatabase.getDeviceBitRate()));
                    }
                }

                //get channel info addresses - static table based
                if (string.IsNullOrEmpty(err))
                {
                    // The header, setup, channel-info and size lookups repeat the read path. The
                    // write also needs the stop-command, run-state and clear-command addresses,
                    // all found through the same table with the same byte-order rule.
                    if (m_devicedatabase.isStaticTableBased())
                    {
                        //get static table start address
                        (addr_statictable, int readretries) = m_ecbclient.GetStaticTableAddress(m_devicedatabase.getCANIDPcToEcu());
                        logDebugMsg(string.Format("ECU read static table start address: 0x{0:x8}", addr_statictable) + (readretries > 0 ? string.Format(" ({0} read retries)",readretries) : ""));

                        //get logger configuration addresses
                        //logger header
                        uint tableindex = m_devicedatabase.getDataloggerAddrHeaderBegin();
                        (addr_header, byte size, int readretries1) = m_ecbclient.GetStaticTableChannelInfo(m_devicedatabase.getCANIDPcToEcu(), addr_statictable, tableindex, (m_devicedatabase.isMicrochipLittleEndian() == false) || m_devicedatabase.isStaticTableAddrForcedBigEndian());
                        logDebugMsg(string.Format("ECU static table read - start logger config header: 0x{0:x8} (table index: {1}) {2} bytes",addr_header,tableindex,size) + (readretries1 > 0 ? string.Format(" ({0} read retries)", readretries1) : ""));

                        //logger config setup
                        tableindex = m_devicedatabase.getDataloggerAddrSetupBegin();
                        (uint addr_setup, size, int readretries2) = m_ecbclient.GetStaticTableChannelInfo(m_devicedatabase.getCANIDPcToEcu(), addr_statictable, tableindex, (m_devicedatabase.isMicrochipLittleEndian() == false) || m_devicedatabase.isStaticTableAddrForcedBigEndian());
                        configsetup_address = addr_setup;
                        logDebugMsg(string.Format("ECU static table read - start logger config setup: 0x{0:x8} (table index: {1}) {2} bytes",configsetup_address, tableindex, size) + (readretries2 > 0 ? string.Format(" ({0} read retries)", readretries2) : ""));

                        //logger config channels info
                        tableindex = m_devicedatabase.getDataloggerAddrChannelInfoBegin();
                        (uint addr_chaninfo, size, int readretries3) = m_ecbclient.GetStaticTableChannelInfo(m_devicedatabase.getCANIDPcToEcu(), addr_statictable, tableindex, (m_devicedatabase.isMicrochipLittleEndian() == false) || m_devicedatabase.isStaticTableAddrForcedBigEndian());
                        channelinfo_address = addr_chaninfo;
                        logDebugMsg(string.Format("ECU static table read - start logger config channel info: 0x{0:x8} (table index: {1}) {2} bytes", addr_chaninfo, tableindex, size) + (readretries3 > 0 ? string.Format(" ({0} read retries)", readretries3) : ""));
                        uint? size_cfginfo = m_devicedatabase.getDataloggerAddrChannelInfoSize();
                        if (size_cfginfo != null)
                        {
                            tableindex = (uint)size_cfginfo;
                            (size_chaninfo, size, int readretries4) = m_ecbclient.GetStaticTableChannelInfo(m_devicedatabase.getCANIDPcToEcu(), addr_statictable, tableindex, (m_devicedatabase.isMicrochipLittleEndian() == false) || m_devicedatabase.isStaticTableAddrForcedBigEndian());
                            logDebugMsg(string.Format("ECU static table read - start logger config channel info size: 0x{0:x8} (table index: {1}) {2} bytes", size_chaninfo, tableindex, size) + (readretries4 > 0 ? string.Format(" ({0} read retries)", readretries4) : ""));

                            (chaninfo_maxsize, int readretries5) = m_ecbclient.readSHORTFromECU(m_devicedatabase.getCANIDPcToEcu(), size_chaninfo, (m_devicedatabase.isMicrochipLittleEndian() == false));
                            logDebugMsg(string.Format("ECU read short - logger config channel info size: {0}",chaninfo_maxsize) + (readretries5 > 0 ? string.Format(" ({0} read retries)", readretries5) : ""));

                            //guard
                            if (chaninfo_maxsize < 0)
                            {
                                chaninfo_maxsize = 0;
                            }
                        }
                        else
                        {
                            logDebugMsg(string.Format("no channel info size in database, taking default size: {0} bytes", chaninfo_maxsize));
                        }

                        //logger stop address
                        tableindex = m_devicedatabase.getDataloggerAddrLoggerStopCmd();
                        (uint addr_logstop, size, int readretries6) = m_ecbclient.GetStaticTableChannelInfo(m_devicedatabase.getCANIDPcToEcu(), addr_statictable, tableindex, (m_devicedatabase.isMicrochipLittleEndian() == false) || m_devicedatabase.isStaticTableAddrForcedBigEndian());
                        stoplogger_address = addr_logstop;
                        logDebugMsg(string.Format("ECU static table read - stop logger cmd: 0x{0:x8} (table index: {1}) {2} bytes", stoplogger_address, tableindex, size) + (readretries6 > 0 ? string.Format(" ({0} read retries)", readretries6) : ""));

                        //logger run state
                        tableindex = m_devicedatabase.getDataloggerAddrLoggerRunState();
                        (uint addr_logrun, size, int readretries7) = m_ecbclient.GetStaticTableChannelInfo(m_devicedatabase.getCANIDPcToEcu(), addr_statictable, tableindex, (m_devicedatabase.isMicrochipLittleEndian() == false) || m_devicedatabase.isStaticTableAddrForcedBigEndian());
                        runstate_address = addr_logrun;
                        logDebugMsg(string.Format("ECU static table read - run logger state: 0x{0:x8} (table index: {1}) {2} bytes", runstate_address, tableindex, size) + (readretries7 > 0 ? string.Format(" ({0} read retries)", readretries7) : ""));

                        //logger data clear
                        tableindex = m_devicedatabase.getDataloggerAddrLoggerClearCmd();
                        (uint addr_logclr, size, int readretries8) = m_ecbclient.GetStaticTableChannelInfo(m_devicedatabase.getCANIDPcToEcu(), addr_statictable, tableindex, (m_devicedatabase.isMicrochipLittleEndian() == false) || m_devicedatabase.isStaticTableAddrForcedBigEndian());
                        clearlogger_address = addr_logclr;
                        logDebugMsg(string.Format("ECU static table read - clear logger data cmd: 0x{0:x8} (table index: {1}) {2} bytes", clearlogger_address, tableindex, size) + (readretries8 > 0 ? string.Format(" ({0} read retries)", readretries8) : ""));
                    }
                    else //fixed locations in device - take from database
                    {
                        addr_header = m_devicedatabase.getDataloggerAddrHeaderBegin();
                        configsetup_address = m_devicedatabase.getDataloggerAddrSetupBegin();
                        channelinfo_address = m_devicedatabase.getDataloggerAddrChannelInfoBegin();
                        uint? size_cfginfo = m_devicedatabase.getDataloggerAddrChannelInfoSize();
                        if (size_cfginfo != null)
                        {
                            addr_chaninfosize = (uint)size_cfginfo;
                            (chaninfo_maxsize, int readretries) = m_ecbclient.readSHORTFromECU(m_devicedatabase.getCANIDPcToEcu(), addr_chaninfosize, (m_devicedatabase.isMicrochipLittleEndian() == false));
                            logDebugMsg(string.Format("ECU read short - logger config channel info size: {0}", chaninfo_maxsize) + (readretries > 0 ? string.Format(" ({0} read retries)", readretries) : ""));
                        }
                        // On fixed-location devices the three command and state addresses come
                        // straight from the database.
                        stoplogger_address = m_devicedatabase.getDataloggerAddrLoggerStopCmd();
                        runstate_address = m_devicedatabase.getDataloggerAddrLoggerRunState();
                        clearlogger_address = m_devicedatabase.getDataloggerAddrLoggerClearCmd();
                    }
                }

                //get config channel addresses
                if (string.IsNullOrEmpty(err) && m_devicedatabase.isStaticTableBased())
                {
                    int nrOfChannels = m_ecuconfigfile.GetChannelCount();
                    for (int i = 0; i < nrOfChannels; i++)
                    {
                        CECUConfiguration.datainfo_t datainfo = m_ecuconfigfile.GetChannelInfo(i);
                        uint address = (uint)datainfo.addr;
                        (uint chaninfo_staticaddress, byte size, int readretries) = m_ecbclient.GetStaticTableChannelInfo(m_devicedatabase.getCANIDPcToEcu(), addr_statictable, address, (m_devicedatabase.isMicrochipLittleEndian() == false) || m_devicedatabase.isStaticTableAddrForcedBigEndian());
                        // A table size larger than USHORT_BYTES is logged as truncated and stored
                        // as USHORT_BYTES. A size that differs from the configured one is logged
                        // as corrected. A matching size is logged as ok.
                        if (size > USHORT_BYTES)
                        {
                            logDebugMsg(string.Format("ECU static table read - channel {0} truncated, addr: 0x{1:x8} (table index: {2}) {3} bytes (truncated to 2 bytes)", datainfo.name, chaninfo_staticaddress, address, size) + (readretries > 0 ? string.Format(" ({0} read retries)", readretries) : ""));
                        }
                        else if (size != datainfo.size)
                        {
                            logDebugMsg(string.Format("ECU static table read - channel {0} corrected, addr: 0x{1:x8} (table index: {2}) {3} bytes (was {4} bytes)", datainfo.name, chaninfo_staticaddress, address, size, datainfo.size) + (readretries > 0 ? string.Format(" ({0} read retries)", readretries) : ""));
                        }
                        else
                        {
                            logDebugMsg(string.Format("ECU static table read - channel {0} ok, addr: 0x{1:x8} (table index: {2}) {3} bytes", datainfo.name, chaninfo_staticaddress, address, size) + (readretries > 0 ? string.Format(" ({0} read retries)", readretries) : ""));
                        }

                        // This writes back the channel's existing address from GetChannelAddress
                        // and the clamped size. For example, a table entry reporting 4 bytes is
                        // stored with USHORT_BYTES.
                        m_ecuconfigfile.SetDataInfoTableChannel(i, m_ecuconfigfile.GetChannelAddress(i), (size > USHORT_BYTES) ? USHORT_BYTES : (size));
                    }
                }

                //request to stop logger
                if (string.IsNullOrEmpty(err))
                {
                    // Writes 1 to the stop command, then polls the run-state byte until it reads
                    // 0. The elapsed time is checked before every poll against
                    // StopLoggerTimeOutMs. maxreadretries keeps the highest retry count seen on
                    // any single poll.
                    int logstopretry = m_ecbclient.writeBYTEToECU(m_devicedatabase.getCANIDPcToEcu(), stoplogger_address, 1);
                    logDebugMsg("request to stop Logger" + (logstopretry > 0 ? string.Format(" ({0} write retries)",logstopretry) : ""));
                    stopwatch = new Stopwatch();
                    stopwatch.Start();
                    int maxreadretries = 0;
                    byte data;
                    do
                    {
                        // On timeout the message carries the elapsed seconds to two decimals; for
                        // example, 5230 ms appears as 5.23 sec. Because of the break, no further
                        // read is made after the timeout.
                        if (stopwatch.ElapsedMilliseconds > StopLoggerTimeOutMs)
                        {
                            logDebugMsg(String.Format("ERROR time out waiting on logger to stop: {0:0.00} sec", (stopwatch.ElapsedMilliseconds)/1000.0f));
                            err = String.Format("{0}: {1:0.00} sec", strings.txtErrTimeOutLoggerStop, (stopwatch.ElapsedMilliseconds)/1000.0f);
                            break;
                        }
                        (data, int readretries) = m_ecbclient.readBYTEFromECU(m_devicedatabase.getCANIDPcToEcu(), runstate_address);
                        if(maxreadretries < readretries)
                        {
                            maxreadretries = readretries;
                        }
                    } while (data != 0);
                    if (string.IsNullOrEmpty(err))
                    {
                        logDebugMsg(string.Format("logger stopped after {0:0.00} sec", (float)(stopwatch.ElapsedMilliseconds)/1000.0)+ (maxreadretries > 0 ? string.Format(" ({0} read retries)",maxreadretries) : ""));
                    }
                    stopwatch.Stop();
                }

                //set ECB transmission interval to 1
                if (string.IsNullOrEmpty(err))
                {
                    // During a write the interval is 1 ms, and the comm server is locked only
                    // after the logger has stopped.
                    m_ecbclient.SetCANTransmissionInterval(1);
                    logDebugMsg("set CAN interval to 1 msec");
                }

                //lock communication settings / access to comm server
                if (string.IsNullOrEmpty(err))
                {
                    m_ecbclient.lockCommServer();
                    logDebugMsg("locked comm server successfully");
                }
                if (string.IsNullOrEmpty(err))
                {
                    m_ecbclient.ClearInterfaceBuffers();
                    logDebugMsg("flush EFI Interface communication buffers");
                }
                
            }
            catch (ApplicationException ex)
            {
                logDebugMsg(ex.Message);
                err = ex.Message;
            }

            // The write worker gets the setup and channel-info addresses, the channel limit, the
            // block size, and both command addresses. It does not get the header address.
            if(string.IsNullOrEmpty(err))
            {
                CMainForm.argEcuJobWriteConfig arg = new argEcuJobWriteConfig();
                arg.addrSetup = configsetup_address;
                arg.maxChannels = maxChannels;
                arg.addrChannelInfo = channelinfo_address;
                arg.sizeChannelInfo = chaninfo_maxsize;
                arg.addrClearLoggerCmd = clearlogger_address;
                arg.addrStopLoggerCmd = stoplogger_address;
                m_ecujob_writeconfig.RunWorkerAsync(arg);
            }
            else
            {
                // Same recovery as the read path: red status, a modal error, REFRESH_NEEDED, and
                // the transfer flag cleared.
                txtStatusMsg.Text = strings.txtStatusWriteConfigErr;
                txtStatusMsg.BackColor = Color.IndianRed;
                MessageBox.Show(this, err, strings.txtError, MessageBoxButtons.OK, MessageBoxIcon.Error);
                m_ecustate = ecustate_t.REFRESH_NEEDED;
                m_bDataTransferECU = false;
            }
        }

        private void ClickedBtnReadData(object sender, EventArgs e)
        {
            // Starts reading logger data with the reverse flag false.
            ReadLoggerData(false);
        }

        private void ClickedBtnReadDataReverse(object sender, EventArgs e)
        {
            // Same read as ClickedBtnReadData, but with the reverse flag true.
            ReadLoggerData(true);
        }
        // ***********************
        // ECU background jobs   *
        // ***********************
        private void ecuJobConnection_DoWork(object sender, DoWorkEventArgs e)
        {
            // Runs on a worker thread and queries the ECU only while the cache is unresolved,
            // using database_canaddr_transmit. When the address is already cached, e.Result stays
            // unset. The result is true only when the ECU returns an address other than 0 or
            // UInt32.MaxValue.
            try
            {
                //get static table start address
                if (statictable_address == UInt32.MaxValue)
                {
                    (statictable_address, int readretries) = m_ecbclient.GetStaticTableAddress(database_canaddr_transmit);
                    logDebugMsg(string.Format("ECU periodic read static table start address: 0x{0:x8}", statictable_address) + (readretries > 0 ? string.Format(" ({0} retries)", readretries) : ""));
                    if (statictable_address == UInt32.MaxValue || statictable_address == 0)
                    {
                        statictable_address = UInt32.MaxValue;
                        e.Result = false;
                    }
                    else {
                        e.Result = true;
                    }
                }
            }
            catch (ApplicationException)
            {
                // An ApplicationException happens before the tuple assignment, so
                // statictable_address keeps UInt32.MaxValue and the next run retries.
                e.Result = false;
            }
        }

        /// <summary>
        /// The completion handler is empty, so the Result set by DoWork is not read here.
        /// </summary>
        private void ecuJobConnection_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
        }
    }
}
