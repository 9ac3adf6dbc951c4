/*
 * Starts the logger data download and holds the background bodies that read and write the ECU's
 * logger configuration. ReadLoggerData runs on the UI thread and first checks the comm server, the
 * interface and its permissions, then sets up CAN. It resolves the logger addresses directly from
 * the device database or through the ECU's static table. It then stops the logger, locks the comm
 * server, reads the logged data range and hands everything to the read data job. The resolved
 * addresses stay in static fields that the completion handlers and the erase job use later, and
 * both config jobs release the comm server when they finish.
 */
namespace ECULogger {
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

public partial class CMainForm : Form {
    
    /// <summary>
    /// Entry point of the download in either direction; while a download is running, the same call
    /// acts as cancel. Each preparation step runs only if no earlier step set strProblem, so the
    /// first failure is the one shown. On failure the comm server is released and the ECU marked
    /// for refresh instead of starting the worker.
    /// </summary>
    private void ReadLoggerData(bool reverse) {
        // A database value of 0 or less falls back to the configuration's maximum channel count.
        int max_channels = ((database_maxchannels > 0) 
                    ? database_maxchannels : CECUConfiguration.ECUCONFIG_MAX_CHANNELS);
        uint addrHeader = 0;
        // Default channel info size is one per-channel record for each channel; a size read from
        // the ECU can replace it below.
        short sizeChannelInfo = ((short)(CECUConfiguration.ECUCONFIG_CHANNELINFO_SIZE * max_channels));
        // Replaced by the ECU's data start pointer before the job starts; the worker only ever
        // receives the replaced value.
        uint addrLoggedData = uint.MaxValue;
        int sizeLoggedData = 0;
        uint sizeDataBuffer = 0;
        string strProblem = string.Empty;
        // While a download runs, this call requests cancellation and disables both read buttons
        // until the job's completion handler runs.
        if (m_bReadingLoggerDataECU) {
            m_ecujob_readdata.CancelAsync();
            this.btnReadData.Enabled = false;
            this.btnReadDataReverse.Enabled = false;
            return ;
        }
		//// configuration modified, so ask for saving new configuration
        if (m_configfile.IsModified() 
                    && (m_configfile.GetNrOfChannels() > 0)) {
            // Unsaved edits are offered for saving only when the configuration has at least one
            // channel.
            this.PromptSaveConfig();
        }
        // Set before the GUI update; the completion handlers or the failure branch below clear it
        // again.
        this.m_bDataTransferECU = true;
        this.logDebugMsg("Start Reading Logger Data from ECU");
        this.txtStatusMsg.Text = strings.txtStatusReadLoggerData;
        this.txtStatusMsg.BackColor = System.Drawing.Color.Orange;
        this.UpdateGUIElements();
        // Busy-waits, pumping UI messages with DoEvents so the form stays responsive, until
        // neither the connection job nor the periodic job is busy.
        while ((this.m_ecujob_connection.IsBusy || this.m_ecujob_periodic.IsBusy)) {
            Application.DoEvents();
            System.Threading.Thread.Yield();
        }
        try {
            if (!(this.m_ecbclient.ConnectToCommServer())) {
                this.logDebugMsg("ERROR not able to connect to comm server");
                strProblem = strings.txtErrEFICommServer;
            }
            if ((string.IsNullOrEmpty(strProblem) 
                        && !(this.m_ecbclient.IsInterfaceConnected()))) {
                this.logDebugMsg("no EFI interface found! Please connect an EFI interface.");
                strProblem = strings.txtErrEFIInterface;
            }
            if (string.IsNullOrEmpty(strProblem)) {
                CEcbClient.LoggerAuthorisations_t logger_permissions = this.m_ecbclient.getInterfaceLoggerPermissions();
                // Only full permissions or the data download permission allow the download; any
                // other value stops here with a message that adds the contact text.
                if (((logger_permissions != CEcbClient.LoggerAuthorisations_t.ALL_PERMISSIONS) 
                            && (logger_permissions != CEcbClient.LoggerAuthorisations_t.DATADOWNLOAD_PERMISSION))) {
                    this.logDebugMsg(string.Format("EFI Interface does not have correct permissions to download data: {0}", logger_permissions));
                    strProblem = (strings.txtErrEFIInterPermissDownload 
                                + ("\n" + strings.txtErrContactSupplier));
                }
            }
            if (string.IsNullOrEmpty(strProblem)) {
                // Extended IDs use the 29-bit mask 0x1FFFFFFF and standard IDs the 11-bit mask
                // 0x7FF, both with the ECU-to-PC ID and the device bit rate.
                if (this.m_devicedatabase.isCANIDExtended()) {
                    this.m_ecbclient.SetExtCANSettings(this.m_devicedatabase.getCANIDEcuToPc(), 0x1FFFFFFF, this.m_devicedatabase.getDeviceBitRate());
                    this.logDebugMsg(string.Format("succesfully set ext CAN settings: CANID<0x{0:x8}>, MASK<0x1FFFFFFF>, bitrate<{1}bit/sec>", this.m_devicedatabase.getCANIDEcuToPc(), this.m_devicedatabase.getDeviceBitRate()));
                }
                else {
                    this.m_ecbclient.SetStdCANSettings(this.m_devicedatabase.getCANIDEcuToPc(), 0x7FF, this.m_devicedatabase.getDeviceBitRate());
                    this.logDebugMsg(string.Format("succesfully set std CAN settings: CANID<0x{0:x3}>, MASK<0x7FF>, bitrate<{1}bit/sec>", this.m_devicedatabase.getCANIDEcuToPc(), this.m_devicedatabase.getDeviceBitRate()));
                }
            }
            if (string.IsNullOrEmpty(strProblem)) {
                this.m_ecbclient.SetCANTransmissionInterval(0);
                this.logDebugMsg("set CAN interval to 0 msec");
            }
            if (string.IsNullOrEmpty(strProblem)) {
                // In static table mode each database value is an index into a table whose start
                // address is read from the ECU, and the real address is looked up there. Otherwise
                // the database values are the addresses themselves.
                if (this.m_devicedatabase.isStaticTableBased()) {
                    (uint Address, int NrOfRetries) res0 = this.m_ecbclient.GetStaticTableAddress(this.m_devicedatabase.getCANIDPcToEcu());
                    uint addrStaticTable = res0.Address;
                    int num_read_retries_1 = res0.NrOfRetries;
                    this.logDebugMsg((string.Format("ECU read static table start address: 0x{0:x8}", addrStaticTable) 
                                    + ((num_read_retries_1 > 0) 
                                    ? string.Format(" ({0} read retries)", num_read_retries_1)
                                    : "")));
                    // Table entries are read big-endian unless isMicrochipLittleEndian is true and
                    // isStaticTableAddrForcedBigEndian is false.
                    uint dbTableIndex = this.m_devicedatabase.getDataloggerAddrHeaderBegin();
                    (uint Value, byte Length, int NrOfRetries) res1 = this.m_ecbclient.GetStaticTableChannelInfo(this.m_devicedatabase.getCANIDPcToEcu(), addrStaticTable, dbTableIndex, (!(this.m_devicedatabase.isMicrochipLittleEndian()) 
                                    || this.m_devicedatabase.isStaticTableAddrForcedBigEndian()));
                    addrHeader = res1.Value;
                    var len1 = res1.Length;
                    int num_read_retries2 = res1.NrOfRetries;
                    this.logDebugMsg((string.Format("ECU static table read - start logger config header: 0x{0:x8} (table index: {1}) {2} bytes", addrHeader, dbTableIndex, len1) 
                                    + ((num_read_retries2 > 0) 
                                    ? string.Format(" ({0} read retries)", num_read_retries2)
                                    : "")));
                    dbTableIndex = this.m_devicedatabase.getDataloggerAddrSetupBegin();
                    (uint Value, byte Length, int NrOfRetries) res2 = this.m_ecbclient.GetStaticTableChannelInfo(this.m_devicedatabase.getCANIDPcToEcu(), addrStaticTable, dbTableIndex, (!(this.m_devicedatabase.isMicrochipLittleEndian()) 
                                    || this.m_devicedatabase.isStaticTableAddrForcedBigEndian()));
                    // Setup and channel info addresses go into static fields, which the read job
                    // arguments take below.
                    ECULogger.CMainForm.configsetup_address = res2.Value;
                    len1 = res2.Length;
                    int num_read_retries3 = res2.NrOfRetries;
                    this.logDebugMsg((string.Format("ECU static table read - start logger config setup: 0x{0:x8} (table index: {1}) {2} bytes", ECULogger.CMainForm.configsetup_address, dbTableIndex, len1) 
                                    + ((num_read_retries3 > 0) 
                                    ? string.Format(" ({0} read retries)", num_read_retries3)
                                    : "")));
                    dbTableIndex = this.m_devicedatabase.getDataloggerAddrChannelInfoBegin();
                    (uint Value, byte Length, int NrOfRetries) res3 = this.m_ecbclient.GetStaticTableChannelInfo(this.m_devicedatabase.getCANIDPcToEcu(), addrStaticTable, dbTableIndex, (!(this.m_devicedatabase.isMicrochipLittleEndian()) 
                                    || this.m_devicedatabase.isStaticTableAddrForcedBigEndian()));
                    ECULogger.CMainForm.channelinfo_address = res3.Value;
                    len1 = res3.Length;
                    int num_read_retries4 = res3.NrOfRetries;
                    this.logDebugMsg((string.Format("ECU static table read - start logger config channel info: 0x{0:x8} (table index: {1}) {2} bytes", ECULogger.CMainForm.channelinfo_address, dbTableIndex, len1) 
                                    + ((num_read_retries4 > 0) 
                                    ? string.Format(" ({0} read retries)", num_read_retries4)
                                    : "")));
                    // When the database has a channel info size entry, it is resolved to an
                    // address and a 16-bit size is read from the ECU there; without the entry the
                    // default computed above stays.
                    System.Nullable<uint> tmp_size = this.m_devicedatabase.getDataloggerAddrChannelInfoSize();
                    if (tmp_size.HasValue) {
                        dbTableIndex = tmp_size.Value;
                        (uint Value, byte Length, int NrOfRetries) res4 = this.m_ecbclient.GetStaticTableChannelInfo(this.m_devicedatabase.getCANIDPcToEcu(), addrStaticTable, dbTableIndex, (!(this.m_devicedatabase.isMicrochipLittleEndian()) 
                                        || this.m_devicedatabase.isStaticTableAddrForcedBigEndian()));
                        uint configchannelinfo_size_address = res4.Value;
                        len1 = res4.Length;
                        int num_read_retries5 = res4.NrOfRetries;
                        this.logDebugMsg((string.Format("ECU static table read - start logger config channel info size: 0x{0:x8} (table index: {1}) {2} bytes", configchannelinfo_size_address, dbTableIndex, len1) 
                                        + ((num_read_retries5 > 0) 
                                        ? string.Format(" ({0} read retries)", num_read_retries5)
                                        : "")));
                        (short Value, int NrOfRetries) res5 = this.m_ecbclient.readSHORTFromECU(this.m_devicedatabase.getCANIDPcToEcu(), configchannelinfo_size_address, !(this.m_devicedatabase.isMicrochipLittleEndian()));
                        sizeChannelInfo = res5.Value;
                        int num_read_retries6 = res5.NrOfRetries;
                        this.logDebugMsg((string.Format("ECU read short - logger config channel info size: {0}", sizeChannelInfo) 
                                        + ((num_read_retries6 > 0) 
                                        ? string.Format(" ({0} read retries)", num_read_retries6)
                                        : "")));
                        // A negative size read from the ECU is clamped to 0.
                        if ((sizeChannelInfo < 0)) {
                            sizeChannelInfo = 0;
                        }
                    }
                    else {
                        this.logDebugMsg(string.Format("no channel info size in database, taking default size: {0} bytes", sizeChannelInfo));
                    }
                    dbTableIndex = this.m_devicedatabase.getDataloggerAddrDataBegin();
                    (uint Value, byte Length, int NrOfRetries) res6 = this.m_ecbclient.GetStaticTableChannelInfo(this.m_devicedatabase.getCANIDPcToEcu(), addrStaticTable, dbTableIndex, (!(this.m_devicedatabase.isMicrochipLittleEndian()) 
                                    || this.m_devicedatabase.isStaticTableAddrForcedBigEndian()));
                    // The data start and end entries are the addresses of the pointers, whose
                    // values are read only after the logger has stopped.
                    ECULogger.CMainForm.datastart_address = res6.Value;
                    len1 = res6.Length;
                    int num_read_retries7 = res6.NrOfRetries;
                    dbTableIndex = this.m_devicedatabase.getDataloggerAddrDataEnd();
                    (uint Value, byte Length, int NrOfRetries) res7 = this.m_ecbclient.GetStaticTableChannelInfo(this.m_devicedatabase.getCANIDPcToEcu(), addrStaticTable, dbTableIndex, (!(this.m_devicedatabase.isMicrochipLittleEndian()) 
                                    || this.m_devicedatabase.isStaticTableAddrForcedBigEndian()));
                    ECULogger.CMainForm.dataend_address = res7.Value;
                    len1 = res7.Length;
                    int num_read_retries8 = res7.NrOfRetries;
                    dbTableIndex = this.m_devicedatabase.getDataloggerAddrLoggerStopCmd();
                    (uint Value, byte Length, int NrOfRetries) res8 = this.m_ecbclient.GetStaticTableChannelInfo(this.m_devicedatabase.getCANIDPcToEcu(), addrStaticTable, dbTableIndex, (!(this.m_devicedatabase.isMicrochipLittleEndian()) 
                                    || this.m_devicedatabase.isStaticTableAddrForcedBigEndian()));
                    // This address receives the stop request below and is reset after the download
                    // by the completion handler or the erase job.
                    ECULogger.CMainForm.stoplogger_address = res8.Value;
                    len1 = res8.Length;
                    int num_read_retries9 = res8.NrOfRetries;
                    this.logDebugMsg((string.Format("ECU static table read - stop logger cmd: 0x{0:x8} (table index: {1}) {2} bytes", ECULogger.CMainForm.stoplogger_address, dbTableIndex, len1) 
                                    + ((num_read_retries9 > 0) 
                                    ? string.Format(" ({0} read retries)", num_read_retries9)
                                    : "")));
                    dbTableIndex = this.m_devicedatabase.getDataloggerAddrLoggerRunState();
                    (uint Value, byte Length, int NrOfRetries) res9 = this.m_ecbclient.GetStaticTableChannelInfo(this.m_devicedatabase.getCANIDPcToEcu(), addrStaticTable, dbTableIndex, (!(this.m_devicedatabase.isMicrochipLittleEndian()) 
                                    || this.m_devicedatabase.isStaticTableAddrForcedBigEndian()));
                    ECULogger.CMainForm.runstate_address = res9.Value;
                    len1 = res9.Length;
                    int num_read_retries10 = res9.NrOfRetries;
                    this.logDebugMsg((string.Format("ECU static table read - run logger state: 0x{0:x8} (table index: {1}) {2} bytes", ECULogger.CMainForm.runstate_address, dbTableIndex, len1) 
                                    + ((num_read_retries10 > 0) 
                                    ? string.Format(" ({0} read retries)", num_read_retries10)
                                    : "")));
				} else {
                    // Direct mode skips the ECU table reads. Only the channel info size is still
                    // read from the ECU, and only when its address is given.
                    addrHeader = this.m_devicedatabase.getDataloggerAddrHeaderBegin();
                    ECULogger.CMainForm.configsetup_address = this.m_devicedatabase.getDataloggerAddrSetupBegin();
                    ECULogger.CMainForm.channelinfo_address = this.m_devicedatabase.getDataloggerAddrChannelInfoBegin();
                    System.Nullable<uint> tmp_size2 = this.m_devicedatabase.getDataloggerAddrChannelInfoSize();
                    if (tmp_size2.HasValue) {
                        uint configchannelinfo_size_address = tmp_size2.Value;
                        (short Value, int NrOfRetries) res10 = this.m_ecbclient.readSHORTFromECU(this.m_devicedatabase.getCANIDPcToEcu(), configchannelinfo_size_address, !(this.m_devicedatabase.isMicrochipLittleEndian()));
                        sizeChannelInfo = res10.Value;
                        int num_read_retries11 = res10.NrOfRetries;
                        this.logDebugMsg((string.Format("ECU read short - logger config channel info size: {0}", sizeChannelInfo) 
                                        + ((num_read_retries11 > 0) 
                                        ? string.Format(" ({0} read retries)", num_read_retries11)
                                        : "")));
                    }
                    ECULogger.CMainForm.datastart_address = this.m_devicedatabase.getDataloggerAddrDataBegin();
                    ECULogger.CMainForm.dataend_address = this.m_devicedatabase.getDataloggerAddrDataEnd();
                    ECULogger.CMainForm.stoplogger_address = this.m_devicedatabase.getDataloggerAddrLoggerStopCmd();
                    ECULogger.CMainForm.runstate_address = this.m_devicedatabase.getDataloggerAddrLoggerRunState();
                }
            }
            if (string.IsNullOrEmpty(strProblem)) {
                // Writes 1 to the stop logger address, then polls the run state byte until it
                // reads 0 or StopLoggerTimeOutMs passes. A timeout sets strProblem, so the comm
                // server is not locked and no download starts.
                int num_write_retries_1 = this.m_ecbclient.writeBYTEToECU(this.m_devicedatabase.getCANIDPcToEcu(), ECULogger.CMainForm.stoplogger_address, 1);
                this.logDebugMsg(("request to stop Logger" 
                                + ((num_write_retries_1 > 0) 
                                ? string.Format(" ({0} write retries)", num_write_retries_1)
                                : "")));
                System.Diagnostics.Stopwatch sw_logger_stop = new System.Diagnostics.Stopwatch();
                sw_logger_stop.Start();
                int num_read_retries1 = 0;
                byte byte_value = default(byte);
                bool timed_out = false;
                do  {
                    if ((sw_logger_stop.ElapsedMilliseconds > StopLoggerTimeOutMs)) {
                        this.logDebugMsg(string.Format("ERROR time out waiting on logger to stop: {0:0.00} sec", (sw_logger_stop.ElapsedMilliseconds / 1000f)));
                        strProblem = (strings.txtErrTimeOutLoggerStop + (": " 
                                    + string.Format("{0:0.00} sec", (sw_logger_stop.ElapsedMilliseconds / 1000f))));
                        timed_out = true;
                        break;
                    }
                    (byte Value, int NrOfRetries) res = this.m_ecbclient.readBYTEFromECU(this.m_devicedatabase.getCANIDPcToEcu(), ECULogger.CMainForm.runstate_address);
                    byte_value = res.Value;
                    int num_read_retries2 = res.NrOfRetries;
                    // Logs the highest retry count of any single poll, not a total.
                    if ((num_read_retries1 < num_read_retries2)) {
                        num_read_retries1 = num_read_retries2;
                    }
                }
                while ((byte_value != 0));
                if (!timed_out) {
                    this.logDebugMsg((string.Format("logger stopped after {0:0.00} sec", ((float)(sw_logger_stop.ElapsedMilliseconds) / 1000d)) 
                                    + ((num_read_retries1 > 0) 
                                    ? string.Format(" ({0} read retries)", num_read_retries1)
                                    : "")));
                }
                sw_logger_stop.Stop();
            }
            if (string.IsNullOrEmpty(strProblem)) {
                // Locked only after the logger has stopped; afterwards either the worker's end or
                // the failure branch below unlocks it.
                this.m_ecbclient.lockCommServer();
                this.logDebugMsg("locked comm server successfully");
            }
            if (string.IsNullOrEmpty(strProblem)) {
                (uint Value, int NrOfRetries) res11 = this.m_ecbclient.readUINTFromECU(this.m_devicedatabase.getCANIDPcToEcu(), ECULogger.CMainForm.datastart_address, !(this.m_devicedatabase.isMicrochipLittleEndian()));
                // Both pointers are read big-endian unless isMicrochipLittleEndian is true.
                uint data_start = res11.Value;
                int num_read_retries12 = res11.NrOfRetries;
                this.logDebugMsg((string.Format("ECU read uint - logged data start address: 0x{0:x8}", data_start) 
                                + ((num_read_retries12 > 0) 
                                ? string.Format(" ({0} read retries)", num_read_retries12)
                                : "")));
                (uint Value, int NrOfRetries) res12 = this.m_ecbclient.readUINTFromECU(this.m_devicedatabase.getCANIDPcToEcu(), ECULogger.CMainForm.dataend_address, !(this.m_devicedatabase.isMicrochipLittleEndian()));
                uint data_end = res12.Value;
                num_read_retries12 = res12.NrOfRetries;
                this.logDebugMsg((string.Format("ECU read uint - logged data stop address: 0x{0:x8}", data_end) 
                                + ((num_read_retries12 > 0) 
                                ? string.Format(" ({0} read retries)", num_read_retries12)
                                : "")));
                // A start pointer of 0 is replaced by 1048576 (0x00100000) before the size is
                // worked out.
                if ((data_start == 0)) {
                    data_start = 1048576;
                    this.logDebugMsg(string.Format("WARNING - corrected start address (0x00000000 is unconfigured) to: 0x{0:x8}", data_start));
                }
                addrLoggedData = data_start;
                // Size is end minus start when end lies above start, else 0; start 0x00100000 and
                // end 0x00180000 give 524288 bytes.
                if ((data_end > data_start)) {
                    sizeLoggedData = ((int)(data_end) - ((int)(data_start)));
                }
                else {
                    sizeLoggedData = 0;
                }
                // The cap comes from the database memory size, or is 67108864 bytes without a
                // database.
                if ((m_devicedatabase != null)) {
                    sizeDataBuffer = ((uint)(this.m_devicedatabase.getDataloggerMemorySize()));
                }
                else {
                    sizeDataBuffer = 67108864;
                }
                // A size over the cap is cut to the cap and still downloaded; a size of 0 is an
                // error, and no job starts.
                if ((sizeLoggedData > sizeDataBuffer)) {
                    this.logDebugMsg(string.Format("WARNING - datalog pointers corrupt: start 0x{0:x8}, end 0x{1:x8}, size {2} bytes (corrected size to: {3} bytes)", data_start, data_end, sizeLoggedData, sizeDataBuffer));
                    sizeLoggedData = ((int)(sizeDataBuffer));
                }
                else {
                    if ((sizeLoggedData == 0)) {
                        this.logDebugMsg(string.Format("ERROR - no data: start 0x{0:x8}, end 0x{1:x8}, size {2} bytes", data_start, data_end, sizeLoggedData));
                        strProblem = strings.txtErrNoDataStored;
                    }
                    else {
                        this.logDebugMsg(string.Format("successfully prepared data read for address 0x{0:x8} of {1} bytes", addrLoggedData, sizeLoggedData));
                    }
                }
            }
        }
        catch (System.ApplicationException ae) {
            this.logDebugMsg(ae.Message);
            strProblem = ae.Message;
        }
        if (string.IsNullOrEmpty(strProblem)) {
            this.m_bReadingLoggerDataECU = true;
            this.m_loggeddata_reversed = reverse;
            // The button that started the read shows Cancel; the completed handler restores both
            // captions.
            if (this.m_loggeddata_reversed) {
                this.btnReadDataReverse.Text = "Cancel";
            }
            else {
                this.btnReadData.Text = "Cancel";
            }
            this.UpdateGUIElements();
            ECULogger.CMainForm.argEcuJobReadData  arg = new ECULogger.CMainForm.argEcuJobReadData();
            arg.addrHeader = addrHeader;
            arg.addrSetup = ECULogger.CMainForm.configsetup_address;
            arg.maxChannels = max_channels;
            arg.addrChannelInfo = ECULogger.CMainForm.channelinfo_address;
            // The data job's channel info buffer is two bytes larger than the size found above,
            // the same two extra bytes the read config job adds to its own argument.
            arg.sizeChannelInfo = (sizeChannelInfo + 2);
            arg.addrLoggedData = addrLoggedData;
            arg.sizeLoggedData = sizeLoggedData;
            arg.sizeDataBuffer = sizeDataBuffer;
            arg.addrStopLoggerCmd = ECULogger.CMainForm.stoplogger_address;
            arg.readreverse = reverse;
            // From here the worker uses the ECU link and releases the comm server lock when it
            // ends.
            this.m_ecujob_readdata.RunWorkerAsync(arg);
        }
        else {
            // Unlock is attempted even when the failure came before the lock; its exceptions are
            // only logged, since strProblem already holds the message shown.
            try {
                this.m_ecbclient.unlockCommServer();
                this.logDebugMsg("released comm server successfully");
            }
            catch (System.ApplicationException ae) {
                this.logDebugMsg(ae.Message);
            }
            this.txtStatusMsg.Text = strings.txtStatusReadLoggerDataErr;
            this.txtStatusMsg.BackColor = System.Drawing.Color.IndianRed;
            System.Windows.Forms.MessageBox.Show(this, strProblem, strings.txtError, MessageBoxButtons.OK, MessageBoxIcon.Hand);
			this.m_ecustate = ECULogger.CMainForm.ecustate_t.REFRESH_NEEDED;
			this.m_bDataTransferECU = false;
        }
    }
    
    /// <summary>
    /// Read config worker: reads the header, setup and channel info blocks in chunks into separate
    /// buffers, parses them into a new m_ecuconfigfile, and returns the first configuration or
    /// transfer error. Unlike the data job it has no cancel checks and reads no laps block. It
    /// always tries to release the comm server at the end.
    /// </summary>
    private void ecuJobReadConfig_DoWork(object sender, DoWorkEventArgs e) {
        int max_channels = ((database_maxchannels > 0) 
                    ? database_maxchannels : CECUConfiguration.ECUCONFIG_MAX_CHANNELS);
        string strProblem = string.Empty;
        int num_retries = default(int);
        int offset = default(int);
        int num_blocks = default(int);
        int old_progress = 0;
        ECULogger.CMainForm.argEcuJobReadConfig  arg = ((ECULogger.CMainForm.argEcuJobReadConfig)(e.Argument));
        int configsetup_size = (CECUConfiguration.ECUCONFIG_SETUP_SIZE 
                    + (arg.maxChannels * 2));
        try {
            // Chunks are clamped to 20 through 1000 bytes, a lower cap than the 1024 of the data
            // job.
            int max_read_block_size = ((this.m_devicedatabase.getDataloggerDownloadBlockSize() > 1000) 
                        ? 1000 : ((this.m_devicedatabase.getDataloggerDownloadBlockSize() < 20) 
                        ? 20 : this.m_devicedatabase.getDataloggerDownloadBlockSize()));
            byte[] configheader_readdata = new byte[CECUConfiguration.ECUCONFIG_HEADER_SIZE];
            byte[] configsetup_readdata = new byte[configsetup_size];
            // The channel info buffer is arg.sizeChannelInfo plus two bytes, and the progress
            // total includes those two bytes.
            byte[] configchannelinfo_readdata = new byte[(arg.sizeChannelInfo + 2)];
            int curr_totalread = 0;
            int total_totalread = (CECUConfiguration.ECUCONFIG_HEADER_SIZE 
                        + (configsetup_size 
                        + (arg.sizeChannelInfo + 2)));
            // offset restarts at 0 for each block, while curr_totalread runs across all three, so
            // progress climbs steadily to 100.
            offset = 0;
            num_blocks = ((CECUConfiguration.ECUCONFIG_HEADER_SIZE > max_read_block_size) 
                        ? max_read_block_size : CECUConfiguration.ECUCONFIG_HEADER_SIZE);
            while ((offset < CECUConfiguration.ECUCONFIG_HEADER_SIZE)) {
                num_retries = this.m_ecbclient.readECUMemory(this.m_devicedatabase.getCANIDPcToEcu(), ref configheader_readdata, offset, arg.addrHeader, num_blocks);
                curr_totalread = (curr_totalread + num_blocks);
                offset = (offset + num_blocks);
                num_blocks = (((CECUConfiguration.ECUCONFIG_HEADER_SIZE - offset)
                            > max_read_block_size) 
                            ? max_read_block_size : (CECUConfiguration.ECUCONFIG_HEADER_SIZE - offset));
                int progress = (curr_totalread * 100 / total_totalread);
                if ((progress != old_progress)) {
                    old_progress = progress;
                    this.m_ecujob_readconfig.ReportProgress(old_progress);
                }
                this.logDebugMsg((string.Format("read {0}/{1} bytes ({2}%) from ECU mem addr 0x{3:x8}", offset, CECUConfiguration.ECUCONFIG_HEADER_SIZE, progress, arg.addrHeader) 
                                + ((num_retries > 0) 
                                ? string.Format(" ({0} retries)", num_retries)
                                : "")));
            }
            offset = 0;
            num_blocks = ((configsetup_size > max_read_block_size) 
                        ? max_read_block_size : configsetup_size);
            // For example a 1500-byte setup block with 1000-byte chunks is read as 1000 then 500
            // bytes at offsets 0 and 1000.
            while ((offset < configsetup_size)) {
                num_retries = this.m_ecbclient.readECUMemory(this.m_devicedatabase.getCANIDPcToEcu(), ref configsetup_readdata, offset, arg.addrSetup, num_blocks);
                curr_totalread = (curr_totalread + num_blocks);
                offset = (offset + num_blocks);
                num_blocks = (((configsetup_size - offset)
                            > max_read_block_size) 
                            ? max_read_block_size : (configsetup_size - offset));
                int progress = (curr_totalread * 100 / total_totalread);
                if ((progress != old_progress)) {
                    old_progress = progress;
                    this.m_ecujob_readconfig.ReportProgress(old_progress);
                }
                this.logDebugMsg((string.Format("read {0}/{1} bytes ({2}%) from ECU mem addr 0x{3:x8}", offset, configsetup_size, progress, arg.addrSetup) 
                                + ((num_retries > 0) 
                                ? string.Format(" ({0} retries)", num_retries)
                                : "")));
            }
            offset = 0;
            num_blocks = ((arg.sizeChannelInfo + 2) > max_read_block_size) 
                        ? max_read_block_size : (arg.sizeChannelInfo + 2);
            while ((offset < (arg.sizeChannelInfo + 2))) {
                num_retries = this.m_ecbclient.readECUMemory(this.m_devicedatabase.getCANIDPcToEcu(), ref configchannelinfo_readdata, offset, arg.addrChannelInfo, num_blocks);
                curr_totalread = (curr_totalread + num_blocks);
                offset = (offset + num_blocks);
                num_blocks = (((arg.sizeChannelInfo + 2) - offset)
                            > max_read_block_size) 
                            ? max_read_block_size : ((arg.sizeChannelInfo + 2) - offset);
                int progress = (curr_totalread * 100 / total_totalread);
                if ((progress != old_progress)) {
                    old_progress = progress;
                    this.m_ecujob_readconfig.ReportProgress(old_progress);
                }
                this.logDebugMsg((string.Format("read {0}/{1} bytes ({2}%) from ECU mem addr 0x{3:x8}", offset, (arg.sizeChannelInfo + 2), progress, arg.addrChannelInfo) 
                                + ((num_retries > 0) 
                                ? string.Format(" ({0} retries)", num_retries)
                                : "")));
            }
            this.m_ecuconfigfile = new CECUConfiguration(this.m_tempfile, this.encoding);
            this.m_ecuconfigfile.LoadECUConfigHeader(configheader_readdata);
            this.m_ecuconfigfile.LoadECUConfigSetup(configsetup_readdata, max_channels);
            this.m_ecuconfigfile.LoadECUConfigChannelInfo(configchannelinfo_readdata, max_channels);
            if ((System.Linq.Enumerable.Count(this.m_ecuconfigfile.GetConfigurationErrors()) == 0)) {
                this.logDebugMsg(("successfully loaded configuration from ECU: " 
                                + this.m_ecuconfigfile.GetFirmwareName()));
            }
            else {
                this.logDebugMsg("ERROR loading configuration from ECU:");
                foreach (string strErr in this.m_ecuconfigfile.GetConfigurationErrors()) {
                    this.logDebugMsg(("    " 
                                    + strErr));
                }
                // Only the first error becomes the result; all of them are logged above.
                strProblem = this.m_ecuconfigfile.GetConfigurationErrors()[0];
            }
        }
        catch (System.ApplicationException ae) {
            this.logDebugMsg(ae.Message);
            strProblem = ae.Message;
        }
        // Runs after success or failure; its error is kept only if nothing failed before.
        try {
            this.m_ecbclient.unlockCommServer();
            this.logDebugMsg("released comm server successfully");
        }
        catch (System.ApplicationException ae) {
            this.logDebugMsg(ae.Message);
            if (string.IsNullOrEmpty(strProblem)) {
                strProblem = ae.Message;
            }
        }
        if (string.IsNullOrEmpty(strProblem)) {
            e.Result = null;
        }
        else {
            e.Result = strProblem;
        }
    }
    
    /// <summary>
    /// Write config worker: writes the setup and channel info images from m_ecuconfigfile in
    /// acknowledged 4-byte chunks. It then releases the comm server, sets the CAN interval to 0
    /// and, only after a complete write, asks the logger to clear its data. Each cleanup step keeps
    /// the first error text.
    /// </summary>
    private void ecuJobWriteConfig_DoWork(object sender, DoWorkEventArgs e) {
        string strProblem = string.Empty;
        int progress = default(int);
        int old_progress = 0;
        int num_writeretries = default(int);
        int offset = default(int);
        int num_readbackretries;
        int num_blocks = default(int);
        int num_ackretries;
        bool write_ok = false;
        ECULogger.CMainForm.argEcuJobWriteConfig  arg = ((ECULogger.CMainForm.argEcuJobWriteConfig)(e.Argument));
        // Real-time data is reset and the static frame size and frame time are set to -1 before
        // anything is written.
        this.m_ecuconfigfile.resetRealTimeData();
        ECULogger.CMainForm.logger_framesize = -1;
        ECULogger.CMainForm.logger_frametime = -1;
        try {
            // writeECUMemoryAck returns separate write, readback and ack retry counts for each
            // chunk; a 10-byte image is written as 4, 4 and 2 bytes.
            int max_ack_block_size = 4;
            byte[] configsetup_writedata = this.m_ecuconfigfile.SaveECUConfigSetup(arg.maxChannels);
            byte[] configchannelinfo_writedata = this.m_ecuconfigfile.SaveECUConfigChannelInfo(arg.sizeChannelInfo, arg.maxChannels);
            int curr_totalwritten = 0;
            // Progress spans both images, so the last channel info chunk reports 100.
            int total_totalwritten = (configsetup_writedata.Length + configchannelinfo_writedata.Length);
            offset = 0;
            num_blocks = ((configsetup_writedata.Length > max_ack_block_size) 
                        ? max_ack_block_size : configsetup_writedata.Length);
            while ((offset < configsetup_writedata.Length)) {
                (int NrOfWriteRetries, int NrOfReadbackRetries, int NrOfAckRetries) res1 = this.m_ecbclient.writeECUMemoryAck(this.m_devicedatabase.getCANIDPcToEcu(), ref configsetup_writedata, offset, arg.addrSetup, num_blocks);
                num_writeretries = res1.NrOfWriteRetries;
                num_readbackretries = res1.NrOfReadbackRetries;
                num_ackretries = res1.NrOfAckRetries;
                curr_totalwritten = (curr_totalwritten + num_blocks);
                offset = (offset + num_blocks);
                num_blocks = (((configsetup_writedata.Length - offset)
                            > max_ack_block_size) 
                            ? max_ack_block_size : (configsetup_writedata.Length - offset));
                progress = (curr_totalwritten * 100 / total_totalwritten);
                if ((progress != old_progress)) {
                    old_progress = progress;
                    this.m_ecujob_writeconfig.ReportProgress(old_progress);
                }
                this.logDebugMsg((string.Format("written {0}/{1} bytes ({2}%) to ECU mem addr 0x{3:x8}", offset, configsetup_writedata.Length, progress, arg.addrSetup) 
                                + (((num_writeretries > 0) 
                                ? string.Format(" ({0} write retries)", num_writeretries)
                                : "") 
                                + (((num_readbackretries > 0) 
                                ? string.Format(" ({0} readback retries)", num_readbackretries)
                                : "") + ((num_ackretries > 0) 
                                ? string.Format(" ({0} ack retries)", num_ackretries)
                                : "")))));
            }
            offset = 0;
            num_blocks = ((configchannelinfo_writedata.Length > max_ack_block_size) 
                        ? max_ack_block_size : configchannelinfo_writedata.Length);
            while ((offset < configchannelinfo_writedata.Length)) {
                (int NrOfWriteRetries, int NrOfReadbackRetries, int NrOfAckRetries) res2 = this.m_ecbclient.writeECUMemoryAck(this.m_devicedatabase.getCANIDPcToEcu(), ref configchannelinfo_writedata, offset, arg.addrChannelInfo, num_blocks);
                num_writeretries = res2.NrOfWriteRetries;
                num_readbackretries = res2.NrOfReadbackRetries;
                num_ackretries = res2.NrOfAckRetries;
                curr_totalwritten = (curr_totalwritten + num_blocks);
                offset = (offset + num_blocks);
                num_blocks = (((configchannelinfo_writedata.Length - offset)
                            > max_ack_block_size) 
                            ? max_ack_block_size : (configchannelinfo_writedata.Length - offset));
                progress = (curr_totalwritten * 100 / total_totalwritten);
                if ((progress != old_progress)) {
                    old_progress = progress;
                    this.m_ecujob_writeconfig.ReportProgress(old_progress);
                }
                this.logDebugMsg((string.Format("written {0}/{1} bytes ({2}%) to ECU mem addr 0x{3:x8}", offset, configchannelinfo_writedata.Length, progress, arg.addrChannelInfo) 
                                + (((num_writeretries > 0) 
                                ? string.Format(" ({0} write retries)", num_writeretries)
                                : "") 
                                + (((num_readbackretries > 0) 
                                ? string.Format(" ({0} readback retries)", num_readbackretries)
                                : "") + ((num_ackretries > 0) 
                                ? string.Format(" ({0} ack retries)", num_ackretries)
                                : "")))));
            }
            // Set only when both images were written without an exception; it gates the clear
            // request below.
            write_ok = true;
        }
        catch (System.ApplicationException ae) {
            this.logDebugMsg(ae.Message);
            strProblem = ae.Message;
        }
        try {
            this.m_ecbclient.unlockCommServer();
            this.logDebugMsg("released comm server successfully");
        }
        catch (System.ApplicationException ae) {
            this.logDebugMsg(ae.Message);
            if (string.IsNullOrEmpty(strProblem)) {
                strProblem = ae.Message;
            }
        }
        // Runs even after a failed write; a failure here sets strProblem only while it is still
        // empty.
        try {
            this.m_ecbclient.SetCANTransmissionInterval(0);
            this.logDebugMsg("set CAN interval to 0 msec");
        }
        catch (System.ApplicationException ae) {
            this.logDebugMsg(ae.Message);
            if (string.IsNullOrEmpty(strProblem)) {
                strProblem = ae.Message;
            }
        }
        try {
            if (write_ok) {
                // The clear command is sent for every ECU type; only the wait for the logger's
                // answer depends on the type.
                int num_write_retries = this.m_ecbclient.writeBYTEToECU(this.m_devicedatabase.getCANIDPcToEcu(), arg.addrClearLoggerCmd, (byte)dataproc_actions.DATAPROC_CLEARLOGGER_START);
                this.logDebugMsg(("request to clear Logger data" 
                                + ((num_write_retries > 0) 
                                ? string.Format(" ({0} write retries)", num_write_retries)
                                : "")));
                // euro4 and unknown ECU types are not polled. All other types report progress 200,
                // which the write progress handler shows as the preparation message, and then wait
                // for the clear address to read 2.
                if (!(((device_ecutype == ecutype_t.euro4) 
                            || (device_ecutype == ecutype_t.unknown)))) {
                    this.m_ecujob_writeconfig.ReportProgress(200);
                    System.Diagnostics.Stopwatch sw_logger_clear = new System.Diagnostics.Stopwatch();
                    sw_logger_clear.Start();
                    int num_read_retries = 0;
                    sw_logger_clear.Start();
                    byte byte_value = default(byte);
                    bool aborted = false;
                    do  {
                        // The timeout is the database clear timeout in milliseconds; a cancel sets
                        // e.Cancel and strProblem and leaves the loop before the next read.
                        if ((sw_logger_clear.ElapsedMilliseconds > this.m_devicedatabase.getDataloggerClearTimeout())) {
                            this.logDebugMsg(string.Format("ERROR time out waiting on logger to prepare clearing data: {0:0.00} sec", (sw_logger_clear.ElapsedMilliseconds / 1000f)));
                            strProblem = (strings.txtErrTimeOutLoggerClear + (": " 
                                        + string.Format("{0:0.00} sec", (sw_logger_clear.ElapsedMilliseconds / 1000f))));
                            aborted = true;
                            break;
                        }
                        if (this.m_ecujob_writeconfig.CancellationPending) {
                            strProblem = strings.txtErrAbortLoggerClear;
                            e.Cancel = true;
                            aborted = true;
                            break;
                        }
                        (byte Value, int NrOfRetries) res3 = this.m_ecbclient.readBYTEFromECU(this.m_devicedatabase.getCANIDPcToEcu(), arg.addrClearLoggerCmd);
                        byte_value = res3.Value;
                        int num_read_retries_curr = res3.NrOfRetries;
                        if ((num_read_retries < num_read_retries_curr)) {
                            num_read_retries = num_read_retries_curr;
                        }
                    }
                    while ((byte_value != 2));
                    if (!aborted) {
                        this.logDebugMsg((string.Format("logger prepared clearing logger data after {0:0.00} sec", ((float)(sw_logger_clear.ElapsedMilliseconds) / 1000d)) 
                                        + ((num_read_retries > 0) 
                                        ? string.Format(" ({0} read retries)", num_read_retries)
                                        : "")));
                    }
                    sw_logger_clear.Stop();
                }
            }
        }
        catch (System.ApplicationException ae) {
            // An exception during the clear step overwrites any earlier strProblem, unlike the
            // cleanup steps above.
            this.logDebugMsg(ae.Message);
            strProblem = ae.Message;
        }
        if (string.IsNullOrEmpty(strProblem)) {
            e.Result = null;
        }
        else {
            e.Result = strProblem;
		}
    }
}
}
