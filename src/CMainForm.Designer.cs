namespace ECULogger
{
	partial class CMainForm
	{
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CMainForm));
			this.btnDeviceDatabase = new System.Windows.Forms.Button();
			this.btnReadECUConfig = new System.Windows.Forms.Button();
			this.lstViewChannels = new System.Windows.Forms.ListView();
			this.ColName = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
			this.ColUnit = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
			this.ColMaxSpeed = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
			this.ColDescription = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
			this.ColName2 = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
			this.ColName3 = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
			this.ColUnit2 = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
			this.ColUnit3 = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
			this.ColSelSpeed1 = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
			this.ColSelSpeed2 = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
			this.ColDescription2 = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
			this.ColDescription3 = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
			this.ColLink1 = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
			this.ColLink2 = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
			this.btnRadioFiltered = new System.Windows.Forms.RadioButton();
			this.btnRadioAll = new System.Windows.Forms.RadioButton();
			this.btnRadioOffsetCorrectable = new System.Windows.Forms.RadioButton();
			this.lstViewSelectedChannels = new System.Windows.Forms.ListView();
			this.lstViewOffsetCorrChannels = new System.Windows.Forms.ListView();
			this.ColValue3 = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
			this.btnAddChannel = new System.Windows.Forms.Button();
			this.btnRemoveChannel = new System.Windows.Forms.Button();
			this.btnRemoveOffsetCorrectable = new System.Windows.Forms.Button();
			this.btnSelectOffsetCorrectable = new System.Windows.Forms.Button();
			this.btnDeselectOffsetCorrectable = new System.Windows.Forms.Button();
			this.btnWriteECUConfig = new System.Windows.Forms.Button();
			this.txtChannelNotes = new System.Windows.Forms.Label();
			this.labelChannelNotes = new System.Windows.Forms.Label();
			this.labelSearchChannel = new System.Windows.Forms.Label();
			this.edtSearchChannel = new System.Windows.Forms.TextBox();
			this.cmbDeviceDatabase = new System.Windows.Forms.ComboBox();
			this.txtUnitThresholdLow = new System.Windows.Forms.Label();
			this.txtUnitThresholdHigh = new System.Windows.Forms.Label();
			this.labelTriggerLevelLow = new System.Windows.Forms.Label();
			this.labelTriggerLevelHigh = new System.Windows.Forms.Label();
			this.txtTotalChannelCnt = new System.Windows.Forms.Label();
			this.labelTotalChannelCnt = new System.Windows.Forms.Label();
			this.txtMaxTimeCapture = new System.Windows.Forms.Label();
			this.labelMaxTimeCapture = new System.Windows.Forms.Label();
			this.txt1HzChCnt = new System.Windows.Forms.Label();
			this.txt3HzChCnt = new System.Windows.Forms.Label();
			this.txt6HzChCnt = new System.Windows.Forms.Label();
			this.txt12HzChCnt = new System.Windows.Forms.Label();
			this.txt25HzChCnt = new System.Windows.Forms.Label();
			this.txt50HzChCnt = new System.Windows.Forms.Label();
			this.txt100HzChCnt = new System.Windows.Forms.Label();
			this.txt200HzChCnt = new System.Windows.Forms.Label();
			this.labelLoggerActivation = new System.Windows.Forms.Label();
			this.label6 = new System.Windows.Forms.Label();
			this.btnCollapseOffsetCorrChannels = new System.Windows.Forms.Button();
			this.btnNewConfigFile = new System.Windows.Forms.Button();
			this.txtTitleOffsetCorrChannels = new System.Windows.Forms.Label();
			this.edtStopLoggerDelay = new System.Windows.Forms.TextBox();
			this.labelLoggerDelay = new System.Windows.Forms.Label();
			this.btnSaveConfigFile = new System.Windows.Forms.Button();
			this.labelTriggerChannel = new System.Windows.Forms.Label();
			this.labelTriggerMode = new System.Windows.Forms.Label();
			this.edtTriggerThresHigh = new System.Windows.Forms.TextBox();
			this.btnLoadConfigFile = new System.Windows.Forms.Button();
			this.edtTriggerThresLow = new System.Windows.Forms.TextBox();
			this.cmbLoggerConfigFile = new System.Windows.Forms.ComboBox();
			this.cmbTriggerChannel = new System.Windows.Forms.ComboBox();
			this.cmbTriggerMode = new System.Windows.Forms.ComboBox();
			this.btnReadData = new System.Windows.Forms.Button();
			this.txtStatusMsg = new System.Windows.Forms.Label();
			this.btnGoToLogFolder = new System.Windows.Forms.Button();
			this.btnGoToDumpFolder = new System.Windows.Forms.Button();
			this.btnReadDataReverse = new System.Windows.Forms.Button();
			this.labelDownloadDataRev = new System.Windows.Forms.Label();
			this.labelDownloadData = new System.Windows.Forms.Label();
			this.labelReadConfig = new System.Windows.Forms.Label();
			this.labelWriteConfig = new System.Windows.Forms.Label();
			this.layoutMainScreen = new System.Windows.Forms.TableLayoutPanel();
			this.tableLayoutPanel2 = new System.Windows.Forms.TableLayoutPanel();
			this.btnCollapseDatabase = new System.Windows.Forms.Button();
			this.groupDeviceDatabase = new System.Windows.Forms.GroupBox();
			this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
			this.tableLayoutPanel3 = new System.Windows.Forms.TableLayoutPanel();
			this.tableLayoutPanel4 = new System.Windows.Forms.TableLayoutPanel();
			this.tableLayoutPanel6 = new System.Windows.Forms.TableLayoutPanel();
			this.tableLayoutPanel7 = new System.Windows.Forms.TableLayoutPanel();
			this.layoutDatabaseFiltering = new System.Windows.Forms.TableLayoutPanel();
			this.groupLoggerConfig = new System.Windows.Forms.GroupBox();
			this.layoutLoggerConfig = new System.Windows.Forms.TableLayoutPanel();
			this.tableLayoutPanel9 = new System.Windows.Forms.TableLayoutPanel();
			this.tableLayoutPanel10 = new System.Windows.Forms.TableLayoutPanel();
			this.tableLayoutPanel11 = new System.Windows.Forms.TableLayoutPanel();
			this.tableLayoutPanel12 = new System.Windows.Forms.TableLayoutPanel();
			this.tableLayoutPanel13 = new System.Windows.Forms.TableLayoutPanel();
			this.tableLayoutPanel14 = new System.Windows.Forms.TableLayoutPanel();
			this.tableLayoutPanel15 = new System.Windows.Forms.TableLayoutPanel();
			this.tableLayoutPanel16 = new System.Windows.Forms.TableLayoutPanel();
			this.tableLayoutPanel17 = new System.Windows.Forms.TableLayoutPanel();
			this.tableLayoutPanel18 = new System.Windows.Forms.TableLayoutPanel();
			this.tableLayoutPanel19 = new System.Windows.Forms.TableLayoutPanel();
			this.tableLayoutPanel20 = new System.Windows.Forms.TableLayoutPanel();
			this.tableLayoutPanel21 = new System.Windows.Forms.TableLayoutPanel();
			this.tableLayoutPanel22 = new System.Windows.Forms.TableLayoutPanel();
			this.tableLayoutPanel23 = new System.Windows.Forms.TableLayoutPanel();
			this.tableLayoutPanel5 = new System.Windows.Forms.TableLayoutPanel();
			this.txtEcuTypeVerification = new System.Windows.Forms.Label();
			this.txtDatabaseEcuType = new System.Windows.Forms.Label();
			this.txtDeviceEcuType = new System.Windows.Forms.Label();
			this.layoutMainScreen.SuspendLayout();
			this.tableLayoutPanel2.SuspendLayout();
			this.groupDeviceDatabase.SuspendLayout();
			this.tableLayoutPanel1.SuspendLayout();
			this.tableLayoutPanel3.SuspendLayout();
			this.tableLayoutPanel4.SuspendLayout();
			this.tableLayoutPanel6.SuspendLayout();
			this.tableLayoutPanel7.SuspendLayout();
			this.layoutDatabaseFiltering.SuspendLayout();
			this.groupLoggerConfig.SuspendLayout();
			this.layoutLoggerConfig.SuspendLayout();
			this.tableLayoutPanel9.SuspendLayout();
			this.tableLayoutPanel10.SuspendLayout();
			this.tableLayoutPanel11.SuspendLayout();
			this.tableLayoutPanel12.SuspendLayout();
			this.tableLayoutPanel13.SuspendLayout();
			this.tableLayoutPanel14.SuspendLayout();
			this.tableLayoutPanel15.SuspendLayout();
			this.tableLayoutPanel16.SuspendLayout();
			this.tableLayoutPanel17.SuspendLayout();
			this.tableLayoutPanel18.SuspendLayout();
			this.tableLayoutPanel19.SuspendLayout();
			this.tableLayoutPanel20.SuspendLayout();
			this.tableLayoutPanel21.SuspendLayout();
			this.tableLayoutPanel22.SuspendLayout();
			this.tableLayoutPanel23.SuspendLayout();
			this.tableLayoutPanel5.SuspendLayout();
			this.SuspendLayout();
			// 
			// btnDeviceDatabase
			// 
			resources.ApplyResources(this.btnDeviceDatabase, "btnDeviceDatabase");
			this.btnDeviceDatabase.Name = "btnDeviceDatabase";
			this.btnDeviceDatabase.UseVisualStyleBackColor = true;
			this.btnDeviceDatabase.Click += new System.EventHandler(this.ClickedBtnDeviceDatabase);
			// 
			// btnReadECUConfig
			// 
			resources.ApplyResources(this.btnReadECUConfig, "btnReadECUConfig");
			this.btnReadECUConfig.Image = global::ECULogger.Properties.Resources.readconf;
			this.btnReadECUConfig.Name = "btnReadECUConfig";
			this.btnReadECUConfig.UseVisualStyleBackColor = true;
			this.btnReadECUConfig.Click += new System.EventHandler(this.ClickedBtnReadECUConfig);
			// 
			// lstViewChannels
			// 
			this.lstViewChannels.Columns.AddRange(new System.Windows.Forms.ColumnHeader[]
			{
				this.ColName,
				this.ColUnit,
				this.ColMaxSpeed,
				this.ColDescription
			});
			resources.ApplyResources(this.lstViewChannels, "lstViewChannels");
			this.lstViewChannels.FullRowSelect = true;
			this.lstViewChannels.HideSelection = false;
			this.lstViewChannels.Name = "lstViewChannels";
			this.lstViewChannels.ShowItemToolTips = true;
			this.lstViewChannels.UseCompatibleStateImageBehavior = false;
			this.lstViewChannels.View = System.Windows.Forms.View.Details;
			this.lstViewChannels.VirtualMode = true;
			this.lstViewChannels.CacheVirtualItems += new System.Windows.Forms.CacheVirtualItemsEventHandler(lstViewChannels_CacheVirtualItems);
			this.lstViewChannels.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.OnClickColumnLstChannels);
			this.lstViewChannels.RetrieveVirtualItem += new System.Windows.Forms.RetrieveVirtualItemEventHandler(lstViewChannels_RetrieveVirtualItem);
			this.lstViewChannels.SelectedIndexChanged += new System.EventHandler(this.OnSelectionChangedLstChannels);
			this.lstViewChannels.VirtualItemsSelectionRangeChanged += new System.Windows.Forms.ListViewVirtualItemsSelectionRangeChangedEventHandler(this.OnMultiSelectionChangedLstChannels);
			this.lstViewChannels.KeyDown += new System.Windows.Forms.KeyEventHandler(this.OnKeyDownDatabaseChannels);
			this.lstViewChannels.MouseClick += new System.Windows.Forms.MouseEventHandler(this.OnClickLstChannels);
			this.lstViewChannels.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.OnDoubleClickLstChannels);
			// 
			// ColName
			// 
			resources.ApplyResources(this.ColName, "ColName");
			// 
			// ColUnit
			// 
			resources.ApplyResources(this.ColUnit, "ColUnit");
			// 
			// ColMaxSpeed
			// 
			resources.ApplyResources(this.ColMaxSpeed, "ColMaxSpeed");
			// 
			// ColDescription
			// 
			resources.ApplyResources(this.ColDescription, "ColDescription");
			// 
			// ColName2
			// 
			resources.ApplyResources(this.ColName2, "ColName2");
			// 
			// ColName3
			// 
			resources.ApplyResources(this.ColName3, "ColName3");
			// 
			// ColUnit2
			// 
			resources.ApplyResources(this.ColUnit2, "ColUnit2");
			// 
			// ColUnit3
			// 
			resources.ApplyResources(this.ColUnit3, "ColUnit3");
			// 
			// ColSelSpeed1
			// 
			resources.ApplyResources(this.ColSelSpeed1, "ColSelSpeed1");
			// 
			// ColSelSpeed2
			// 
			resources.ApplyResources(this.ColSelSpeed2, "ColSelSpeed2");
			// 
			// ColDescription2
			// 
			resources.ApplyResources(this.ColDescription2, "ColDescription2");
			// 
			// ColDescription3
			// 
			resources.ApplyResources(this.ColDescription3, "ColDescription3");
			// 
			// ColLink1
			// 
			resources.ApplyResources(this.ColLink1, "ColLink1");
			// 
			// ColLink2
			// 
			resources.ApplyResources(this.ColLink2, "ColLink2");
			// 
			// btnRadioFiltered
			// 
			resources.ApplyResources(this.btnRadioFiltered, "btnRadioFiltered");
			this.btnRadioFiltered.Checked = true;
			this.btnRadioFiltered.Name = "btnRadioFiltered";
			this.btnRadioFiltered.TabStop = true;
			this.btnRadioFiltered.UseVisualStyleBackColor = true;
			this.btnRadioFiltered.CheckedChanged += new System.EventHandler(this.ChangedBtnRadioChannels);
			// 
			// btnRadioAll
			// 
			resources.ApplyResources(this.btnRadioAll, "btnRadioAll");
			this.btnRadioAll.Name = "btnRadioAll";
			this.btnRadioAll.UseVisualStyleBackColor = true;
			this.btnRadioAll.CheckedChanged += new System.EventHandler(this.ChangedBtnRadioChannels);
			// 
			// btnRadioOffsetCorrectable
			// 
			resources.ApplyResources(this.btnRadioOffsetCorrectable, "btnRadioOffsetCorrectable");
			this.btnRadioOffsetCorrectable.Name = "btnRadioOffsetCorrectable";
			this.btnRadioOffsetCorrectable.UseVisualStyleBackColor = true;
			this.btnRadioOffsetCorrectable.CheckedChanged += new System.EventHandler(this.ChangedBtnRadioChannels);
			// 
			// lstViewSelectedChannels
			// 
			this.lstViewSelectedChannels.Columns.AddRange(new System.Windows.Forms.ColumnHeader[]
			{
				this.ColLink1,
				this.ColName2,
				this.ColUnit2,
				this.ColSelSpeed1,
				this.ColDescription2
			});
			resources.ApplyResources(this.lstViewSelectedChannels, "lstViewSelectedChannels");
			this.lstViewSelectedChannels.FullRowSelect = true;
			this.lstViewSelectedChannels.HideSelection = false;
			this.lstViewSelectedChannels.Name = "lstViewSelectedChannels";
			this.lstViewSelectedChannels.UseCompatibleStateImageBehavior = false;
			this.lstViewSelectedChannels.View = System.Windows.Forms.View.Details;
			this.lstViewSelectedChannels.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.OnClickColumnLstSelectedChannels);
			this.lstViewSelectedChannels.KeyDown += new System.Windows.Forms.KeyEventHandler(this.OnKeyDownSelectedChannels);
			this.lstViewSelectedChannels.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.OnDoubleClickLstSelectedChannels);
			// 
			// lstViewOffsetCorrChannels
			// 
			this.lstViewOffsetCorrChannels.Columns.AddRange(new System.Windows.Forms.ColumnHeader[]
			{
				this.ColLink2,
				this.ColName3,
				this.ColValue3,
				this.ColUnit3,
				this.ColSelSpeed2,
				this.ColDescription3
			});
			resources.ApplyResources(this.lstViewOffsetCorrChannels, "lstViewOffsetCorrChannels");
			this.lstViewOffsetCorrChannels.FullRowSelect = true;
			this.lstViewOffsetCorrChannels.HideSelection = false;
			this.lstViewOffsetCorrChannels.Name = "lstViewOffsetCorrChannels";
			this.lstViewOffsetCorrChannels.UseCompatibleStateImageBehavior = false;
			this.lstViewOffsetCorrChannels.View = System.Windows.Forms.View.Details;
			this.lstViewOffsetCorrChannels.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.OnClickColumnLstOffsetCorrChannels);
			this.lstViewOffsetCorrChannels.KeyDown += new System.Windows.Forms.KeyEventHandler(this.OnKeyDownOffsetCorrectableChannels);
			this.lstViewOffsetCorrChannels.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.OnDoubleClickLstOffsetCorrChannels);
			// 
			// ColValue3
			// 
			resources.ApplyResources(this.ColValue3, "ColValue3");
			// 
			// btnAddChannel
			// 
			resources.ApplyResources(this.btnAddChannel, "btnAddChannel");
			this.btnAddChannel.Name = "btnAddChannel";
			this.btnAddChannel.UseVisualStyleBackColor = true;
			this.btnAddChannel.Click += new System.EventHandler(this.ClickedBtnAddChannel);
			// 
			// btnRemoveChannel
			// 
			resources.ApplyResources(this.btnRemoveChannel, "btnRemoveChannel");
			this.btnRemoveChannel.Name = "btnRemoveChannel";
			this.btnRemoveChannel.UseVisualStyleBackColor = true;
			this.btnRemoveChannel.Click += new System.EventHandler(this.ClickedBtnRemoveChannel);
			// 
			// btnRemoveOffsetCorrectable
			// 
			resources.ApplyResources(this.btnRemoveOffsetCorrectable, "btnRemoveOffsetCorrectable");
			this.btnRemoveOffsetCorrectable.Name = "btnRemoveOffsetCorrectable";
			this.btnRemoveOffsetCorrectable.UseVisualStyleBackColor = true;
			this.btnRemoveOffsetCorrectable.Click += new System.EventHandler(this.ClickedBtnRemoveOffsetCorrectable);
			// 
			// btnSelectOffsetCorrectable
			// 
			resources.ApplyResources(this.btnSelectOffsetCorrectable, "btnSelectOffsetCorrectable");
			this.btnSelectOffsetCorrectable.Name = "btnSelectOffsetCorrectable";
			this.btnSelectOffsetCorrectable.UseVisualStyleBackColor = true;
			this.btnSelectOffsetCorrectable.Click += new System.EventHandler(this.ClickedBtnSelectOffsetCorrectable);
			// 
			// btnDeselectOffsetCorrectable
			// 
			resources.ApplyResources(this.btnDeselectOffsetCorrectable, "btnDeselectOffsetCorrectable");
			this.btnDeselectOffsetCorrectable.Name = "btnDeselectOffsetCorrectable";
			this.btnDeselectOffsetCorrectable.UseVisualStyleBackColor = true;
			this.btnDeselectOffsetCorrectable.Click += new System.EventHandler(this.ClickedBtnDeselectOffsetCorrectable);
			// 
			// btnWriteECUConfig
			// 
			resources.ApplyResources(this.btnWriteECUConfig, "btnWriteECUConfig");
			this.btnWriteECUConfig.Image = global::ECULogger.Properties.Resources.sendconf;
			this.btnWriteECUConfig.Name = "btnWriteECUConfig";
			this.btnWriteECUConfig.UseVisualStyleBackColor = true;
			this.btnWriteECUConfig.Click += new System.EventHandler(this.ClickedBtnWriteECUConfig);
			// 
			// txtChannelNotes
			// 
			resources.ApplyResources(this.txtChannelNotes, "txtChannelNotes");
			this.txtChannelNotes.BackColor = System.Drawing.SystemColors.ButtonFace;
			this.txtChannelNotes.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.txtChannelNotes.Name = "txtChannelNotes";
			// 
			// labelChannelNotes
			// 
			resources.ApplyResources(this.labelChannelNotes, "labelChannelNotes");
			this.labelChannelNotes.Name = "labelChannelNotes";
			// 
			// labelSearchChannel
			// 
			resources.ApplyResources(this.labelSearchChannel, "labelSearchChannel");
			this.labelSearchChannel.Name = "labelSearchChannel";
			// 
			// edtSearchChannel
			// 
			resources.ApplyResources(this.edtSearchChannel, "edtSearchChannel");
			this.edtSearchChannel.Name = "edtSearchChannel";
			this.edtSearchChannel.TextChanged += new System.EventHandler(this.OnTextChangedSearchBar);
			// 
			// cmbDeviceDatabase
			// 
			resources.ApplyResources(this.cmbDeviceDatabase, "cmbDeviceDatabase");
			this.cmbDeviceDatabase.FormattingEnabled = true;
			this.cmbDeviceDatabase.Name = "cmbDeviceDatabase";
			this.cmbDeviceDatabase.SelectedIndexChanged += new System.EventHandler(this.OnSelectCmbDeviceDatabase);
			// 
			// txtUnitThresholdLow
			// 
			resources.ApplyResources(this.txtUnitThresholdLow, "txtUnitThresholdLow");
			this.txtUnitThresholdLow.Name = "txtUnitThresholdLow";
			// 
			// txtUnitThresholdHigh
			// 
			resources.ApplyResources(this.txtUnitThresholdHigh, "txtUnitThresholdHigh");
			this.txtUnitThresholdHigh.Name = "txtUnitThresholdHigh";
			// 
			// labelTriggerLevelLow
			// 
			resources.ApplyResources(this.labelTriggerLevelLow, "labelTriggerLevelLow");
			this.labelTriggerLevelLow.Name = "labelTriggerLevelLow";
			// 
			// labelTriggerLevelHigh
			// 
			resources.ApplyResources(this.labelTriggerLevelHigh, "labelTriggerLevelHigh");
			this.labelTriggerLevelHigh.Name = "labelTriggerLevelHigh";
			// 
			// txtTotalChannelCnt
			// 
			resources.ApplyResources(this.txtTotalChannelCnt, "txtTotalChannelCnt");
			this.txtTotalChannelCnt.Name = "txtTotalChannelCnt";
			// 
			// labelTotalChannelCnt
			// 
			resources.ApplyResources(this.labelTotalChannelCnt, "labelTotalChannelCnt");
			this.labelTotalChannelCnt.Name = "labelTotalChannelCnt";
			// 
			// txtMaxTimeCapture
			// 
			resources.ApplyResources(this.txtMaxTimeCapture, "txtMaxTimeCapture");
			this.txtMaxTimeCapture.Name = "txtMaxTimeCapture";
			// 
			// labelMaxTimeCapture
			// 
			resources.ApplyResources(this.labelMaxTimeCapture, "labelMaxTimeCapture");
			this.labelMaxTimeCapture.Name = "labelMaxTimeCapture";
			// 
			// txt1HzChCnt
			// 
			resources.ApplyResources(this.txt1HzChCnt, "txt1HzChCnt");
			this.txt1HzChCnt.Name = "txt1HzChCnt";
			// 
			// txt3HzChCnt
			// 
			resources.ApplyResources(this.txt3HzChCnt, "txt3HzChCnt");
			this.txt3HzChCnt.Name = "txt3HzChCnt";
			// 
			// txt6HzChCnt
			// 
			resources.ApplyResources(this.txt6HzChCnt, "txt6HzChCnt");
			this.txt6HzChCnt.Name = "txt6HzChCnt";
			// 
			// txt12HzChCnt
			// 
			resources.ApplyResources(this.txt12HzChCnt, "txt12HzChCnt");
			this.txt12HzChCnt.Name = "txt12HzChCnt";
			// 
			// txt25HzChCnt
			// 
			resources.ApplyResources(this.txt25HzChCnt, "txt25HzChCnt");
			this.txt25HzChCnt.Name = "txt25HzChCnt";
			// 
			// txt50HzChCnt
			// 
			resources.ApplyResources(this.txt50HzChCnt, "txt50HzChCnt");
			this.txt50HzChCnt.Name = "txt50HzChCnt";
			// 
			// txt100HzChCnt
			// 
			resources.ApplyResources(this.txt100HzChCnt, "txt100HzChCnt");
			this.txt100HzChCnt.Name = "txt100HzChCnt";
			// 
			// txt200HzChCnt
			// 
			resources.ApplyResources(this.txt200HzChCnt, "txt200HzChCnt");
			this.txt200HzChCnt.Name = "txt200HzChCnt";
			// 
			// labelLoggerActivation
			// 
			resources.ApplyResources(this.labelLoggerActivation, "labelLoggerActivation");
			this.labelLoggerActivation.Name = "labelLoggerActivation";
			// 
			// label6
			// 
			resources.ApplyResources(this.label6, "label6");
			this.label6.Name = "label6";
			// 
			// btnCollapseOffsetCorrChannels
			// 
			resources.ApplyResources(this.btnCollapseOffsetCorrChannels, "btnCollapseOffsetCorrChannels");
			this.btnCollapseOffsetCorrChannels.Name = "btnCollapseOffsetCorrChannels";
			this.btnCollapseOffsetCorrChannels.UseVisualStyleBackColor = true;
			this.btnCollapseOffsetCorrChannels.Click += new System.EventHandler(this.btnOnClickCollapseOffsetChannels);
			// 
			// btnNewConfigFile
			// 
			resources.ApplyResources(this.btnNewConfigFile, "btnNewConfigFile");
			this.btnNewConfigFile.Name = "btnNewConfigFile";
			this.btnNewConfigFile.UseVisualStyleBackColor = true;
			this.btnNewConfigFile.Click += new System.EventHandler(this.ClickedBtnNewConfigFile);
			// 
			// txtTitleOffsetCorrChannels
			// 
			resources.ApplyResources(this.txtTitleOffsetCorrChannels, "txtTitleOffsetCorrChannels");
			this.txtTitleOffsetCorrChannels.Name = "txtTitleOffsetCorrChannels";
			// 
			// edtStopLoggerDelay
			// 
			resources.ApplyResources(this.edtStopLoggerDelay, "edtStopLoggerDelay");
			this.edtStopLoggerDelay.Name = "edtStopLoggerDelay";
			this.edtStopLoggerDelay.TextChanged += new System.EventHandler(this.OnChangeEdtStopLoggerDelay);
			// 
			// labelLoggerDelay
			// 
			resources.ApplyResources(this.labelLoggerDelay, "labelLoggerDelay");
			this.labelLoggerDelay.Name = "labelLoggerDelay";
			// 
			// btnSaveConfigFile
			// 
			resources.ApplyResources(this.btnSaveConfigFile, "btnSaveConfigFile");
			this.btnSaveConfigFile.Name = "btnSaveConfigFile";
			this.btnSaveConfigFile.UseVisualStyleBackColor = true;
			this.btnSaveConfigFile.Click += new System.EventHandler(this.ClickedBtnSaveConfigFile);
			// 
			// labelTriggerChannel
			// 
			resources.ApplyResources(this.labelTriggerChannel, "labelTriggerChannel");
			this.labelTriggerChannel.Name = "labelTriggerChannel";
			// 
			// labelTriggerMode
			// 
			resources.ApplyResources(this.labelTriggerMode, "labelTriggerMode");
			this.labelTriggerMode.Name = "labelTriggerMode";
			// 
			// edtTriggerThresHigh
			// 
			resources.ApplyResources(this.edtTriggerThresHigh, "edtTriggerThresHigh");
			this.edtTriggerThresHigh.Name = "edtTriggerThresHigh";
			this.edtTriggerThresHigh.TextChanged += new System.EventHandler(this.OnChangeEdtTriggerThresHigh);
			// 
			// btnLoadConfigFile
			// 
			resources.ApplyResources(this.btnLoadConfigFile, "btnLoadConfigFile");
			this.btnLoadConfigFile.Name = "btnLoadConfigFile";
			this.btnLoadConfigFile.UseVisualStyleBackColor = true;
			this.btnLoadConfigFile.Click += new System.EventHandler(this.ClickedBtnLoadConfigFile);
			// 
			// edtTriggerThresLow
			// 
			resources.ApplyResources(this.edtTriggerThresLow, "edtTriggerThresLow");
			this.edtTriggerThresLow.Name = "edtTriggerThresLow";
			this.edtTriggerThresLow.TextChanged += new System.EventHandler(this.OnChangeEdtTriggerThresLow);
			// 
			// cmbLoggerConfigFile
			// 
			resources.ApplyResources(this.cmbLoggerConfigFile, "cmbLoggerConfigFile");
			this.cmbLoggerConfigFile.FormattingEnabled = true;
			this.cmbLoggerConfigFile.Name = "cmbLoggerConfigFile";
			this.cmbLoggerConfigFile.SelectedIndexChanged += new System.EventHandler(this.OnSelectCmbConfigFile);
			// 
			// cmbTriggerChannel
			// 
			resources.ApplyResources(this.cmbTriggerChannel, "cmbTriggerChannel");
			this.cmbTriggerChannel.FormattingEnabled = true;
			this.cmbTriggerChannel.Name = "cmbTriggerChannel";
			this.cmbTriggerChannel.SelectedIndexChanged += new System.EventHandler(this.OnSelectCmbTriggerChannel);
			// 
			// cmbTriggerMode
			// 
			resources.ApplyResources(this.cmbTriggerMode, "cmbTriggerMode");
			this.cmbTriggerMode.FormattingEnabled = true;
			this.cmbTriggerMode.Items.AddRange(new object[]
			{
				resources.GetString("cmbTriggerMode.Items"),
				resources.GetString("cmbTriggerMode.Items1"),
				resources.GetString("cmbTriggerMode.Items2"),
				resources.GetString("cmbTriggerMode.Items3")
			});
			this.cmbTriggerMode.Name = "cmbTriggerMode";
			this.cmbTriggerMode.SelectedIndexChanged += new System.EventHandler(this.OnSelectCmbTriggerMode);
			// 
			// btnReadData
			// 
			resources.ApplyResources(this.btnReadData, "btnReadData");
			this.btnReadData.Image = global::ECULogger.Properties.Resources.download;
			this.btnReadData.Name = "btnReadData";
			this.btnReadData.UseVisualStyleBackColor = true;
			this.btnReadData.Click += new System.EventHandler(this.ClickedBtnReadData);
			// 
			// txtStatusMsg
			// 
			this.txtStatusMsg.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			resources.ApplyResources(this.txtStatusMsg, "txtStatusMsg");
			this.txtStatusMsg.Name = "txtStatusMsg";
			// 
			// btnGoToLogFolder
			// 
			resources.ApplyResources(this.btnGoToLogFolder, "btnGoToLogFolder");
			this.btnGoToLogFolder.Name = "btnGoToLogFolder";
			this.btnGoToLogFolder.UseVisualStyleBackColor = true;
			this.btnGoToLogFolder.Click += new System.EventHandler(this.ClickedBtnGoToLogFolder);
			// 
			// btnGoToDumpFolder
			// 
			resources.ApplyResources(this.btnGoToDumpFolder, "btnGoToDumpFolder");
			this.btnGoToDumpFolder.Name = "btnGoToDumpFolder";
			this.btnGoToDumpFolder.UseVisualStyleBackColor = true;
			this.btnGoToDumpFolder.Click += new System.EventHandler(this.ClickedBtnGoToDumpFolder);
			// 
			// btnReadDataReverse
			// 
			resources.ApplyResources(this.btnReadDataReverse, "btnReadDataReverse");
			this.btnReadDataReverse.Image = global::ECULogger.Properties.Resources.download;
			this.btnReadDataReverse.Name = "btnReadDataReverse";
			this.btnReadDataReverse.UseVisualStyleBackColor = true;
			this.btnReadDataReverse.Click += new System.EventHandler(this.ClickedBtnReadDataReverse);
			// 
			// labelDownloadDataRev
			// 
			resources.ApplyResources(this.labelDownloadDataRev, "labelDownloadDataRev");
			this.labelDownloadDataRev.Name = "labelDownloadDataRev";
			// 
			// labelDownloadData
			// 
			resources.ApplyResources(this.labelDownloadData, "labelDownloadData");
			this.labelDownloadData.Name = "labelDownloadData";
			// 
			// labelReadConfig
			// 
			resources.ApplyResources(this.labelReadConfig, "labelReadConfig");
			this.labelReadConfig.Name = "labelReadConfig";
			// 
			// labelWriteConfig
			// 
			resources.ApplyResources(this.labelWriteConfig, "labelWriteConfig");
			this.labelWriteConfig.Name = "labelWriteConfig";
			// 
			// layoutMainScreen
			// 
			resources.ApplyResources(this.layoutMainScreen, "layoutMainScreen");
			this.layoutMainScreen.Controls.Add(this.tableLayoutPanel2, 1, 0);
			this.layoutMainScreen.Controls.Add(this.groupDeviceDatabase, 0, 0);
			this.layoutMainScreen.Controls.Add(this.groupLoggerConfig, 2, 0);
			this.layoutMainScreen.Name = "layoutMainScreen";
			// 
			// tableLayoutPanel2
			// 
			resources.ApplyResources(this.tableLayoutPanel2, "tableLayoutPanel2");
			this.tableLayoutPanel2.Controls.Add(this.btnCollapseDatabase, 0, 0);
			this.tableLayoutPanel2.Controls.Add(this.btnRemoveChannel, 0, 1);
			this.tableLayoutPanel2.Controls.Add(this.btnGoToLogFolder, 0, 5);
			this.tableLayoutPanel2.Controls.Add(this.btnGoToDumpFolder, 0, 4);
			this.tableLayoutPanel2.Controls.Add(this.btnAddChannel, 0, 2);
			this.tableLayoutPanel2.Controls.Add(this.btnRemoveOffsetCorrectable, 0, 3);
			this.tableLayoutPanel2.Name = "tableLayoutPanel2";
			// 
			// btnCollapseDatabase
			// 
			resources.ApplyResources(this.btnCollapseDatabase, "btnCollapseDatabase");
			this.btnCollapseDatabase.Name = "btnCollapseDatabase";
			this.btnCollapseDatabase.UseVisualStyleBackColor = true;
			this.btnCollapseDatabase.Click += new System.EventHandler(this.btnOnClickCollapseDatabase);
			// 
			// groupDeviceDatabase
			// 
			this.groupDeviceDatabase.Controls.Add(this.tableLayoutPanel1);
			resources.ApplyResources(this.groupDeviceDatabase, "groupDeviceDatabase");
			this.groupDeviceDatabase.Name = "groupDeviceDatabase";
			this.groupDeviceDatabase.TabStop = false;
			// 
			// tableLayoutPanel1
			// 
			resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
			this.tableLayoutPanel1.Controls.Add(this.labelChannelNotes, 0, 2);
			this.tableLayoutPanel1.Controls.Add(this.txtChannelNotes, 0, 3);
			this.tableLayoutPanel1.Controls.Add(this.lstViewChannels, 0, 1);
			this.tableLayoutPanel1.Controls.Add(this.tableLayoutPanel3, 0, 0);
			this.tableLayoutPanel1.Name = "tableLayoutPanel1";
			// 
			// tableLayoutPanel3
			// 
			resources.ApplyResources(this.tableLayoutPanel3, "tableLayoutPanel3");
			this.tableLayoutPanel3.Controls.Add(this.tableLayoutPanel4, 0, 0);
			this.tableLayoutPanel3.Controls.Add(this.layoutDatabaseFiltering, 1, 0);
			this.tableLayoutPanel3.Name = "tableLayoutPanel3";
			// 
			// tableLayoutPanel4
			// 
			resources.ApplyResources(this.tableLayoutPanel4, "tableLayoutPanel4");
			this.tableLayoutPanel4.Controls.Add(this.tableLayoutPanel6, 0, 0);
			this.tableLayoutPanel4.Controls.Add(this.tableLayoutPanel7, 0, 1);
			this.tableLayoutPanel4.Name = "tableLayoutPanel4";
			// 
			// tableLayoutPanel6
			// 
			resources.ApplyResources(this.tableLayoutPanel6, "tableLayoutPanel6");
			this.tableLayoutPanel6.Controls.Add(this.cmbDeviceDatabase, 1, 0);
			this.tableLayoutPanel6.Controls.Add(this.btnDeviceDatabase, 0, 0);
			this.tableLayoutPanel6.Name = "tableLayoutPanel6";
			// 
			// tableLayoutPanel7
			// 
			resources.ApplyResources(this.tableLayoutPanel7, "tableLayoutPanel7");
			this.tableLayoutPanel7.Controls.Add(this.edtSearchChannel, 0, 0);
			this.tableLayoutPanel7.Controls.Add(this.labelSearchChannel, 1, 0);
			this.tableLayoutPanel7.Name = "tableLayoutPanel7";
			// 
			// layoutDatabaseFiltering
			// 
			resources.ApplyResources(this.layoutDatabaseFiltering, "layoutDatabaseFiltering");
			this.layoutDatabaseFiltering.Controls.Add(this.btnRadioAll, 0, 0);
			this.layoutDatabaseFiltering.Controls.Add(this.btnRadioFiltered, 0, 1);
			this.layoutDatabaseFiltering.Controls.Add(this.btnRadioOffsetCorrectable, 0, 2);
			this.layoutDatabaseFiltering.Name = "layoutDatabaseFiltering";
			// 
			// groupLoggerConfig
			// 
			this.groupLoggerConfig.Controls.Add(this.layoutLoggerConfig);
			resources.ApplyResources(this.groupLoggerConfig, "groupLoggerConfig");
			this.groupLoggerConfig.Name = "groupLoggerConfig";
			this.groupLoggerConfig.TabStop = false;
			// 
			// layoutLoggerConfig
			// 
			resources.ApplyResources(this.layoutLoggerConfig, "layoutLoggerConfig");
			this.layoutLoggerConfig.Controls.Add(this.tableLayoutPanel9, 0, 0);
			this.layoutLoggerConfig.Controls.Add(this.tableLayoutPanel10, 0, 1);
			this.layoutLoggerConfig.Controls.Add(this.tableLayoutPanel11, 0, 2);
			this.layoutLoggerConfig.Controls.Add(this.tableLayoutPanel12, 0, 3);
			this.layoutLoggerConfig.Controls.Add(this.tableLayoutPanel13, 0, 5);
			this.layoutLoggerConfig.Controls.Add(this.lstViewSelectedChannels, 0, 4);
			this.layoutLoggerConfig.Controls.Add(this.lstViewOffsetCorrChannels, 0, 6);
			this.layoutLoggerConfig.Controls.Add(this.tableLayoutPanel14, 0, 7);
			this.layoutLoggerConfig.Controls.Add(this.tableLayoutPanel15, 0, 8);
			this.layoutLoggerConfig.Controls.Add(this.tableLayoutPanel17, 0, 9);
			this.layoutLoggerConfig.Name = "layoutLoggerConfig";
			// 
			// tableLayoutPanel9
			// 
			resources.ApplyResources(this.tableLayoutPanel9, "tableLayoutPanel9");
			this.tableLayoutPanel9.Controls.Add(this.btnLoadConfigFile, 0, 0);
			this.tableLayoutPanel9.Controls.Add(this.cmbLoggerConfigFile, 1, 0);
			this.tableLayoutPanel9.Name = "tableLayoutPanel9";
			// 
			// tableLayoutPanel10
			// 
			resources.ApplyResources(this.tableLayoutPanel10, "tableLayoutPanel10");
			this.tableLayoutPanel10.Controls.Add(this.btnSaveConfigFile, 0, 0);
			this.tableLayoutPanel10.Controls.Add(this.btnNewConfigFile, 1, 0);
			this.tableLayoutPanel10.Name = "tableLayoutPanel10";
			// 
			// tableLayoutPanel11
			// 
			resources.ApplyResources(this.tableLayoutPanel11, "tableLayoutPanel11");
			this.tableLayoutPanel11.Controls.Add(this.labelMaxTimeCapture, 0, 0);
			this.tableLayoutPanel11.Controls.Add(this.txtMaxTimeCapture, 1, 0);
			this.tableLayoutPanel11.Controls.Add(this.labelTotalChannelCnt, 2, 0);
			this.tableLayoutPanel11.Controls.Add(this.txtTotalChannelCnt, 3, 0);
			this.tableLayoutPanel11.Name = "tableLayoutPanel11";
			// 
			// tableLayoutPanel12
			// 
			resources.ApplyResources(this.tableLayoutPanel12, "tableLayoutPanel12");
			this.tableLayoutPanel12.Controls.Add(this.txt200HzChCnt, 0, 0);
			this.tableLayoutPanel12.Controls.Add(this.txt100HzChCnt, 1, 0);
			this.tableLayoutPanel12.Controls.Add(this.txt50HzChCnt, 2, 0);
			this.tableLayoutPanel12.Controls.Add(this.txt25HzChCnt, 3, 0);
			this.tableLayoutPanel12.Controls.Add(this.txt1HzChCnt, 7, 0);
			this.tableLayoutPanel12.Controls.Add(this.txt12HzChCnt, 4, 0);
			this.tableLayoutPanel12.Controls.Add(this.txt3HzChCnt, 6, 0);
			this.tableLayoutPanel12.Controls.Add(this.txt6HzChCnt, 5, 0);
			this.tableLayoutPanel12.Name = "tableLayoutPanel12";
			// 
			// tableLayoutPanel13
			// 
			resources.ApplyResources(this.tableLayoutPanel13, "tableLayoutPanel13");
			this.tableLayoutPanel13.Controls.Add(this.btnCollapseOffsetCorrChannels, 0, 0);
			this.tableLayoutPanel13.Controls.Add(this.btnSelectOffsetCorrectable, 1, 0);
			this.tableLayoutPanel13.Controls.Add(this.txtTitleOffsetCorrChannels, 2, 0);
			this.tableLayoutPanel13.Controls.Add(this.btnDeselectOffsetCorrectable, 3, 0);
			this.tableLayoutPanel13.Name = "tableLayoutPanel13";
			// 
			// tableLayoutPanel14
			// 
			resources.ApplyResources(this.tableLayoutPanel14, "tableLayoutPanel14");
			this.tableLayoutPanel14.Controls.Add(this.labelTriggerMode, 0, 0);
			this.tableLayoutPanel14.Controls.Add(this.labelTriggerChannel, 1, 0);
			this.tableLayoutPanel14.Controls.Add(this.labelLoggerDelay, 2, 0);
			this.tableLayoutPanel14.Name = "tableLayoutPanel14";
			// 
			// tableLayoutPanel15
			// 
			resources.ApplyResources(this.tableLayoutPanel15, "tableLayoutPanel15");
			this.tableLayoutPanel15.Controls.Add(this.cmbTriggerMode, 0, 0);
			this.tableLayoutPanel15.Controls.Add(this.cmbTriggerChannel, 1, 0);
			this.tableLayoutPanel15.Controls.Add(this.tableLayoutPanel16, 2, 0);
			this.tableLayoutPanel15.Name = "tableLayoutPanel15";
			// 
			// tableLayoutPanel16
			// 
			resources.ApplyResources(this.tableLayoutPanel16, "tableLayoutPanel16");
			this.tableLayoutPanel16.Controls.Add(this.label6, 1, 0);
			this.tableLayoutPanel16.Controls.Add(this.edtStopLoggerDelay, 0, 0);
			this.tableLayoutPanel16.Name = "tableLayoutPanel16";
			// 
			// tableLayoutPanel17
			// 
			resources.ApplyResources(this.tableLayoutPanel17, "tableLayoutPanel17");
			this.tableLayoutPanel17.Controls.Add(this.labelLoggerActivation, 0, 0);
			this.tableLayoutPanel17.Controls.Add(this.tableLayoutPanel18, 1, 0);
			this.tableLayoutPanel17.Name = "tableLayoutPanel17";
			// 
			// tableLayoutPanel18
			// 
			resources.ApplyResources(this.tableLayoutPanel18, "tableLayoutPanel18");
			this.tableLayoutPanel18.Controls.Add(this.tableLayoutPanel19, 0, 0);
			this.tableLayoutPanel18.Controls.Add(this.tableLayoutPanel20, 0, 1);
			this.tableLayoutPanel18.Name = "tableLayoutPanel18";
			// 
			// tableLayoutPanel19
			// 
			resources.ApplyResources(this.tableLayoutPanel19, "tableLayoutPanel19");
			this.tableLayoutPanel19.Controls.Add(this.labelTriggerLevelHigh, 0, 0);
			this.tableLayoutPanel19.Controls.Add(this.txtUnitThresholdHigh, 2, 0);
			this.tableLayoutPanel19.Controls.Add(this.edtTriggerThresHigh, 1, 0);
			this.tableLayoutPanel19.Name = "tableLayoutPanel19";
			// 
			// tableLayoutPanel20
			// 
			resources.ApplyResources(this.tableLayoutPanel20, "tableLayoutPanel20");
			this.tableLayoutPanel20.Controls.Add(this.txtUnitThresholdLow, 2, 0);
			this.tableLayoutPanel20.Controls.Add(this.labelTriggerLevelLow, 0, 0);
			this.tableLayoutPanel20.Controls.Add(this.edtTriggerThresLow, 1, 0);
			this.tableLayoutPanel20.Name = "tableLayoutPanel20";
			// 
			// tableLayoutPanel21
			// 
			resources.ApplyResources(this.tableLayoutPanel21, "tableLayoutPanel21");
			this.tableLayoutPanel21.Controls.Add(this.layoutMainScreen, 0, 4);
			this.tableLayoutPanel21.Controls.Add(this.tableLayoutPanel22, 0, 1);
			this.tableLayoutPanel21.Controls.Add(this.txtStatusMsg, 0, 0);
			this.tableLayoutPanel21.Controls.Add(this.tableLayoutPanel23, 0, 2);
			this.tableLayoutPanel21.Controls.Add(this.tableLayoutPanel5, 0, 3);
			this.tableLayoutPanel21.Name = "tableLayoutPanel21";
			// 
			// tableLayoutPanel22
			// 
			resources.ApplyResources(this.tableLayoutPanel22, "tableLayoutPanel22");
			this.tableLayoutPanel22.Controls.Add(this.btnWriteECUConfig, 0, 0);
			this.tableLayoutPanel22.Controls.Add(this.btnReadECUConfig, 1, 0);
			this.tableLayoutPanel22.Controls.Add(this.btnReadData, 2, 0);
			this.tableLayoutPanel22.Controls.Add(this.btnReadDataReverse, 3, 0);
			this.tableLayoutPanel22.Name = "tableLayoutPanel22";
			// 
			// tableLayoutPanel23
			// 
			resources.ApplyResources(this.tableLayoutPanel23, "tableLayoutPanel23");
			this.tableLayoutPanel23.Controls.Add(this.labelWriteConfig, 0, 0);
			this.tableLayoutPanel23.Controls.Add(this.labelDownloadDataRev, 3, 0);
			this.tableLayoutPanel23.Controls.Add(this.labelReadConfig, 1, 0);
			this.tableLayoutPanel23.Controls.Add(this.labelDownloadData, 2, 0);
			this.tableLayoutPanel23.Name = "tableLayoutPanel23";
			// 
			// tableLayoutPanel5
			// 
			resources.ApplyResources(this.tableLayoutPanel5, "tableLayoutPanel5");
			this.tableLayoutPanel5.Controls.Add(this.txtEcuTypeVerification, 0, 0);
			this.tableLayoutPanel5.Controls.Add(this.txtDatabaseEcuType, 0, 0);
			this.tableLayoutPanel5.Controls.Add(this.txtDeviceEcuType, 2, 0);
			this.tableLayoutPanel5.Name = "tableLayoutPanel5";
			// 
			// txtEcuTypeVerification
			// 
			resources.ApplyResources(this.txtEcuTypeVerification, "txtEcuTypeVerification");
			this.txtEcuTypeVerification.Name = "txtEcuTypeVerification";
			// 
			// txtDatabaseEcuType
			// 
			resources.ApplyResources(this.txtDatabaseEcuType, "txtDatabaseEcuType");
			this.txtDatabaseEcuType.Name = "txtDatabaseEcuType";
			// 
			// txtDeviceEcuType
			// 
			resources.ApplyResources(this.txtDeviceEcuType, "txtDeviceEcuType");
			this.txtDeviceEcuType.Name = "txtDeviceEcuType";
			// 
			// $this
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.tableLayoutPanel21);
			this.Icon = global::ECULogger.Properties.Resources.CAMERA;
			this.KeyPreview = true;
			this.Name = "CMainForm";
			this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.CMainForm_FormClosed);
			this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.OnKeyDownMainForm);
			this.layoutMainScreen.ResumeLayout(false);
			this.tableLayoutPanel2.ResumeLayout(false);
			this.groupDeviceDatabase.ResumeLayout(false);
			this.tableLayoutPanel1.ResumeLayout(false);
			this.tableLayoutPanel1.PerformLayout();
			this.tableLayoutPanel3.ResumeLayout(false);
			this.tableLayoutPanel4.ResumeLayout(false);
			this.tableLayoutPanel6.ResumeLayout(false);
			this.tableLayoutPanel7.ResumeLayout(false);
			this.tableLayoutPanel7.PerformLayout();
			this.layoutDatabaseFiltering.ResumeLayout(false);
			this.layoutDatabaseFiltering.PerformLayout();
			this.groupLoggerConfig.ResumeLayout(false);
			this.layoutLoggerConfig.ResumeLayout(false);
			this.tableLayoutPanel9.ResumeLayout(false);
			this.tableLayoutPanel10.ResumeLayout(false);
			this.tableLayoutPanel11.ResumeLayout(false);
			this.tableLayoutPanel11.PerformLayout();
			this.tableLayoutPanel12.ResumeLayout(false);
			this.tableLayoutPanel12.PerformLayout();
			this.tableLayoutPanel13.ResumeLayout(false);
			this.tableLayoutPanel13.PerformLayout();
			this.tableLayoutPanel14.ResumeLayout(false);
			this.tableLayoutPanel14.PerformLayout();
			this.tableLayoutPanel15.ResumeLayout(false);
			this.tableLayoutPanel16.ResumeLayout(false);
			this.tableLayoutPanel16.PerformLayout();
			this.tableLayoutPanel17.ResumeLayout(false);
			this.tableLayoutPanel17.PerformLayout();
			this.tableLayoutPanel18.ResumeLayout(false);
			this.tableLayoutPanel19.ResumeLayout(false);
			this.tableLayoutPanel19.PerformLayout();
			this.tableLayoutPanel20.ResumeLayout(false);
			this.tableLayoutPanel20.PerformLayout();
			this.tableLayoutPanel21.ResumeLayout(false);
			this.tableLayoutPanel22.ResumeLayout(false);
			this.tableLayoutPanel23.ResumeLayout(false);
			this.tableLayoutPanel23.PerformLayout();
			this.tableLayoutPanel5.ResumeLayout(false);
			this.tableLayoutPanel5.PerformLayout();
			this.ResumeLayout(false);
		}
	}
}
