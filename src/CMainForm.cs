/*
 * Builds and drives the main window of a Windows Forms ECU logging tool. The constructor opens a
 * timestamped text log in the temp folder and passes that writer to the user settings, logger
 * configuration and ECU configuration objects, so every message lands in one file. It picks the UI
 * culture from the saved language before the form is built, then wires seven BackgroundWorkers for
 * ECU connection, periodic polling, config read and write, data read, memory erase and export. It
 * starts a 100 ms UI timer and reloads the most recently used device database. Static fields hold
 * the database's CAN settings, memory layout, logger addresses and the last ECU status values.
 */
namespace ECULogger;

using System;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;

public partial class CMainForm : Form
{
    /// <summary>
    /// Starts null and is only set outside the constructor; the shown code never dereferences it.
    /// </summary>
    private CEcbClient m_ecbclient;
    private CDeviceXML m_devicedatabase;
    private CConfigurationFile m_configfile;
    private CECUConfiguration m_ecuconfigfile;
    private UserSettings m_usersettings;

    private BackgroundWorker m_ecujob_connection;
    private BackgroundWorker m_ecujob_periodic;
    private BackgroundWorker m_ecujob_readdata;
    private BackgroundWorker m_ecujob_writeconfig;
    private BackgroundWorker m_ecujob_readconfig;
    private BackgroundWorker m_ecujob_erasemem;
    private BackgroundWorker m_exportjob_create;

    /// <summary>
    /// Starts at REFRESH_NEEDED; the 100 ms timer and the worker callbacks are the places that can
    /// move it on.
    /// </summary>
    private ecustate_t m_ecustate;
    /// <summary>
    /// Raised while the config channel list is being filled from code (see the constructor around
    /// LoadConfigChannels), so that filling can be told apart from user edits.
    /// </summary>
    private bool m_bUpdatingConfigFile;
    private bool m_bUpdatingDeviceDatabase;
    /// <summary>
    /// Both transfer flags start false in the constructor.
    /// </summary>
    private bool m_bDataTransferECU;
    private bool m_bReadingLoggerDataECU;

    // logger page data parsing
    private int m_loggeddata_start;
    /// <summary>
    /// Together with the start index and the reverse flag, these describe how the downloaded byte
    /// buffer is laid out.
    /// </summary>
    private int m_loggeddata_end;
    private bool m_loggeddata_reversed;
    private DateTime m_loggeddata_datetime;
    /// <summary>
    /// Starts as an empty array, not null, so its Length is 0 before any download.
    /// </summary>
    private byte[] m_loggeddata = [];
    private dataexport_t m_loggeddata_export;

    /// <summary>
    /// Code page 1252, shared with CECUConfiguration so text from the ECU is decoded the same way
    /// in both places.
    /// </summary>
    private Encoding encoding;

    /// <summary>
    /// The cache array and first-item index are kept together; the index is the list position of
    /// the cache's first entry.
    /// </summary>
    private ListViewItem[] databaseCache;
    private int databaseFirstItem;
    private DateTime m_lastModifiedDatabase;

    /// <summary>
    /// All three wildcard parts start null, which means no wildcard split is active.
    /// </summary>
    private string wildcard_startstr;
    private string wildcard_middlestr;
    private string wildcard_endstr;

    /// <summary>
    /// The single log writer; logMsg and logDebugMsg both write to it, and the settings and
    /// configuration objects receive it in the constructor.
    /// </summary>
    private StreamWriter m_tempfile;

    /// <summary>
    /// Collapse state for the offset-correctable channel section and the database section.
    /// </summary>
    protected bool mCollapsedOffsetCorrChannels;
    protected bool mCollapsedDatabase;

    /// <summary>
    /// Appears in both the window title and the log file name.
    /// </summary>
    protected const string TOOLVERSION = "5.2";
    /// <summary>
    /// 2000 ms, that is 2 seconds, held as long.
    /// </summary>
    private const long StopLoggerTimeOutMs = 2000L;

    /// <summary>
    /// Starts at 1:1 and is overwritten by ScaleControl whenever the form is scaled for DPI.
    /// </summary>
    private SizeF mCurrentScaling = new(1.0f, 1.0f);

    private IContainer components;
    private Button btnDeviceDatabase;
    private Button btnReadECUConfig;
    private ListView lstViewChannels;
    private RadioButton btnRadioFiltered;
    private RadioButton btnRadioAll;
    private ColumnHeader ColName;
    private ColumnHeader ColName2;
    private ColumnHeader ColName3;
    private ColumnHeader ColUnit;
    private ColumnHeader ColUnit2;
    private ColumnHeader ColUnit3;
    private ColumnHeader ColMaxSpeed;
    private ColumnHeader ColSelSpeed1;
    private ColumnHeader ColSelSpeed2;
    private ColumnHeader ColDescription;
    private ColumnHeader ColDescription2;
    private ColumnHeader ColDescription3;
    private ColumnHeader ColLink1;
    private ColumnHeader ColLink2;
    private RadioButton btnRadioOffsetCorrectable;
    private ListView lstViewSelectedChannels;
    private ListView lstViewOffsetCorrChannels;
    private Button btnAddChannel;
    private Button btnRemoveChannel;
    private Button btnRemoveOffsetCorrectable;
    private Button btnSelectOffsetCorrectable;
    private Button btnDeselectOffsetCorrectable;
    private Button btnWriteECUConfig;
    private Button btnLoadConfigFile;
    private ComboBox cmbLoggerConfigFile;
    private ComboBox cmbTriggerMode;
    private ComboBox cmbTriggerChannel;
    private TextBox edtTriggerThresLow;
    private TextBox edtTriggerThresHigh;
    private Button btnSaveConfigFile;
    private Label labelTriggerChannel;
    private Label labelTriggerMode;
    private ComboBox cmbDeviceDatabase;
    private TextBox edtSearchChannel;
    private TextBox edtStopLoggerDelay;
    private Label labelLoggerDelay;
    private Label labelSearchChannel;
    private Label txtTitleOffsetCorrChannels;
    private Button btnNewConfigFile;
    private Button btnReadData;
    private ColumnHeader ColValue3;
    private Label txtStatusMsg;
    private Button btnCollapseOffsetCorrChannels;
    private Label labelLoggerActivation;
    private Label label6;
    private Label labelChannelNotes;
    private Label labelMaxTimeCapture;
    private Label txt1HzChCnt;
    private Label txt3HzChCnt;
    private Label txt6HzChCnt;
    private Label txt12HzChCnt;
    private Label txt25HzChCnt;
    private Label txt50HzChCnt;
    private Label txt100HzChCnt;
    private Label txt200HzChCnt;
    private Label txtMaxTimeCapture;
    private Label txtTotalChannelCnt;
    private Label labelTotalChannelCnt;
    private Label txtChannelNotes;
    private Label txtUnitThresholdLow;
    private Label txtUnitThresholdHigh;
    private Label labelTriggerLevelLow;
    private Label labelTriggerLevelHigh;
    private Button btnGoToLogFolder;
    private Button btnGoToDumpFolder;
    private Button btnReadDataReverse;
    private Label labelDownloadDataRev;
    private Label labelDownloadData;
    private Label labelReadConfig;
    private Label labelWriteConfig;
    private TableLayoutPanel layoutMainScreen;
    private TableLayoutPanel tableLayoutPanel2;
    private Button btnCollapseDatabase;
    private GroupBox groupDeviceDatabase;
    private TableLayoutPanel tableLayoutPanel1;
    private TableLayoutPanel tableLayoutPanel3;
    private TableLayoutPanel tableLayoutPanel4;
    private TableLayoutPanel tableLayoutPanel6;
    private TableLayoutPanel tableLayoutPanel7;
    private TableLayoutPanel layoutDatabaseFiltering;
    private GroupBox groupLoggerConfig;
    private TableLayoutPanel layoutLoggerConfig;
    private TableLayoutPanel tableLayoutPanel9;
    private TableLayoutPanel tableLayoutPanel10;
    private TableLayoutPanel tableLayoutPanel11;
    private TableLayoutPanel tableLayoutPanel12;
    private TableLayoutPanel tableLayoutPanel13;
    private TableLayoutPanel tableLayoutPanel14;
    private TableLayoutPanel tableLayoutPanel15;
    private TableLayoutPanel tableLayoutPanel16;
    private TableLayoutPanel tableLayoutPanel17;
    private TableLayoutPanel tableLayoutPanel18;
    private TableLayoutPanel tableLayoutPanel19;
    private TableLayoutPanel tableLayoutPanel20;
    private TableLayoutPanel tableLayoutPanel21;
    private TableLayoutPanel tableLayoutPanel22;
    private TableLayoutPanel tableLayoutPanel23;
    private TableLayoutPanel tableLayoutPanel5;
    private Label txtEcuTypeVerification;
    private Label txtDatabaseEcuType;
    private Label txtDeviceEcuType;

    public CMainForm() : base()
    {
        // Windows-1252 single-byte code page; each byte maps to exactly one character.
        encoding = Encoding.GetEncoding(1252);

        DateTime dtinfo = DateTime.Now;
        // Produces a name like ECULogger_v5.2_YYYYMMDD_HHMMSS.txt in the user's temp folder. Hour
        // is 0 to 23 and resolution is one second, so two starts within the same second reuse one
        // name.
        string fpath = Path.Combine(Path.GetTempPath(), $"ECULogger_v{TOOLVERSION}_{dtinfo.Year:0000}{dtinfo.Month:00}{dtinfo.Day:00}_{dtinfo.Hour:00}{dtinfo.Minute:00}{dtinfo.Second:00}.txt");
        // With append false, an existing file of that name is truncated rather than extended.
        m_tempfile = new StreamWriter(fpath, false); // don't append..

        // The log file is open here, before any other object is created, so settings loading can
        // already write to it.
        logDebugMsg($"\n    ECULogger Started    \n");

        // The settings object receives the log writer and is read next for the language, so it
        // must exist before the culture is chosen.
        m_usersettings = new UserSettings(m_tempfile);

        // Any saved language other than Italian falls back to en-US.
        if (m_usersettings.getLanguage() == LANGUAGE_ITALIAN)
            Thread.CurrentThread.CurrentUICulture = new CultureInfo("it-IT");
        else
            Thread.CurrentThread.CurrentUICulture = new CultureInfo("en-US");

        // The UI culture is set above, before this call, so designer resources and the strings
        // class resolve in the chosen language.
        InitializeComponent();

        Text = $"ECU Logger v{TOOLVERSION}";

        // Runtime state is reset here. The device database is loaded only further down, after the
        // workers and timer exist.
        m_ecbclient = null;
        m_bUpdatingConfigFile = false;
        m_bUpdatingDeviceDatabase = false;
        m_bDataTransferECU = false;
        m_bReadingLoggerDataECU = false;
        m_devicedatabase = null;
        m_configfile = new CConfigurationFile(m_tempfile);
        m_ecuconfigfile = new CECUConfiguration(m_tempfile, encoding);
        m_ecustate = ecustate_t.REFRESH_NEEDED;

        // Collapse sections
        mCollapsedOffsetCorrChannels = false;
        // The flag is set first, so the click handler runs against a known starting state before
        // the window is shown.
        btnOnClickCollapseOffsetChannels(this, EventArgs.Empty);
        mCollapsedDatabase = false;

        // Wildcard default
        wildcard_startstr = null;
        wildcard_middlestr = null;
        wildcard_endstr = null;

        // The connection, periodic and erase workers neither report progress nor support
        // cancellation. On them ReportProgress and CancelAsync throw InvalidOperationException.
        m_ecujob_connection = new BackgroundWorker();
        m_ecujob_connection.DoWork += new DoWorkEventHandler(ecuJobConnection_DoWork);
        m_ecujob_connection.RunWorkerCompleted += new RunWorkerCompletedEventHandler(ecuJobConnection_RunWorkerCompleted);

        m_ecujob_periodic = new BackgroundWorker();
        m_ecujob_periodic.DoWork += new DoWorkEventHandler(ecuJobPeriodic_DoWork);
        m_ecujob_periodic.RunWorkerCompleted += new RunWorkerCompletedEventHandler(ecuJobPeriodic_RunWorkerCompleted);

        m_ecujob_readconfig = new BackgroundWorker();
        m_ecujob_readconfig.DoWork += new DoWorkEventHandler(ecuJobReadConfig_DoWork);
        m_ecujob_readconfig.ProgressChanged += new ProgressChangedEventHandler(ecuJobReadConfig_ProgressChanged);
        m_ecujob_readconfig.RunWorkerCompleted += new RunWorkerCompletedEventHandler(ecuJobReadConfig_RunWorkerCompleted);
        // ProgressChanged only fires when WorkerReportsProgress is true, so these two settings are
        // what make the handler above reachable.
        m_ecujob_readconfig.WorkerReportsProgress = true;
        m_ecujob_readconfig.WorkerSupportsCancellation = true;

        m_ecujob_writeconfig = new BackgroundWorker();
        m_ecujob_writeconfig.DoWork += new DoWorkEventHandler(ecuJobWriteConfig_DoWork);
        m_ecujob_writeconfig.ProgressChanged += new ProgressChangedEventHandler(ecuJobWriteConfig_ProgressChanged);
        m_ecujob_writeconfig.RunWorkerCompleted += new RunWorkerCompletedEventHandler(ecuJobWriteConfig_RunWorkerCompleted);
        m_ecujob_writeconfig.WorkerReportsProgress = true;
        m_ecujob_writeconfig.WorkerSupportsCancellation = true;

        m_ecujob_readdata = new BackgroundWorker();
        m_ecujob_readdata.DoWork += new DoWorkEventHandler(ecuJobReadData_DoWork);
        m_ecujob_readdata.ProgressChanged += new ProgressChangedEventHandler(ecuJobReadData_ProgressChanged);
        m_ecujob_readdata.RunWorkerCompleted += new RunWorkerCompletedEventHandler(ecuJobReadData_RunWorkerCompleted);
        m_ecujob_readdata.WorkerReportsProgress = true;
        m_ecujob_readdata.WorkerSupportsCancellation = true;

        m_ecujob_erasemem = new BackgroundWorker();
        m_ecujob_erasemem.DoWork += new DoWorkEventHandler(ecuJobEraseMem_DoWork);
        m_ecujob_erasemem.RunWorkerCompleted += new RunWorkerCompletedEventHandler(ecuJobEraseMem_RunWorkerCompleted);

        m_exportjob_create = new BackgroundWorker();
        m_exportjob_create.DoWork += new DoWorkEventHandler(exportJobCreate_DoWork);
        m_exportjob_create.ProgressChanged += new ProgressChangedEventHandler(exportJobCreate_ProgressChanged);
        m_exportjob_create.RunWorkerCompleted += new RunWorkerCompletedEventHandler(exportJobCreate_RunWorkerCompleted);
        m_exportjob_create.WorkerReportsProgress = true;
        m_exportjob_create.WorkerSupportsCancellation = true;

        // A Windows Forms timer raises Tick on the UI thread, so PeriodicTimer100Msec can touch
        // controls directly. It fires about ten times a second.
        var timerCheckECUStatus = new System.Windows.Forms.Timer
        {
            Interval = 100
        };
        timerCheckECUStatus.Tick += PeriodicTimer100Msec;
        timerCheckECUStatus.Start();

        cmbDeviceDatabase.Items.Clear();

        // Only file names without folder or extension are shown. Entries whose name part is empty
        // are skipped, so combo indexes need not match positions in the settings list.
        foreach (string mrdb in m_usersettings.getMostRecentDevicesList())
        {
            if (!String.IsNullOrEmpty(Path.GetFileNameWithoutExtension(mrdb)))
                cmbDeviceDatabase.Items.Add(Path.GetFileNameWithoutExtension(mrdb));
        }

        cmbLoggerConfigFile.Items.Clear();

        foreach (string mrc in m_usersettings.getMostRecentConfigsList())
        {
            if (!String.IsNullOrEmpty(Path.GetFileNameWithoutExtension(mrc)))
                cmbLoggerConfigFile.Items.Add(Path.GetFileNameWithoutExtension(mrc));
        }

        // Raised before the database is loaded and the combo reselected. It is cleared only inside
        // the else branch, so it stays true when no recent database exists.
        m_bUpdatingDeviceDatabase = true;


        // Load default database, if it exists
        if (String.IsNullOrEmpty(m_usersettings.getMostRecentDevice()))
        {
            logDebugMsg($"no database found to select");
        }
        else
        {
            logDebugMsg($"selected database: {m_usersettings.getMostRecentDevice()}");
            // A failed load drops the entry from the recent list. The null check below also drops
            // it when the load reported success but no database object resulted.
            if (LoadDeviceDatabase(m_usersettings.getMostRecentDevice()) == false)
            {
                m_usersettings.removeMostRecentDevice(m_tempfile);
            }

            if (this.m_devicedatabase == null)
            {
                m_usersettings.removeMostRecentDevice(m_tempfile);
            }

            // The combo is rebuilt from the settings list after any removal above, so a rejected
            // database no longer appears.
            cmbDeviceDatabase.Items.Clear();

            foreach (string mrdb in m_usersettings.getMostRecentDevicesList())
            {
                if (!String.IsNullOrEmpty(Path.GetFileNameWithoutExtension(mrdb)))
                    cmbDeviceDatabase.Items.Add(Path.GetFileNameWithoutExtension(mrdb));
            }

            // Index 0 is the most recent entry that was just loaded; -1 clears the selection when
            // loading failed.
            cmbDeviceDatabase.SelectedIndex = (m_devicedatabase != null) ? 0 : -1;
            m_bUpdatingDeviceDatabase = false;
        }

        // The order of these six images must match ChannelIcons_t, whose values serve as image
        // indexes: checkmark 0, cross 1, questionmark 2, then the three trigger variants 3 to 5.
        lstChannelIcons.Images.Add(ECULogger.Properties.Resources.checkmark);
        lstChannelIcons.Images.Add(ECULogger.Properties.Resources.cross);
        lstChannelIcons.Images.Add(ECULogger.Properties.Resources.questionmark);
        lstChannelIcons.Images.Add(ECULogger.Properties.Resources.checkmark_trigger);
        lstChannelIcons.Images.Add(ECULogger.Properties.Resources.cross_trigger);
        lstChannelIcons.Images.Add(ECULogger.Properties.Resources.questionmark_trigger);

        // Both channel lists share one ImageList, so an icon index means the same picture in
        // either list.
        lstViewSelectedChannels.SmallImageList = this.lstChannelIcons;
        lstViewOffsetCorrChannels.SmallImageList = this.lstChannelIcons;
        LoadDeviceChannels();
        // Raised only around LoadConfigChannels so that filling the list is not treated as a user
        // edit. UpdateGUIElements then runs with the flag cleared.
        m_bUpdatingConfigFile = true;
        LoadConfigChannels();
        m_bUpdatingConfigFile = false;
        UpdateGUIElements();
    }

    protected override void OnLoad(EventArgs e)
    {
        base.OnLoad(e);

        // Runs after the constructor, so the culture chosen there already applies to every strings
        // lookup here.
        labelDownloadDataRev.Text = strings.txtDownloadDataRev;
        labelDownloadData.Text = strings.txtDownloadData;
        labelReadConfig.Text = strings.txtReadConfig;
        labelWriteConfig.Text = strings.txtWriteConfig;
        txtDatabaseEcuType.Text = $"Database: {strings.txtUnknownType}";
        txtDeviceEcuType.Text = $"ECU: {strings.txtUnknownType}";
        groupDeviceDatabase.Text = strings.txtGroupDeviceDatabase;
        groupLoggerConfig.Text = strings.txtGroupLoggerConfig;

        btnDeviceDatabase.Text = strings.btnLoad;
        labelSearchChannel.Text = strings.txtSearchChannel;
        btnRadioFiltered.Text = strings.txtRadioFiltered;
        btnRadioAll.Text = strings.txtRadioAll;
        btnRadioOffsetCorrectable.Text = strings.txtRadioOffsetCorrectable;
        labelChannelNotes.Text = strings.txtChannelNotes;
        // Column indexes are fixed. The channel list needs at least 4 columns, the selected list 5
        // and the offset list 6, or these lines throw ArgumentOutOfRangeException.
        lstViewChannels.Columns[0].Text = strings.txtChannelListColName;
        lstViewChannels.Columns[1].Text = strings.txtChannelListColUnit;
        lstViewChannels.Columns[2].Text = strings.txtChannelListColSpeed;
        lstViewChannels.Columns[3].Text = strings.txtChannelListColDescription;

        btnLoadConfigFile.Text = strings.btnLoad;
        btnSaveConfigFile.Text = strings.btnSaveConfig;
        btnNewConfigFile.Text = strings.btnNewConfig;
        labelMaxTimeCapture.Text = strings.txtMaxTimeCapture;
        labelTotalChannelCnt.Text = strings.txtTotalChannels;
        btnCollapseOffsetCorrChannels.Text = strings.btnExpandChannels;
        // The counter starts at 0 here; the real count is written elsewhere when the offset list
        // changes.
        txtTitleOffsetCorrChannels.Text = $"{strings.txtOffsetCorrChannels}: 0";
        labelTriggerMode.Text = strings.txtTriggerMode;
        labelTriggerChannel.Text = strings.txtTriggerChannel;
        labelLoggerDelay.Text = strings.txtLoggerDelay;
        labelLoggerActivation.Text = strings.txtLoggerActivation;
        labelTriggerLevelLow.Text = strings.txtTriggerLevelLow;
        labelTriggerLevelHigh.Text = strings.txtTriggerLevelHigh;

        lstViewSelectedChannels.Columns[0].Text = strings.txtChannelListColLink;
        lstViewSelectedChannels.Columns[1].Text = strings.txtChannelListColName;
        lstViewSelectedChannels.Columns[2].Text = strings.txtChannelListColUnit;
        lstViewSelectedChannels.Columns[3].Text = strings.txtChannelListColSpeed;
        lstViewSelectedChannels.Columns[4].Text = strings.txtChannelListColDescription;
        lstViewOffsetCorrChannels.Columns[0].Text = strings.txtChannelListColLink;
        lstViewOffsetCorrChannels.Columns[1].Text = strings.txtChannelListColName;
        lstViewOffsetCorrChannels.Columns[2].Text = strings.txtChannelListColOffset;
        lstViewOffsetCorrChannels.Columns[3].Text = strings.txtChannelListColUnit;
        lstViewOffsetCorrChannels.Columns[4].Text = strings.txtChannelListColSpeed;
        lstViewOffsetCorrChannels.Columns[5].Text = strings.txtChannelListColDescription;

        btnGoToDumpFolder.Text = strings.btnGoToDumpFolder;
        btnGoToLogFolder.Text = strings.btnGoToLogFolder;
    }

    protected override void ScaleControl(SizeF factor, BoundsSpecified specified)
    {
        base.ScaleControl(factor, specified);
        // The factor is stored after the base call. For example, at 150 % scaling factor is 1.5 by
        // 1.5, which scaleToCurrentDPI then applies.
        this.mCurrentScaling = factor;
    }

    protected Point scaleToCurrentDPI(Point pt)
    {
        // Multiplies and truncates toward zero: with factor 1.5, Point(10, 7) becomes (15, 10),
        // since 10.5 is cut to 10.
        return new Point((int)(pt.X * this.mCurrentScaling.Width), (int)(pt.Y * this.mCurrentScaling.Height));
    }

    protected Size scaleToCurrentDPI(Size sz)
    {
        // Same truncating rule for sizes: Size(101, 20) at 1.25 becomes (126, 25), since 126.25 is
        // cut to 126.
        return new Size((int)(sz.Width * this.mCurrentScaling.Width), (int)(sz.Height * this.mCurrentScaling.Height));
    }


    #region Update GUI

    /*
     * logMsg: log a message in the log file
     */
    void logMsg(string msg)
    {
        // Writes through the shared StreamWriter. The lines become visible in the file once the
        // writer is flushed or closed.
        m_tempfile.WriteLine(msg);
    }

    /*
     * debugMsg: debug output, currently disabled
     */
    void debugMsg(string msg)
    {
    }

    /*
     * logDebugMsg: write debug info in the log file
     */
    void logDebugMsg(string msg)
    {
        m_tempfile.WriteLine(msg);
    }

    /// <summary>
    /// Each speed is a single distinct bit, from 200 Hz at bit 0 to 1 Hz at bit 7. They fit in one
    /// byte and can be tested with a bitwise AND; for example 0x05 holds the 200 Hz and 50 Hz bits.
    /// </summary>
    private const int DataFreq200Hz = 0x01;
    private const int DataFreq100Hz = 0x02;
    private const int DataFreq50Hz = 0x04;
    private const int DataFreq25Hz = 0x08;
    private const int DataFreq12Hz = 0x10;
    private const int DataFreq6Hz = 0x20;
    private const int DataFreq3Hz = 0x40;
    private const int DataFreq1Hz = 0x80;

    uint chErrorColor = 0xFFFFDCDC;
    uint chWarningColor = 0xFFFFF5DC;

    /// <summary>
    /// One column sorter per list view, so each list keeps its own sort column and direction.
    /// </summary>
    private ImageList lstChannelIcons = new ImageList();
    private ListViewColumnSorter sorterListChannels = new ListViewColumnSorter();
    private ListViewColumnSorter sorterListSelChannels = new ListViewColumnSorter();
    private ListViewColumnSorter sorterListCorrChannels = new ListViewColumnSorter();
    #endregion

    #region Windows API code

    // from WinUser.h
    public const Int32 HDI_FORMAT = 0x0004;
    /// <summary>
    /// Header format flags. HDF_SORTUP and HDF_SORTDOWN are the header-control bits that draw the
    /// sort arrow on a column.
    /// </summary>
    public const Int32 HDF_LEFT = 0x0000;
    public const Int32 HDF_STRING = 0x4000;
    public const Int32 HDF_SORTUP = 0x0400;
    public const Int32 HDF_SORTDOWN = 0x0200;
    /// <summary>
    /// LVM_GETHEADER is LVM_FIRST (0x1000) plus 31 and returns the header control's handle.
    /// HDM_GETITEM and HDM_SETITEM are HDM_FIRST (0x1200) plus 11 and 12.
    /// </summary>
    public const Int32 LVM_GETHEADER = 0x1000 + 31;
    public const Int32 HDM_GETITEM = 0x1200 + 11;
    public const Int32 HDM_SETITEM = 0x1200 + 12;

    [DllImport("user32.dll", EntryPoint = "SendMessage")]
    private static extern IntPtr SendMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);
    /// <summary>
    /// Same user32 entry point as above, but with HDITEM passed by ref, so the native side can fill
    /// the struct on a get and read it on a set.
    /// </summary>
    [DllImport("user32.dll", EntryPoint = "SendMessage")]
    private static extern IntPtr SendMessageITEM(IntPtr Handle, int msg, IntPtr wParam, ref HDITEM lParam);
    #endregion
    /// <summary>
    /// REFRESH_NEEDED is the value the constructor starts from.
    /// </summary>
    public enum ecustate_t { REFRESH_NEEDED, ECU_NOCOMMSERVER, ECU_NOEFIINTERFACE, ECU_NODATABASE, ECU_DISCONNECTED, ECU_UNKNOWNSTATE, ECU_STANDBY, ECU_RUNNING, ECU_ERASING }
    public enum ecutype_t { unknown, euro2plus, euro4, euro5, euro6_12, euro8, euro8plus, efr18 }
    /// <summary>
    /// Values double as indexes into lstChannelIcons, in the order the constructor adds the images.
    /// </summary>
    protected enum ChannelIcons_t { checkmark, cross, questionmark, checkmarktrigger, crosstrigger, questionmarktrigger }
    /// <summary>
    /// DATAPROC_CLEARLOGGER_NOACTION and DATAPROC_STOPLOGGER_NOACTION share value 0, so a 0
    /// converted back to this enum yields only one of those names.
    /// </summary>
    protected enum dataproc_actions { DATAPROC_CLEARLOGGER_NOACTION = 0, DATAPROC_CLEARLOGGER_START = 1, DATAPROC_STOPLOGGER_NOACTION = 0 }

    /// <summary>
    /// Sequential layout keeps the fields in the native HDITEM order, which the by-ref SendMessage
    /// overload depends on.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    private struct HDITEM
    {
        public int mask;
        public int cxy;
        /// <summary>
        /// LPTStr marshals as a Unicode string on current Windows, matching the wide-character
        /// header messages.
        /// </summary>
        [MarshalAs(UnmanagedType.LPTStr)] public string pszText;
        public IntPtr hbm;
        public int cchTextMax;
        public int fmt;
        public IntPtr lParam;
        public int iImage;
        public int iOrder;
        public uint type;
        public IntPtr pvFilter;
        public uint state;
    }

    /// <summary>
    /// Each arg struct bundles the ECU addresses, sizes and channel limits one background job
    /// needs, as value types.
    /// </summary>
    public struct argEcuJobReadConfig { public uint addrHeader; public uint addrSetup; public int maxChannels; public uint addrChannelInfo; public int sizeChannelInfo; }
    public struct argEcuJobWriteConfig { public uint addrSetup; public int maxChannels; public uint addrChannelInfo; public int sizeChannelInfo; public uint addrClearLoggerCmd; public uint addrStopLoggerCmd; }
    /// <summary>
    /// The read-data job also carries the logged-data area, the buffer size and readreverse, which
    /// selects a reversed read of the data.
    /// </summary>
    public struct argEcuJobReadData { public uint addrHeader; public uint addrSetup; public int maxChannels; public uint addrChannelInfo; public int sizeChannelInfo; public uint addrLoggedData; public int sizeLoggedData; public uint sizeDataBuffer; public uint addrStopLoggerCmd; public bool readreverse; }
    public struct argEcuJobEraseMem { public uint addrClearLoggerCmd; public uint addrStopLoggerCmd; }
    /// <summary>
    /// Export needs the chosen format, a target path, ECU text, a jagged lap-time table and the
    /// capture timestamp split into fields.
    /// </summary>
    public struct argExportJobCreate { public dataexport_t export; public string path; public string ecuinfo; public uint[][] laptimetable; public int year, month, day, hour, minute, sec; }

    /// <summary>
    /// Byte count of one 16-bit value.
    /// </summary>
    private const byte USHORT_BYTES = 2;
    private const language_t LANGUAGE_ITALIAN = language_t.italian;

    /// <summary>
    /// These fields are static, so they are shared by every CMainForm instance and keep their
    /// values until code assigns them again.
    /// </summary>
    private static int database_canaddr_reception = -1;
    private static int database_canaddr_transmit = -1;
    private static int database_canspeed = -1;
    private static bool database_isBigEndian = true;
    private static int database_memorysize;
    private static int database_pagesize;
    private static int database_maxchannels;
    private static ecutype_t database_ecutype = ecutype_t.unknown;
    /// <summary>
    /// All logger addresses start at uint.MaxValue.
    /// </summary>
    private static uint clearlogger_address = uint.MaxValue, stoplogger_address = uint.MaxValue, runstate_address = uint.MaxValue;
    private static uint configsetup_address = uint.MaxValue, channelinfo_address = uint.MaxValue, datastart_address = uint.MaxValue;
    private static uint dataend_address = uint.MaxValue, firmwarename_address = uint.MaxValue, erasefeedback_address = uint.MaxValue;
    /// <summary>
    /// Five-entry state arrays, each paired with an index and a filtered value that starts at -1.
    /// </summary>
    private static byte[] clearlogger_states = [2, 2, 0, 0, 0];
    private static int clearlogger_states_index;
    private static int clearlogger_filtered = -1;
    /// <summary>
    /// The current and previous erase percentages both start at -1.
    /// </summary>
    private static int percentage_erased = -1;
    private static int prev_percentage_erased = -1;
    private static byte[] runlogger_states = [0, 0, 0, 1, 1];
    private static int runlogger_states_index;
    private static int runlogger_filtered = -1;
    private static int logger_framesize = -1;
    private static int logger_frametime = -1;
    private static int logger_usedmemory = -1;
    /// <summary>
    /// Nullable, so null, meaning no ECU type has been assigned, stays distinct from
    /// ecutype_t.unknown.
    /// </summary>
    private static ecutype_t? device_ecutype;
}

/// <summary>
/// english is the first member, so default(language_t) is english.
/// </summary>
public enum language_t { english, italian }
/// <summary>
/// Values are explicit: 0 for unsigned and 1 for signed.
/// </summary>
public enum channeltype_t { decimalunsigned = 0, decimalsigned = 1 }
public enum triggermode_t { disabled, continous, channel, external }
public enum configfile_device_t { elf, statictable }
public enum dataexport_t { EXPORT_MDF, EXPORT_2D, EXPORT_CSV }
