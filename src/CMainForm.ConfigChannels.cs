/*
 * Keeps the two channel list views, selected and offset-correctable, in step with the
 * configuration in m_configfile. A column click on either list moves both sorters to the same
 * logical column and order, updates the Win32 header sort arrows of both lists, re-sorts
 * m_configfile and redraws both lists. LoadConfigChannels rebuilds the trigger controls and both
 * lists, checking each configured channel against m_devicedatabase by name and address.
 * LoadECUConfigChannels replaces m_configfile with channels read from m_ecuconfigfile, enriched
 * from a static-table database. SaveECUConfigChannels writes the other way, and the two buttons
 * move entries between the lists.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Timers;
using System.Drawing;
using System.Security.Policy;

#pragma warning disable 618

namespace ECULogger
{
    public partial class CMainForm : Form
    {
        /// <summary>
        /// Selected list columns are 0 icon, 1 name, 2 unit, 3 period, 4 description. The offset
        /// list has an extra offset column at 2, so its later columns sit one to the right.
        /// </summary>
        private void OnClickColumnLstSelectedChannels(object sender, ColumnClickEventArgs e)
        {
            // LVM_GETHEADER returns each list view's header control; the sort arrows live in the
            // header items' format bits.
            IntPtr intPtrSelChannels = SendMessage(lstViewSelectedChannels.Handle, LVM_GETHEADER, IntPtr.Zero, IntPtr.Zero);
            IntPtr intPtrCorrChannels = SendMessage(lstViewOffsetCorrChannels.Handle, LVM_GETHEADER, IntPtr.Zero, IntPtr.Zero);
            // The current sort columns are captured before any change so the old arrows can be
            // cleared below.
            IntPtr columnIndexSelChannels = new IntPtr(sorterListSelChannels.SortColumn);
            IntPtr columnIndexCorrChannels = new IntPtr(sorterListCorrChannels.SortColumn);

            // Clicks on the icon column do nothing.
            if (e.Column > 0) // (name, unit, period, description)
            {
                // A sort column of -1 means nothing is sorted yet, so there is no arrow to clear.
                // Each header's old column comes from its own sorter.
                if (sorterListSelChannels.SortColumn > -1)
                {
                    HDITEM hdiSelChannels = new HDITEM();
                    HDITEM hdiCorrChannels = new HDITEM();
                    // With HDI_FORMAT only fmt is transferred. Reading it first and writing it
                    // back keeps the other format bits, such as alignment, while the two sort bits
                    // are cleared.
                    hdiSelChannels.mask = HDI_FORMAT;
                    hdiCorrChannels.mask = HDI_FORMAT;
                    SendMessageITEM(intPtrSelChannels, HDM_GETITEM, columnIndexSelChannels, ref hdiSelChannels);
                    SendMessageITEM(intPtrCorrChannels, HDM_GETITEM, columnIndexCorrChannels, ref hdiCorrChannels);
                    hdiSelChannels.fmt &= ~(HDF_SORTDOWN | HDF_SORTUP);
                    hdiCorrChannels.fmt &= ~(HDF_SORTDOWN | HDF_SORTUP);
                    SendMessageITEM(intPtrSelChannels, HDM_SETITEM, columnIndexSelChannels, ref hdiSelChannels);
                    SendMessageITEM(intPtrCorrChannels, HDM_SETITEM, columnIndexCorrChannels, ref hdiCorrChannels);
                }
                int columnIndexNewSelChannels = e.Column; // unchanged
                // Maps the selected list column to the offset list column: name 1 stays 1, unit 2
                // becomes 3, period 3 becomes 4, description 4 becomes 5.
                int columnIndexNewCorrChannels = columnIndexNewSelChannels == 1 ? 1 : columnIndexNewSelChannels + 1;
                HDITEM hdiNewSelChannels = new HDITEM();
                HDITEM hdiNewCorrChannels = new HDITEM();
                hdiNewSelChannels.mask = HDI_FORMAT;
                hdiNewCorrChannels.mask = HDI_FORMAT;
                SendMessageITEM(intPtrSelChannels, HDM_GETITEM, new IntPtr(columnIndexNewSelChannels), ref hdiNewSelChannels);
                SendMessageITEM(intPtrCorrChannels, HDM_GETITEM, new IntPtr(columnIndexNewCorrChannels), ref hdiNewCorrChannels);
                // Clicking the current sort column flips the order; descending or any
                // non-ascending order becomes ascending. Both sorters and both arrows are always
                // set to the same order.
                if (columnIndexNewSelChannels == sorterListSelChannels.SortColumn)
                {
                    if (sorterListSelChannels.Order == SortOrder.Ascending)
                    {
                        sorterListCorrChannels.Order = SortOrder.Descending;
                        sorterListSelChannels.Order = SortOrder.Descending;
                        hdiNewSelChannels.fmt &= ~HDF_SORTUP;
                        hdiNewCorrChannels.fmt &= ~HDF_SORTUP;
                        hdiNewSelChannels.fmt |= HDF_SORTDOWN;
                        hdiNewCorrChannels.fmt |= HDF_SORTDOWN;
                    }
                    else
                    {
                        sorterListCorrChannels.Order = SortOrder.Ascending;
                        sorterListSelChannels.Order = SortOrder.Ascending;
                        hdiNewSelChannels.fmt &= ~HDF_SORTDOWN;
                        hdiNewCorrChannels.fmt &= ~HDF_SORTDOWN;
                        hdiNewSelChannels.fmt |= HDF_SORTUP;
                        hdiNewCorrChannels.fmt |= HDF_SORTUP;
                    }
                }
                else
                {
                    // A new column starts ascending on both lists, and both sorters store their
                    // own column index.
                    sorterListCorrChannels.SortColumn = columnIndexNewCorrChannels;
                    sorterListSelChannels.SortColumn = columnIndexNewSelChannels;
                    sorterListCorrChannels.Order = SortOrder.Ascending;
                    sorterListSelChannels.Order = SortOrder.Ascending;
                    hdiNewSelChannels.fmt &= ~HDF_SORTDOWN;
                    hdiNewCorrChannels.fmt &= ~HDF_SORTDOWN;
                    hdiNewSelChannels.fmt |= HDF_SORTUP;
                    hdiNewCorrChannels.fmt |= HDF_SORTUP;
                }
                // The updated arrow bits are written back to the newly sorted columns of both
                // headers.
                SendMessageITEM(intPtrSelChannels, HDM_SETITEM, new IntPtr(columnIndexNewSelChannels), ref hdiNewSelChannels);
                SendMessageITEM(intPtrCorrChannels, HDM_SETITEM, new IntPtr(columnIndexNewCorrChannels), ref hdiNewCorrChannels);

                // Perform the sort with these new sort options.
                if (sorterListSelChannels.SortColumn == 4)
                    m_configfile.SortChannelsByDesc(sorterListSelChannels.Order);
                else if (sorterListSelChannels.SortColumn == 3)
                    m_configfile.SortChannelsBySpeed(sorterListSelChannels.Order);
                else if (sorterListSelChannels.SortColumn == 2)
                    m_configfile.SortChannelsByUnit(sorterListSelChannels.Order);
                else if (sorterListSelChannels.SortColumn == 1)
                    m_configfile.SortChannelsByName(sorterListSelChannels.Order);
                // The sort is dispatched on the selected list's column numbering (4 description, 3
                // period, 2 unit, 1 name). Both lists are then redrawn from m_configfile, so the
                // offset list follows the same order.
                LoadConfigChannels();
            }
        }

        /// <summary>
        /// Mirror of the selected list handler for clicks on the offset list. Offset list columns
        /// map back with name 1 staying 1 and every later column shifted one to the left.
        /// </summary>
        private void OnClickColumnLstOffsetCorrChannels(object sender, ColumnClickEventArgs e)
        {
            IntPtr intPtrSelChannels = SendMessage(lstViewSelectedChannels.Handle, LVM_GETHEADER, IntPtr.Zero, IntPtr.Zero);
            IntPtr intPtrCorrChannels = SendMessage(lstViewOffsetCorrChannels.Handle, LVM_GETHEADER, IntPtr.Zero, IntPtr.Zero);
            IntPtr columnIndexSelChannels = new IntPtr(sorterListSelChannels.SortColumn);
            IntPtr columnIndexCorrChannels = new IntPtr(sorterListCorrChannels.SortColumn);

            // The icon column 0 and the offset column 2 are not sortable and are ignored.
            if (e.Column > 0 && e.Column != 2) // (name, offset, unit, period, description), not offset
            {
                // Here the guard checks the offset list's sorter, but clearing still uses each
                // header's own stored column.
                if (sorterListCorrChannels.SortColumn > -1)
                {
                    HDITEM hdiSelChannels = new HDITEM();
                    HDITEM hdiCorrChannels = new HDITEM();
                    hdiSelChannels.mask = HDI_FORMAT;
                    hdiCorrChannels.mask = HDI_FORMAT;
                    SendMessageITEM(intPtrSelChannels, HDM_GETITEM, columnIndexSelChannels, ref hdiSelChannels);
                    SendMessageITEM(intPtrCorrChannels, HDM_GETITEM, columnIndexCorrChannels, ref hdiCorrChannels);
                    hdiSelChannels.fmt &= ~(HDF_SORTDOWN | HDF_SORTUP);
                    hdiCorrChannels.fmt &= ~(HDF_SORTDOWN | HDF_SORTUP);
                    SendMessageITEM(intPtrSelChannels, HDM_SETITEM, columnIndexSelChannels, ref hdiSelChannels);
                    SendMessageITEM(intPtrCorrChannels, HDM_SETITEM, columnIndexCorrChannels, ref hdiCorrChannels);
                }
                int columnIndexNewCorrChannels = e.Column; // unchanged
                // For example, unit 3 maps to 2, period 4 to 3, and description 5 to 4.
                int columnIndexNewSelChannels = columnIndexNewCorrChannels == 1 ? 1 : columnIndexNewCorrChannels - 1;
                HDITEM hdiNewSelChannels = new HDITEM();
                HDITEM hdiNewCorrChannels = new HDITEM();
                hdiNewSelChannels.mask = HDI_FORMAT;
                hdiNewCorrChannels.mask = HDI_FORMAT;
                SendMessageITEM(intPtrSelChannels, HDM_GETITEM, new IntPtr(columnIndexNewSelChannels), ref hdiNewSelChannels);
                SendMessageITEM(intPtrCorrChannels, HDM_GETITEM, new IntPtr(columnIndexNewCorrChannels), ref hdiNewCorrChannels);
                if (columnIndexNewCorrChannels == sorterListCorrChannels.SortColumn)
                {
                    if (sorterListCorrChannels.Order == SortOrder.Ascending)
                    {
                        sorterListCorrChannels.Order = SortOrder.Descending;
                        sorterListSelChannels.Order = SortOrder.Descending;
                        hdiNewSelChannels.fmt &= ~HDF_SORTUP;
                        hdiNewCorrChannels.fmt &= ~HDF_SORTUP;
                        hdiNewSelChannels.fmt |= HDF_SORTDOWN;
                        hdiNewCorrChannels.fmt |= HDF_SORTDOWN;
                    }
                    else
                    {
                        sorterListCorrChannels.Order = SortOrder.Ascending;
                        sorterListSelChannels.Order = SortOrder.Ascending;
                        hdiNewSelChannels.fmt &= ~HDF_SORTDOWN;
                        hdiNewCorrChannels.fmt &= ~HDF_SORTDOWN;
                        hdiNewSelChannels.fmt |= HDF_SORTUP;
                        hdiNewCorrChannels.fmt |= HDF_SORTUP;
                    }
                }
                else
                {
                    sorterListCorrChannels.SortColumn = columnIndexNewCorrChannels;
                    sorterListSelChannels.SortColumn = columnIndexNewSelChannels;
                    sorterListCorrChannels.Order = SortOrder.Ascending;
                    sorterListSelChannels.Order = SortOrder.Ascending;
                    hdiNewSelChannels.fmt &= ~HDF_SORTDOWN;
                    hdiNewCorrChannels.fmt &= ~HDF_SORTDOWN;
                    hdiNewSelChannels.fmt |= HDF_SORTUP;
                    hdiNewCorrChannels.fmt |= HDF_SORTUP;
                }
                SendMessageITEM(intPtrSelChannels, HDM_SETITEM, new IntPtr(columnIndexNewSelChannels), ref hdiNewSelChannels);
                SendMessageITEM(intPtrCorrChannels, HDM_SETITEM, new IntPtr(columnIndexNewCorrChannels), ref hdiNewCorrChannels);

                // Perform the sort with these new sort options.
                if (sorterListSelChannels.SortColumn == 4)
                    m_configfile.SortChannelsByDesc(sorterListCorrChannels.Order);
                else if (sorterListSelChannels.SortColumn == 3)
                    m_configfile.SortChannelsBySpeed(sorterListCorrChannels.Order);
                else if (sorterListSelChannels.SortColumn == 2)
                    m_configfile.SortChannelsByUnit(sorterListCorrChannels.Order);
                else if (sorterListSelChannels.SortColumn == 1)
                    m_configfile.SortChannelsByName(sorterListCorrChannels.Order);
                // The dispatch reads the mapped column from the selected list's sorter and the
                // order from the offset list's sorter; both click handlers always set the two
                // orders together.
                LoadConfigChannels();
            }
        }

        /// <summary>
        /// Rebuilds every channel-related control from m_configfile. It runs after sorting, loading
        /// and moving channels.
        /// </summary>
        private void LoadConfigChannels()
        {
            int i;
            // Raised for the whole rebuild and lowered only at the very end, after
            // UpdateGUIloggingSpeed.
            m_bUpdatingConfigFile = true;

            // update trigger channel pulldown menu
            cmbTriggerChannel.Items.Clear();
            // Cleared before refilling so no stale selection remains. The trigger mode's enum
            // value is used directly as the combo index, so the combo items must follow the enum
            // order.
            cmbTriggerChannel.SelectedIndex = -1;
            cmbTriggerMode.SelectedIndex = (int)m_configfile.GetTriggerMode();
            // Combo item i is configuration channel i, which lets a channel index be used as a
            // combo index and the reverse.
            for (i = 0; i < m_configfile.GetNrOfChannels(); i++)
                cmbTriggerChannel.Items.Add(m_configfile.GetChannel(i).channelName);
            if (m_configfile.GetTriggerMode() == triggermode_t.channel)
            {
                if (m_configfile.GetNrOfChannels() > 0)
                {
                    // The loop does not stop at a match, so if several channels are flagged the
                    // last one is selected.
                    for (i = 0; i < m_configfile.GetNrOfChannels(); i++)
                    {
                        if (m_configfile.IsTriggerChannel(i))
                            cmbTriggerChannel.SelectedIndex = i;
                    }
                    // When channel trigger mode has no flagged channel, the first channel is
                    // selected and also stored in the configuration as the trigger.
                    if (cmbTriggerChannel.SelectedIndex == -1)
                    {
                        cmbTriggerChannel.SelectedIndex = 0;
                        m_configfile.UpdateTriggerChannel(0);
                    }
                }
                cmbTriggerChannel.Enabled = true;
                edtTriggerThresLow.Text = String.Format("{0}", m_configfile.GetTriggerThresholdLow());
                edtTriggerThresLow.Enabled = true;
                edtTriggerThresHigh.Text = String.Format("{0}", m_configfile.GetTriggerThresholdHigh());
                edtTriggerThresHigh.Enabled = true;
                txtUnitThresholdLow.Text = m_configfile.GetTriggerUnit();
                txtUnitThresholdHigh.Text = m_configfile.GetTriggerUnit();
            }
            else
            {
                // Any mode other than channel clears and disables the channel and threshold
                // inputs.
                cmbTriggerChannel.Text = "";
                cmbTriggerChannel.Enabled = false;
                edtTriggerThresLow.Clear();
                edtTriggerThresLow.Enabled = false;
                edtTriggerThresHigh.Clear();
                edtTriggerThresHigh.Enabled = false;
                txtUnitThresholdLow.Text = "";
                txtUnitThresholdHigh.Text = "";
            }

            // update other config channel properties
            edtStopLoggerDelay.Text = String.Format("{0:0.00}", m_configfile.GetStopLoggerDelay());
            edtStopLoggerDelay.Enabled = true;

            // update all channels lists
            ChannelIcons_t icons = ChannelIcons_t.questionmark;
            // Scratch values shared by both list loops. icons is assigned on every path for each
            // row, so no value carries over from the previous row.
            uint addressConfig;
            uint addressDatabase;
            CConfigurationFile.channelinfo_t channel_info_ecu;
            CDeviceXML.Channel_t channel_info_database;
            bool bFoundChannel;

            // selected channels

            int[] selectedIndices = lstViewSelectedChannels.SelectedIndices.Cast<int>().ToArray();
            // The selected indices and Top are saved before Items.Clear and restored after the
            // refill, so a redraw keeps the user's selection where rows still exist.
            int selectedTop = lstViewSelectedChannels.Top;
            lstViewSelectedChannels.Items.Clear();
            for (i = 0; i < m_configfile.GetNrOfSelectedChannels(); i++)
            {
                ListViewItem li = new ListViewItem();
                channel_info_ecu = m_configfile.GetSelectedChannel(i);
                // Without a device database every row gets a question mark and nothing is logged.
                if (m_devicedatabase == null) icons = ChannelIcons_t.questionmark;
                else
                {
                    bFoundChannel = false;
                    // The search uses the unfiltered database list, so the name filter and sort
                    // order never hide a channel from this check.
                    for (int j = 0; j < m_devicedatabase.GetNrOfUnfilteredChannels(); j++)
                    {
                        channel_info_database = m_devicedatabase.GetUnfilteredChannel(j);
                        // Matching either the English or the Italian name lets a configuration
                        // saved in either language be recognised.
                        if (channel_info_database.VarNameEN.Equals(channel_info_ecu.channelName) || channel_info_database.VarNameIT.Equals(channel_info_ecu.channelName))
                        {
                            // The database key is the table index or the memory address depending
                            // on the database's mode. The configuration key depends on the
                            // configuration's own device type, so a static-table configuration
                            // compares databaseIndex, for example 12 against TabAdr 12.
                            if (m_devicedatabase.isStaticTableBased())
                                addressDatabase = channel_info_database.TabAdr;
                            else
                                addressDatabase = channel_info_database.Address;
                            if (m_configfile.GetDeviceType() == configfile_device_t.statictable)
                                addressConfig = channel_info_ecu.databaseIndex;
                            else
                                addressConfig = channel_info_ecu.channelAddress;
                            // An equal key gets a checkmark even when the sizes differ; a size
                            // difference is only logged as a warning. A different key gets a cross
                            // and an error log line.
                            if (addressDatabase == addressConfig)
                            {
                                icons = ChannelIcons_t.checkmark;
                                if (channel_info_database.NByte != channel_info_ecu.channelSize)
                                {
                                    logDebugMsg(String.Format("WARNING config channel {0} mismatch: size {1}bytes(config) {2}bytes(database)", channel_info_ecu.channelName, channel_info_ecu.channelSize, channel_info_database.NByte));
                                }
                            }
                            else
                            {
                                icons = ChannelIcons_t.cross;
                                logDebugMsg(String.Format("ERROR config channel {0} mismatch: address 0x{1:x8}(config) 0x{2:x8}(database) and size {3}bytes(config) {4}bytes(database)", channel_info_ecu.channelName, addressConfig, addressDatabase, channel_info_ecu.channelSize, channel_info_database.NByte));
                            }
                            // The first name match decides the icon; later database entries are
                            // not examined.
                            bFoundChannel = true;
                            break;
                        }
                    }
                    if (bFoundChannel == false)
                    {
                        icons = ChannelIcons_t.questionmark;
                        logDebugMsg("WARNING config channel " + channel_info_ecu.channelName + " not found in database");
                    }
                }
                // Trigger icon variants are used only in channel trigger mode. Each base icon maps
                // to its trigger twin.
                if (m_configfile.IsTriggerSelectedChannel(i) && m_configfile.GetTriggerMode() == triggermode_t.channel)
                {
                    if (icons == ChannelIcons_t.checkmark)
                    {
                        icons = ChannelIcons_t.checkmarktrigger;
                    }
                    else if (icons == ChannelIcons_t.cross)
                    {
                        icons = ChannelIcons_t.crosstrigger;
                    }
                    else if (icons == ChannelIcons_t.questionmark)
                    {
                        icons = ChannelIcons_t.questionmarktrigger;
                    }
                }
                // The enum value is used as an image list index, so the image list must follow the
                // ChannelIcons_t order. A cross row gets the error color and a question mark row
                // the warning color; a checkmark row keeps the default.
                li.ImageIndex = (int)icons;
                if (icons == ChannelIcons_t.cross || icons == ChannelIcons_t.crosstrigger)
                    li.BackColor = Color.FromArgb((int) chErrorColor);
                else if (icons == ChannelIcons_t.questionmark || icons == ChannelIcons_t.questionmarktrigger)
                    li.BackColor = Color.FromArgb((int)chWarningColor);

                li.SubItems.Add(channel_info_ecu.channelName);
                li.SubItems.Add(channel_info_ecu.unit);
                uint freq;
                // selectedSpeed is treated as a period, with each band doubling the previous one.
                // For example, 5 shows 200 Hz, 25 shows 50 Hz, 100 shows 12 Hz, and 700 or more
                // shows 1 Hz.
                if (channel_info_ecu.selectedSpeed < 10)
                    freq = 200;
                else if (channel_info_ecu.selectedSpeed < 20)
                    freq = 100;
                else if (channel_info_ecu.selectedSpeed < 40)
                    freq = 50;
                else if (channel_info_ecu.selectedSpeed < 80)
                    freq = 25;
                else if (channel_info_ecu.selectedSpeed < 160)
                    freq = 12;
                else if (channel_info_ecu.selectedSpeed < 320)
                    freq = 6;
                else if (channel_info_ecu.selectedSpeed < 640)
                    freq = 3;
                else
                    freq = 1;
                li.SubItems.Add(String.Format( "{0} Hz", freq ));
                li.SubItems.Add(channel_info_ecu.channelDescription);
                lstViewSelectedChannels.Items.Add(li);
            }
            // Name and unit columns fit their content when rows exist, and the header text when
            // the list is empty.
            lstViewSelectedChannels.Columns[1].AutoResize(m_configfile.GetNrOfSelectedChannels() > 0 ? ColumnHeaderAutoResizeStyle.ColumnContent : ColumnHeaderAutoResizeStyle.HeaderSize);
            lstViewSelectedChannels.Columns[2].AutoResize(m_configfile.GetNrOfSelectedChannels() > 0 ? ColumnHeaderAutoResizeStyle.ColumnContent : ColumnHeaderAutoResizeStyle.HeaderSize);
            // Saved indices beyond the new row count are skipped.
            foreach (int id in selectedIndices)
                if (id < lstViewSelectedChannels.Items.Count) lstViewSelectedChannels.Items[id].Selected = true;
            lstViewSelectedChannels.Top = selectedTop;

            // offset correctable channel list

            int[] correctableIndices = lstViewOffsetCorrChannels.SelectedIndices.Cast<int>().ToArray();
            // Same save, refill and restore as the selected list. The database check and icon
            // logic below are identical; only the column layout differs.
            int correctableTop = lstViewOffsetCorrChannels.Top;
            lstViewOffsetCorrChannels.Items.Clear();
            for (i = 0; i < m_configfile.GetNrOfOffsetCorrChannels(); i++)
            {
                ListViewItem li = new ListViewItem();
                channel_info_ecu = m_configfile.GetOffsetCorrectableChannel(i);
                if (m_devicedatabase == null) icons = ChannelIcons_t.questionmark;
                else
                {
                    bFoundChannel = false;
                    for (int j = 0; j < m_devicedatabase.GetNrOfUnfilteredChannels(); j++)
                    {
                        channel_info_database = m_devicedatabase.GetUnfilteredChannel(j);
                        if (channel_info_database.VarNameEN.Equals(channel_info_ecu.channelName) || channel_info_database.VarNameIT.Equals(channel_info_ecu.channelName))
                        {
                            if (m_devicedatabase.isStaticTableBased())
                                addressDatabase = channel_info_database.TabAdr;
                            else
                                addressDatabase = channel_info_database.Address;
                            if (m_configfile.GetDeviceType() == configfile_device_t.statictable)
                                addressConfig = channel_info_ecu.databaseIndex;
                            else
                                addressConfig = channel_info_ecu.channelAddress;
                            if (addressDatabase == addressConfig)
                            {
                                icons = ChannelIcons_t.checkmark;
                                if (channel_info_database.NByte != channel_info_ecu.channelSize)
                                {
                                    logDebugMsg(String.Format("WARNING config channel {0} mismatch: size {1}bytes(config) {2}bytes(database)", channel_info_ecu.channelName, channel_info_ecu.channelSize, channel_info_database.NByte));
                                }
                            }
                            else
                            {
                                icons = ChannelIcons_t.cross;
                                logDebugMsg(String.Format("ERROR config channel {0} mismatch: address 0x{1:x8}(config) 0x{2:x8}(database) and size {3}bytes(config) {4}bytes(database)", channel_info_ecu.channelName, addressConfig, addressDatabase, channel_info_ecu.channelSize, channel_info_database.NByte));
                            }
                            bFoundChannel = true;
                            break;
                        }
                    }
                    if (bFoundChannel == false)
                    {
                        icons = ChannelIcons_t.questionmark;
                        logDebugMsg("WARNING config channel " + channel_info_ecu.channelName + " not found in database");
                    }
                }
                if (m_configfile.IsTriggerOffsetCorrectableChannel(i) && m_configfile.GetTriggerMode() == triggermode_t.channel)
                {
                    if (icons == ChannelIcons_t.checkmark)
                    {
                        icons = ChannelIcons_t.checkmarktrigger;
                    }
                    else if (icons == ChannelIcons_t.cross)
                    {
                        icons = ChannelIcons_t.crosstrigger;
                    }
                    else if (icons == ChannelIcons_t.questionmark)
                    {
                        icons = ChannelIcons_t.questionmarktrigger;
                    }
                }
                // In this list the name sub-item follows the icon, then comes the offset column,
                // so the unit lands in column 3.
                li.ImageIndex = (int)icons;
                li.SubItems.Add(channel_info_ecu.channelName);
                if (icons == ChannelIcons_t.cross || icons == ChannelIcons_t.crosstrigger)
                    li.BackColor = Color.FromArgb((int)chErrorColor);
                else if (icons == ChannelIcons_t.questionmark || icons == ChannelIcons_t.questionmarktrigger)
                    li.BackColor = Color.FromArgb((int)chWarningColor);
                // The offset column shows zeroconst with two decimals, or "-" when channelAddress
                // is uint.MaxValue. LoadECUConfigChannels gives every channel it reads that value.
                if (channel_info_ecu.channelAddress != uint.MaxValue)
                    li.SubItems.Add(String.Format("{0:0.00}", channel_info_ecu.zeroconst));
                else
                    li.SubItems.Add("-");
                li.SubItems.Add(channel_info_ecu.unit);
                uint freq;
                if (channel_info_ecu.selectedSpeed < 10)
                    freq = 200;
                else if (channel_info_ecu.selectedSpeed < 20)
                    freq = 100;
                else if (channel_info_ecu.selectedSpeed < 40)
                    freq = 50;
                else if (channel_info_ecu.selectedSpeed < 80)
                    freq = 25;
                else if (channel_info_ecu.selectedSpeed < 160)
                    freq = 12;
                else if (channel_info_ecu.selectedSpeed < 320)
                    freq = 6;
                else if (channel_info_ecu.selectedSpeed < 640)
                    freq = 3;
                else
                    freq = 1;
                li.SubItems.Add(String.Format( "{0} Hz", freq ));
                li.SubItems.Add(channel_info_ecu.channelDescription);
                lstViewOffsetCorrChannels.Items.Add(li);
            }
            // Columns 1 (name) and 3 (unit) are autosized here, matching the offset list layout.
            lstViewOffsetCorrChannels.Columns[1].AutoResize(m_configfile.GetNrOfOffsetCorrChannels() > 0 ? ColumnHeaderAutoResizeStyle.ColumnContent : ColumnHeaderAutoResizeStyle.HeaderSize);
            lstViewOffsetCorrChannels.Columns[3].AutoResize(m_configfile.GetNrOfOffsetCorrChannels() > 0 ? ColumnHeaderAutoResizeStyle.ColumnContent : ColumnHeaderAutoResizeStyle.HeaderSize);
            foreach (int id in correctableIndices)
                if (id < lstViewOffsetCorrChannels.Items.Count) lstViewOffsetCorrChannels.Items[id].Selected = true;
            lstViewOffsetCorrChannels.Top = correctableTop;

            // An empty list gets one placeholder row and is disabled, so it shows a message
            // instead of nothing. Count checks elsewhere must allow for this extra row.
            if (lstViewSelectedChannels.Items.Count > 0)
                lstViewSelectedChannels.Enabled = true;
            else
            {
                ListViewItem li = new ListViewItem();
                li.SubItems.Add("no channels loaded");
                lstViewSelectedChannels.Items.Add(li);
                lstViewSelectedChannels.Enabled = false;
            }
            if (lstViewOffsetCorrChannels.Items.Count > 0)
                lstViewOffsetCorrChannels.Enabled = true;
            else
            {
                ListViewItem li = new ListViewItem();
                li.SubItems.Add("no channels loaded");
                lstViewOffsetCorrChannels.Items.Add(li);
                lstViewOffsetCorrChannels.Enabled = false;
            }

            // The channel count is appended to the title only while the offset panel is collapsed.
            txtTitleOffsetCorrChannels.Text = strings.txtOffsetCorrChannels + (mCollapsedOffsetCorrChannels ? String.Format(": {0}", m_configfile.GetNrOfOffsetCorrChannels()) : "");

            UpdateGUIloggingSpeed(false);

            m_bUpdatingConfigFile = false;
        }

        /// <summary>
        /// Builds a fresh configuration from the channels, trigger and stop delay read from the ECU
        /// into m_ecuconfigfile. When the device database uses a static table, each channel is also
        /// enriched with database names, descriptions and limits.
        /// </summary>
        private void LoadECUConfigChannels()
        {
            // m_configfile is replaced outright, and its device type is set to static table so
            // channels are keyed by databaseIndex.
            m_configfile = new CConfigurationFile(m_tempfile);
            m_configfile.SetDeviceType(configfile_device_t.statictable, null);

            CConfigurationFile.channelinfo_t channel_info_config;
            CECUConfiguration.datainfo_t channel_info_ecu;
            CDeviceXML.Channel_t channel_info_database;

            uint thrhigh, thrlow;

            int j;
            // The channel limit comes from the database when known, otherwise from the ECU
            // configuration constant. Offset-correctable channels get half of it, so 40 gives 40
            // and 20.
            uint maxselcnt = database_maxchannels > 0 ? (uint)database_maxchannels : CECUConfiguration.ECUCONFIG_MAX_CHANNELS;
            uint maxoffcnt = database_maxchannels > 0 ? (uint)database_maxchannels / 2 : CECUConfiguration.ECUCONFIG_MAX_CHANNELS / 2;
            for (j = 0; j < m_ecuconfigfile.GetChannelCount(); j++)
            {
                channel_info_ecu = m_ecuconfigfile.GetChannelInfo(j);
                channel_info_config = new CConfigurationFile.channelinfo_t();
                // ECU channels carry only a table index. channelAddress is set to uint.MaxValue,
                // which the offset list shows as "-".
                channel_info_config.databaseIndex = (uint) channel_info_ecu.addr;
                channel_info_config.channelAddress = uint.MaxValue;
                channel_info_config.channelDescription = "";
                channel_info_config.channelName = channel_info_ecu.name;
                channel_info_config.channelSize = channel_info_ecu.size;
                // The complement2 flag overrides the stored type and makes the channel signed.
                channel_info_config.channelType = channel_info_ecu.complement2 ? channeltype_t.decimalsigned : channel_info_ecu.channelType;
                channel_info_config.factoryName = "";
                channel_info_config.gain1 = channel_info_ecu.gain1;
                channel_info_config.gain2 = channel_info_ecu.gain2;
                channel_info_config.offset1 = channel_info_ecu.offset1;
                channel_info_config.offset2 = channel_info_ecu.offset2;
                channel_info_config.selectedSpeed = channel_info_ecu.selPeriodSampling;
                channel_info_config.typicalSpeed = channel_info_ecu.maxPeriodSampling;
                channel_info_config.unit = channel_info_ecu.unit;
                channel_info_config.zeroconst = channel_info_ecu.zeroconst;
                channel_info_config.zeroflag = channel_info_ecu.zeroflag;
                channel_info_config.channelNotes = "";
                // Default limits come from the raw range: a signed 2- or 4-byte channel uses
                // -0x8000..0x7FFF and a 1-byte one -0x80..0x7F. For an unsigned channel, min is
                // the formula at x = 0; with gain1 0.1, offset1 0, gain2 0, offset2 1 that gives
                // min 0 and max 0.1*32767 = 3276.7.
                if (channel_info_config.channelType == channeltype_t.decimalsigned)
                {
                    // unchecked stores the negative limit as its two's complement in a uint:
                    // 0xFFFF8000, or 0xFFFFFF80 for one byte.
                    thrlow = (channel_info_config.channelSize == 4 || channel_info_config.channelSize == 2) ? unchecked((uint)-0x8000) : unchecked((uint)-0x80);
                    channel_info_config.thresholdlow = thrlow;
                    float c = (channel_info_config.channelSize == 4 || channel_info_config.channelSize == 2) ? -0x8000 : -0x80;
                    channel_info_config.min = (channel_info_config.gain1 * c + channel_info_config.offset1) / (channel_info_config.gain2 * c + channel_info_config.offset2);
                }
                else
                {
                    thrlow = 0;
                    channel_info_config.thresholdlow = thrlow;
                    channel_info_config.min = channel_info_config.offset1 / channel_info_config.offset2;
                }
                if (channel_info_config.channelType == channeltype_t.decimalsigned)
                {
                    thrhigh = (channel_info_config.channelSize == 4 || channel_info_config.channelSize == 2) ? (uint)0x7FFF : (uint)0x7F;
                    channel_info_config.thresholdhigh = thrhigh;
                    float c = (channel_info_config.channelSize == 4 || channel_info_config.channelSize == 2) ? 0x7FFF : 0x7F;
                    channel_info_config.max = (channel_info_config.gain1 * c + channel_info_config.offset1) / (channel_info_config.gain2 * c + channel_info_config.offset2);
                }
                else
                {
                    // An unsigned channel uses the same positive limit as a signed one of its
                    // size.
                    thrhigh = (channel_info_config.channelSize == 4 || channel_info_config.channelSize == 2) ? (uint)0x7FFF : (uint)0x7F;
                    channel_info_config.thresholdhigh = thrhigh;
                    float c = (channel_info_config.channelSize == 4 || channel_info_config.channelSize == 2) ? 0x7FFF : 0x7F;
                    channel_info_config.max = (channel_info_config.gain1 * c + channel_info_config.offset1) / (channel_info_config.gain2 * c + channel_info_config.offset2);
                }

                // Enrichment only happens for a static-table database, where TabAdr can be
                // compared with the ECU table index.
                if (m_devicedatabase != null && m_devicedatabase.isStaticTableBased())
                {
                    for (int i = 0; i < m_devicedatabase.GetNrOfUnfilteredChannels(); i++)
                    {
                        channel_info_database = m_devicedatabase.GetUnfilteredChannel(i);
                        if (channel_info_database.TabAdr == channel_info_ecu.addr)
                        {
                            String a = channel_info_ecu.name;
                            String enname = channel_info_database.VarNameEN == null ? "" : channel_info_database.VarNameEN;
                            String itname = channel_info_database.VarNameIT == null ? "" : channel_info_database.VarNameIT;
                            // Only the first 15 characters of the ECU name are compared, as a
                            // prefix of either database name. For example,
                            // "EngineCoolantTemperature" is cut to "EngineCoolantTe" and matches a
                            // database name that starts with it.
                            if (a.Length > 15) a = a.Substring(0, 15);
                            if (itname.StartsWith(a) || enname.StartsWith(a))
                            {
                                // The scalings must be exactly equal as floats; any rounding
                                // difference rejects the candidate.
                                if (channel_info_database.scalingG1 == channel_info_ecu.gain1 &&
                                    channel_info_database.scalingO1 == channel_info_ecu.offset1 &&
                                    channel_info_database.scalingG2 == channel_info_ecu.gain2 &&
                                    channel_info_database.scalingO2 == channel_info_ecu.offset2)
                                {
                                    // VarName and Desc are in the UI language chosen when the
                                    // database was loaded.
                                    channel_info_config.channelName = channel_info_database.VarName;
                                    channel_info_config.channelDescription = channel_info_database.Desc;
                                    channel_info_config.unit = channel_info_database.Unit;
                                    channel_info_config.factoryName = channel_info_database.FactoryName;
                                    channel_info_config.channelType = channel_info_database.Type;
                                    channel_info_config.typicalSpeed = channel_info_database.LoggerMaxPer;
                                    channel_info_config.min = channel_info_database.Min;
                                    channel_info_config.max = channel_info_database.Max;
                                    channel_info_config.channelNotes = channel_info_database.Notes;

                                    // The scaling formula is inverted to find the raw value for
                                    // each engineering limit, x = (y*o2 - o1)/(g1 - y*g2), and 0.5
                                    // is added before truncating. For example, with gain1 0.1,
                                    // offset1 0, gain2 0, offset2 1 and Max 100, this gives
                                    // 1000.5, truncated to 1000.
                                    thrlow = (uint) ((channel_info_database.Min * channel_info_config.offset2 - channel_info_config.offset1) / (channel_info_config.gain1 - channel_info_database.Min * channel_info_config.gain2) + 0.5f);
                                    thrhigh = (uint) ((channel_info_database.Max * channel_info_config.offset2 - channel_info_config.offset1) / (channel_info_config.gain1 - channel_info_database.Max * channel_info_config.gain2) + 0.5f);
                                    if (channel_info_config.channelType == channeltype_t.decimalsigned)
                                    {
                                        // A signed low threshold is clamped to -0x8000
                                        // (0xFFFF8000). The high threshold is clamped to 0x7FFF in
                                        // both branches.
                                        channel_info_config.thresholdlow = (int)thrlow < -0x8000 ? 0xFFFF8000 : thrlow;
                                        channel_info_config.thresholdhigh = thrhigh > 0x7FFF ? 0x7FFF : thrhigh;
                                    }
                                    else
                                    {
                                        channel_info_config.thresholdlow = thrlow;
                                        channel_info_config.thresholdhigh = thrhigh > 0x7FFF ? 0x7FFF : thrhigh;
                                    }

                                    logDebugMsg(String.Format("match channel: config({0}, {1},  {2} {3} {4} {5}, {6}, {7}), database({8}, {9},  {10} {11} {12} {13}, {14})", channel_info_ecu.name, channel_info_ecu.unit, channel_info_ecu.gain1, channel_info_ecu.offset1, channel_info_ecu.gain2, channel_info_ecu.offset2, channel_info_ecu.channelType, channel_info_ecu.complement2, channel_info_database.VarName, channel_info_database.Unit, channel_info_database.scalingG1, channel_info_database.scalingO1, channel_info_database.scalingG2, channel_info_database.scalingO2, channel_info_database.Type));
                                    // An accepted candidate ends the database search for this
                                    // channel.
                                    break;
                                }
                            }
                            // Logged for every database entry with the same table index that is
                            // not accepted, whether the name or the scaling differed; the search
                            // then continues.
                            logDebugMsg(String.Format("no match channel: config({0}, {1},  {2} {3} {4} {5}, {6}, {7}), database({8}, {9},  {10} {11} {12} {13}, {14})", channel_info_ecu.name, channel_info_ecu.unit, channel_info_ecu.gain1, channel_info_ecu.offset1, channel_info_ecu.gain2, channel_info_ecu.offset2, channel_info_ecu.channelType, channel_info_ecu.complement2, channel_info_database.VarName, channel_info_database.Unit, channel_info_database.scalingG1, channel_info_database.scalingO1, channel_info_database.scalingG2, channel_info_database.scalingO2, channel_info_database.Type));
                        }
                    }
                }
                // Channels beyond the limit are dropped with a warning, and the remaining ECU
                // channels are still processed.
                if (m_configfile.GetNrOfChannels() < maxselcnt)
                {
                    m_configfile.AddChannel(channel_info_config, maxoffcnt);
                }
                else
                {
                    logDebugMsg(String.Format("WARNING - not able to add {0} to configuration list, already full (max {1} channels)", channel_info_config.channelName, maxselcnt));
                }
            }

            // The trigger channel is the first configuration channel whose table index equals the
            // ECU trigger address. If none matches, no trigger channel is set here, and
            // LoadConfigChannels later falls back to channel 0.
            m_configfile.SetTriggerMode(m_ecuconfigfile.GetTriggerMode());
            if (m_configfile.GetTriggerMode() == triggermode_t.channel)
            {
                short triggerchanneladdress = m_ecuconfigfile.GetTriggerChannelAddress();
                CConfigurationFile.channelinfo_t chinfo;
                for (j = 0; j < m_configfile.GetNrOfChannels(); j++)
                {
                    chinfo = m_configfile.GetChannel(j);
                    if ((int)chinfo.databaseIndex == triggerchanneladdress)
                    {
                        m_configfile.UpdateTriggerChannel(j);
                        m_configfile.SetTriggerThresholdLow(m_ecuconfigfile.GetTriggerLowThreshold());
                        m_configfile.SetTriggerThresholdHigh(m_ecuconfigfile.GetTriggerHighThreshold());
                        break;
                    }
                }
            }

            // The ECU stores the stop delay in tenths of a second, so 25 becomes 2.5.
            m_configfile.SetStopLoggerDelay(((float)m_ecuconfigfile.GetLoggerStopDelay()) / 10.0f);
            m_configfile.SetLapTable(m_ecuconfigfile.GetLoggerLapTable());
            m_configfile.SetFirmwareName(m_ecuconfigfile.GetFirmwareName());

            // The new configuration is sorted by the selected list's current column and order,
            // using the same dispatch as the column click handlers.
            if (sorterListSelChannels.SortColumn == 4)
                m_configfile.SortChannelsByDesc(sorterListSelChannels.Order);
            else if (sorterListSelChannels.SortColumn == 3)
                m_configfile.SortChannelsBySpeed(sorterListSelChannels.Order);
            else if (sorterListSelChannels.SortColumn == 2)
                m_configfile.SortChannelsByUnit(sorterListSelChannels.Order);
            else if (sorterListSelChannels.SortColumn == 1)
                m_configfile.SortChannelsByName(sorterListSelChannels.Order);
        }

        /// <summary>
        /// Writes m_configfile's channels, trigger and stop delay into a fresh ECU configuration on
        /// m_tempfile. This is the reverse of LoadECUConfigChannels.
        /// </summary>
        private void SaveECUConfigChannels()
        {
            m_ecuconfigfile = new CECUConfiguration(m_tempfile, encoding);

            CConfigurationFile.channelinfo_t channel_info_config;
            CECUConfiguration.datainfo_t channel_info_ecu;
            for (int j = 0; j < m_configfile.GetNrOfChannels(); j++)
            {
                channel_info_config = m_configfile.GetChannel(j);
                channel_info_ecu = new CECUConfiguration.datainfo_t();
                // The table index is narrowed to short and the size to byte, and the periods to
                // ushort.
                channel_info_ecu.addr = (short)channel_info_config.databaseIndex;
                channel_info_ecu.name = channel_info_config.channelName;
                channel_info_ecu.size = (byte)channel_info_config.channelSize;
                channel_info_ecu.channelType = channel_info_config.channelType;
                channel_info_ecu.gain1 = channel_info_config.gain1;
                channel_info_ecu.gain2 = channel_info_config.gain2;
                channel_info_ecu.offset1 = channel_info_config.offset1;
                channel_info_ecu.offset2 = channel_info_config.offset2;
                channel_info_ecu.selPeriodSampling = (ushort)channel_info_config.selectedSpeed;
                channel_info_ecu.maxPeriodSampling = (ushort)channel_info_config.typicalSpeed;
                channel_info_ecu.unit = channel_info_config.unit;
                channel_info_ecu.zeroconst = channel_info_config.zeroconst;
                channel_info_ecu.zeroflag = channel_info_config.zeroflag;
                // complement2 is derived from the type, and decimals is always written as 3.
                channel_info_ecu.complement2 = channel_info_config.channelType == channeltype_t.decimalsigned;
                channel_info_ecu.decimals = 3;
                // A rejected channel is logged and skipped, and the rest are still added.
                if (!m_ecuconfigfile.AddChannel(channel_info_ecu))
                {
                    logDebugMsg("WARNING - not able to add " + channel_info_config.channelName + " to ecu configuration, already full");
                }
            }
            // Only channel trigger mode passes a channel address and thresholds; other modes write
            // zeros.
            if (m_configfile.GetTriggerMode() == triggermode_t.channel)
            {
                m_ecuconfigfile.SetTrigger(triggermode_t.channel, m_configfile.GetTriggerChannelAddress(), m_configfile.GetTriggerThresholdLow(), m_configfile.GetTriggerThresholdHigh());
            }
            else
            {
                m_ecuconfigfile.SetTrigger(m_configfile.GetTriggerMode(), 0, 0.0f, 0.0f);
            }

            // Converts seconds to tenths, adding 0.05 so float error does not drop a tenth. For
            // example, 2.5 gives (2.55*10) = 25.5, stored as 25, and 2.4999 gives 25.499, also 25.
            m_ecuconfigfile.SetLoggerStopDelay((byte)((m_configfile.GetStopLoggerDelay() + 0.05) * 10.0));
        }

        /// <summary>
        /// SelectedIndices is read in ascending order before any move, and the index passed is
        /// reduced by the number of entries already moved. With rows 2 and 5 selected, the calls
        /// receive 2 and then 4. Both lists are redrawn afterward.
        /// </summary>
        private void ClickedBtnSelectOffsetCorrectable(object sender, EventArgs e)
        {
            Int32 movedCount = 0;
            foreach (Int32 i in lstViewSelectedChannels.SelectedIndices)
            {
                logDebugMsg("add " + m_configfile.GetSelectedChannel(i - movedCount).channelName + " to offset correction list");
                m_configfile.UpdateSelectedChannelToOffsetCorr(i - movedCount++);
            }
            LoadConfigChannels();
            UpdateGUIElements();
        }

        /// <summary>
        /// Same index compensation as the forward move, moving entries from the offset list back to
        /// the selected list.
        /// </summary>
        private void ClickedBtnDeselectOffsetCorrectable(object sender, EventArgs e)
        {
            Int32 movedCount = 0;
            foreach (Int32 i in lstViewOffsetCorrChannels.SelectedIndices)
            {
                logDebugMsg("deleted " + m_configfile.GetOffsetCorrectableChannel(i - movedCount).channelName + " from offset correction list");
                m_configfile.UpdateOffsetCorrChannelToSelected(i - movedCount++);
            }
            LoadConfigChannels();
            UpdateGUIElements();
        }
    }
}
