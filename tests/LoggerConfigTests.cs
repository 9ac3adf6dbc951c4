/*
 * Drives the main form's channel-configuration handlers as a user would, with the example device
 * database loaded, and checks the selected and offset-correctable lists, the per-rate counters,
 * the trigger settings, and configuration files saved and read back. Each test opens its own form
 * with Open and calls private handlers by reflection with a null sender. Dialogs those handlers
 * open are answered in order by Fixture.Clicking. Results are read from the form's private fields:
 * the configuration object, list views and labels.
 */
namespace ECULogger.Tests;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

public class LoggerConfigTests
{
    // The form shown with the example database loaded, as a user sees it after choosing the database.
    internal static CMainForm Open()
    {
        var form = Fixture.NewForm();
        form.Show();
        // LoadDeviceDatabase returns true on success; asserting it stops the test here rather than
        // at a later list lookup.
        Assert.True((bool)Fixture.Call(form, "LoadDeviceDatabase", Fixture.Example("example-device.xml")));
        // Processes the messages queued by Show and by the load before the tests read rows or
        // their bounds.
        Application.DoEvents();
        return form;
    }

    /// <summary>
    /// Reads the field on each call instead of caching it, so the tests follow whatever object the
    /// field holds after New or Load.
    /// </summary>
    static CConfigurationFile Config(CMainForm form) => Fixture.Get<CConfigurationFile>(form, "m_configfile");

    static ListView List(CMainForm form, string name) => Fixture.Get<ListView>(form, name);

    // The row of a channel: database rows show the name first, config rows after the icon column.
    static ListViewItem Row(ListView list, string name) =>
        Enumerable.Range(0, list.VirtualMode ? list.VirtualListSize : list.Items.Count).Select(i => list.Items[i])
            .First(i => (list.VirtualMode ? i.Text : i.SubItems[1].Text) == name);

    /// <summary>
    /// Clears first so only the named rows end up selected; Row throws if a name is not in the
    /// list.
    /// </summary>
    static void Select(ListView list, params string[] names)
    {
        list.SelectedIndices.Clear();
        foreach (string name in names) list.SelectedIndices.Add(Row(list, name).Index);
    }

    /// <summary>
    /// The sender is null because the handler is called directly by reflection rather than raised
    /// by a control.
    /// </summary>
    static void Key(CMainForm form, string handler, Keys key) => Fixture.Call(form, handler, null, new KeyEventArgs(key));

    static void Click(CMainForm form, string handler) => Fixture.Call(form, handler, null, EventArgs.Empty);

    /// <summary>
    /// The click point lies 5 px inside the row's bounds, so a handler that hit-tests the mouse
    /// position finds that row.
    /// </summary>
    static void DoubleClick(CMainForm form, string handler, ListViewItem row) =>
        Fixture.Call(form, handler, null, new MouseEventArgs(MouseButtons.Left, 2, row.Bounds.X + 5, row.Bounds.Y + 5, 0));

    // "name rate" of each row of a config list (rate column 3 in the selected list, 4 in the offset one)
    static string[] Rows(ListView list, int rate = 3) =>
        list.Items.Cast<ListViewItem>().Where(i => i.SubItems.Count > rate).Select(i => i.SubItems[1].Text + " " + i.SubItems[rate].Text).ToArray();

    static string Text(CMainForm form, string label) => Fixture.Get<Control>(form, label).Text;

    // channel trigger on CoolantTemp between 20 and 90, with the given stop-logger delay, typed as a user does
    static void TriggerOnCoolantTemp(CMainForm form, string delay)
    {
        // SelectedIndex takes the enum value as the item's position in the combo box.
        Fixture.Get<ComboBox>(form, "cmbTriggerMode").SelectedIndex = (int)triggermode_t.channel;
        Fixture.Get<ComboBox>(form, "cmbTriggerChannel").SelectedItem = "CoolantTemp";
        Fixture.Get<TextBox>(form, "edtTriggerThresLow").Text = "20";
        Fixture.Get<TextBox>(form, "edtTriggerThresHigh").Text = "90";
        // The delay is typed as text; the tests use both "2,5" and "2.5", and both are read back
        // as 2.5.
        Fixture.Get<TextBox>(form, "edtStopLoggerDelay").Text = delay;
    }

    [Fact]
    public void BuildingAConfigByHandKeepsListsRatesAndCountsInStep()
    {
        using var form = Open();
        var db = List(form, "lstViewChannels");
        var selected = List(form, "lstViewSelectedChannels");
        var offset = List(form, "lstViewOffsetCorrChannels");
        // Channels are added in three ways: the add button, a double-click on a row, and the Space
        // key.
        Select(db, "EngineSpeed", "ThrottlePos");
        Click(form, "ClickedBtnAddChannel");
        DoubleClick(form, "OnDoubleClickLstChannels", Row(db, "CoolantTemp"));
        Select(db, "Lambda", "VehicleSpeed");
        Key(form, "OnKeyDownDatabaseChannels", Keys.Space);
        // Rows appear in the order they were added, each with the rate it got when it was added.
        Assert.Equal(new[] { "EngineSpeed 200 Hz", "ThrottlePos 100 Hz", "CoolantTemp 6 Hz", "Lambda 50 Hz", "VehicleSpeed 25 Hz" }, Rows(selected));
        // The count is over database_maxchannels, which is 64 here.
        Assert.Equal("5/64 Ch", Text(form, "txtTotalChannelCnt"));

        // A channel is removed by the Delete key, then another by the remove button.
        Select(selected, "Lambda");
        Key(form, "OnKeyDownSelectedChannels", Keys.Delete);
        Select(selected, "VehicleSpeed");
        Click(form, "ClickedBtnRemoveChannel");
        Select(selected, "ThrottlePos");
        // Moving ThrottlePos to the offset list and back leaves the offset list empty.
        Click(form, "ClickedBtnSelectOffsetCorrectable");
        Assert.Equal(new[] { "ThrottlePos 100 Hz" }, Rows(offset, 4));
        Select(offset, "ThrottlePos");
        Click(form, "ClickedBtnDeselectOffsetCorrectable");
        Assert.Empty(Rows(offset, 4));

        // The rate dialog opened by the double-click is answered by choosing 50 Hz and then OK.
        Fixture.Clicking(() => DoubleClick(form, "OnDoubleClickLstSelectedChannels", Row(selected, "CoolantTemp")), "radio50Hz", "buttonOK");
        Select(selected, "EngineSpeed");
        // Right moves EngineSpeed from 200 Hz to 100 Hz; Left moves ThrottlePos from 100 Hz to 200
        // Hz.
        Key(form, "OnKeyDownSelectedChannels", Keys.Right);
        Select(selected, "ThrottlePos");
        Key(form, "OnKeyDownSelectedChannels", Keys.Left);
        Assert.Equal(new[] { "EngineSpeed 100 Hz", "ThrottlePos 200 Hz", "CoolantTemp 50 Hz" }, Rows(selected));
        Assert.Equal(new[] { "200Hz\n2/32 B", "100Hz\n2/32 B", "50Hz\n1/32 B", "3/64 Ch" },
            new[] { "txt200HzChCnt", "txt100HzChCnt", "txt50HzChCnt", "txtTotalChannelCnt" }.Select(l => Text(form, l)));
        // 13 bytes every 20 ms fill the 64 KiB logger memory in 100.8 s
        Assert.Equal("00:01:40", Text(form, "txtMaxTimeCapture"));

        TriggerOnCoolantTemp(form, "2,5");
        var config = Config(form);
        Assert.Equal(triggermode_t.channel, config.GetTriggerMode());
        // Single throws unless exactly one of the three channels is marked as the trigger.
        Assert.Equal("CoolantTemp", config.GetChannel(Enumerable.Range(0, 3).Single(config.IsTriggerChannel)).channelName);
        Assert.Equal((20f, 90f, 2.5f), (config.GetTriggerThresholdLow(), config.GetTriggerThresholdHigh(), config.GetStopLoggerDelay()));
        // The threshold unit label follows the chosen trigger channel.
        Assert.Equal("°C", Text(form, "txtUnitThresholdLow"));
        // the ECU's config built from it scales the thresholds with the trigger channel
        Fixture.Call(form, "SaveECUConfigChannels");
        var ecu = Fixture.Get<CECUConfiguration>(form, "m_ecuconfigfile");
        Assert.Equal((20f, 90f), (ecu.GetTriggerLowThreshold(), ecu.GetTriggerHighThreshold()));
    }

    [Fact]
    public void AFullRateGroupIsRefused()
    {
        using var form = Open();
        // 4 channels at most, 2 bytes per rate
        Fixture.Set(form, "database_maxchannels", 4);
        var db = List(form, "lstViewChannels");
        var selected = List(form, "lstViewSelectedChannels");
        Select(db, "EngineSpeed", "IgnitionAdvance", "ThrottlePos", "CoolantTemp");
        Click(form, "ClickedBtnAddChannel");
        // IgnitionAdvance asks for 100 Hz, where ThrottlePos already takes the 2 bytes
        Assert.Equal(new[] { "EngineSpeed 200 Hz", "ThrottlePos 100 Hz", "CoolantTemp 6 Hz", "IgnitionAdvance 50 Hz" }, Rows(selected));

        // Choosing 100 Hz in the dialog is refused while that rate is full, so the row keeps 50
        // Hz.
        Fixture.Clicking(() => DoubleClick(form, "OnDoubleClickLstSelectedChannels", Row(selected, "IgnitionAdvance")), "radio100Hz", "buttonOK");
        Assert.Equal("IgnitionAdvance 50 Hz", Rows(selected)[3]);
        Select(selected, "IgnitionAdvance");
        Key(form, "OnKeyDownSelectedChannels", Keys.Left);
        // Left steps to the next faster rate with room, past 200 Hz round to the slowest
        Assert.Equal("IgnitionAdvance 1.5 Hz", Rows(selected)[3]);
        Select(db, "Lambda");
        // With 4 channels already selected, a fifth is not added and the add button is disabled.
        Click(form, "ClickedBtnAddChannel");
        Assert.Equal(4, Config(form).GetNrOfChannels());
        Assert.False(Fixture.Get<Button>(form, "btnAddChannel").Enabled);
        Fixture.Set(form, "database_maxchannels", 64);
    }

    // SuspensionFront: signed and offset correctable, from -100 mm (raw -9999 after rounding) to 100 mm
    [Fact]
    public void ASignedOffsetCorrectableChannelKeepsItsListAndLowLimitHoweverItIsAdded()
    {
        using var form = Open();
        // Checked before adding, so the channel is added to the offset-correctable list.
        Fixture.Get<RadioButton>(form, "btnRadioOffsetCorrectable").Checked = true;
        var db = List(form, "lstViewChannels");
        (bool, int) Added() => (Config(form).GetChannel(0).zeroflag, (int)Config(form).GetChannel(0).thresholdlow);
        Select(db, "SuspensionFront");
        Click(form, "ClickedBtnAddChannel");
        Assert.Equal((true, -9999), Added());
        // New is answered No, which drops the first config so the same channel can be added again
        // by double-click.
        Fixture.Clicking(() => Click(form, "ClickedBtnNewConfigFile"), "No");
        DoubleClick(form, "OnDoubleClickLstChannels", Row(db, "SuspensionFront"));
        Assert.Equal((true, -9999), Added());
        // read back from a dump of that config, matched to the database by table index and scaling
        string dump = ExportTests.Dump(form, new byte[0], 1024, false, 3);
        // The open dialog takes the dump path; the next two dialogs are answered No and Cancel.
        Fixture.Clicking(() => Click(form, "ClickedBtnLoadConfigFile"), dump, "No", "Cancel");
        Assert.Equal((true, -9999), Added());
    }

    // channels with their rate and list, trigger and stop delay of the form's config
    static string Describe(CMainForm form)
    {
        var c = Config(form);
        // Periods are shown in ms, so 200 Hz appears as 5 ms and 100 Hz as 10 ms.
        return string.Join("; ", Enumerable.Range(0, c.GetNrOfChannels()).Select(c.GetChannel).Select(ch => $"{ch.channelName} {ch.selectedSpeed} ms{(ch.zeroflag ? " offset" : "")}{(ch.isTrigger ? " trigger" : "")}"))
            + $"; {c.GetTriggerMode()} {c.GetTriggerThresholdLow()}..{c.GetTriggerThresholdHigh()}; delay {c.GetStopLoggerDelay()}";
    }

    [Fact]
    public void ASavedConfigComesBackFromTheRecentListAfterNew()
    {
        using var form = Open();
        var selected = List(form, "lstViewSelectedChannels");
        Select(List(form, "lstViewChannels"), "EngineSpeed", "ThrottlePos", "CoolantTemp");
        Click(form, "ClickedBtnAddChannel");
        Select(selected, "ThrottlePos");
        Click(form, "ClickedBtnSelectOffsetCorrectable");
        Select(selected, "CoolantTemp");
        // Left moves CoolantTemp from 6 Hz to an 80 ms period, which the list shows as 12 Hz.
        Key(form, "OnKeyDownSelectedChannels", Keys.Left);
        TriggerOnCoolantTemp(form, "2.5");
        string built = Describe(form);
        Assert.Equal("EngineSpeed 5 ms; ThrottlePos 10 ms offset; CoolantTemp 80 ms trigger; channel 20..90; delay 2.5", built);

        // A unique name, so one run's files never collide with another's.
        string file = Path.Combine(Path.GetTempPath(), $"config_{Guid.NewGuid():N}.spt");
        Fixture.Clicking(() => Click(form, "ClickedBtnSaveConfigFile"), file);
        var recent = Fixture.Get<ComboBox>(form, "cmbLoggerConfigFile");
        Assert.Equal(Path.GetFileNameWithoutExtension(file), recent.Text);
        // Right after a save, New shows no dialog at all, so the returned list of texts is empty.
        Assert.Empty(Fixture.Clicking(() => Click(form, "ClickedBtnNewConfigFile")));
        Assert.Equal(0, Config(form).GetNrOfChannels());
        Assert.Equal(-1, recent.SelectedIndex);

        // Choosing the first recent entry reloads the saved file; the single message box it shows
        // is answered OK.
        var shown = Fixture.Clicking(() => recent.SelectedIndex = 0, "OK");
        Assert.StartsWith("Done", shown.Single());
        Assert.Equal(built, Describe(form));
        Assert.Equal(new[] { "EngineSpeed 200 Hz", "CoolantTemp 12 Hz" }, Rows(selected));
        // The offset channel is listed only in the offset list and not among the selected rows.
        Assert.Equal(new[] { "ThrottlePos 100 Hz" }, Rows(List(form, "lstViewOffsetCorrChannels"), 4));
        Assert.Equal("CoolantTemp", Fixture.Get<ComboBox>(form, "cmbTriggerChannel").Text);
    }

    [Fact]
    public void AModifiedConfigIsOfferedForSavingBeforeNew()
    {
        using var form = Open();
        var db = List(form, "lstViewChannels");
        Select(db, "EngineSpeed");
        Click(form, "ClickedBtnAddChannel");
        // Answering No to the unsaved-changes prompt discards the config without saving it.
        Assert.StartsWith("Unsaved changes", Fixture.Clicking(() => Click(form, "ClickedBtnNewConfigFile"), "No").Single());
        Assert.Equal(0, Config(form).GetNrOfChannels());

        Select(db, "Lambda");
        Click(form, "ClickedBtnAddChannel");
        // the new config links its channels to the database (icon 0: found there)
        Assert.Equal(0, Row(List(form, "lstViewSelectedChannels"), "Lambda").ImageIndex);
        string file = Path.Combine(Path.GetTempPath(), $"config_{Guid.NewGuid():N}.spt");
        // Yes opens a save dialog that takes the file path, so two dialogs appear.
        Assert.Equal(2, Fixture.Clicking(() => Click(form, "ClickedBtnNewConfigFile"), "Yes", file).Count);
        Assert.Equal(0, Config(form).GetNrOfChannels());
        // StreamWriter.Null discards anything this object writes to it.
        var saved = new CConfigurationFile(StreamWriter.Null);
        saved.LoadConfigurationFile(file);
        Assert.Equal("Lambda", saved.GetChannel(0).channelName);
        // Round-trips the device type elf, whose name is read back empty.
        saved.SetDeviceType(configfile_device_t.elf);
        saved.SaveConfigurationFile(file);
        saved.LoadConfigurationFile(file);
        Assert.Equal((configfile_device_t.elf, "", "Lambda"), (saved.GetDeviceType(), saved.GetElfName(), saved.GetChannel(0).channelName));
    }

    [Fact]
    public void AConfigReadFromADumpSavesWithChannelsTheDatabaseDoesNotKnow()
    {
        using var form = Open();
        Select(List(form, "lstViewChannels"), "EngineSpeed");
        Click(form, "ClickedBtnAddChannel");
        // a name and unit longer than the dump's 16 and 8 bytes, and more laps than its 207 slots
        Config(form).GetChannel(0).channelName = "OtherSpeedOfTheEngine";
        Config(form).GetChannel(0).unit = "rev/minute";
        string dump = ExportTests.Dump(form, new byte[0], 1024, false, 0);
        // OpenWrite does not truncate the file, so only byte 71 (32 + 38 + 1) changes, to 208.
        using (var f = File.OpenWrite(dump)) { f.Position = 32 + 38 + 1; f.WriteByte(208); }
        Fixture.Clicking(() => Click(form, "ClickedBtnLoadConfigFile"), dump, "No", "Cancel");
        string file = Path.Combine(Path.GetTempPath(), $"config_{Guid.NewGuid():N}.spt");
        Fixture.Clicking(() => Click(form, "ClickedBtnSaveConfigFile"), file);
        var saved = new CConfigurationFile(StreamWriter.Null);
        saved.LoadConfigurationFile(file);
        // Names read from the dump are cut to 16 characters: "OtherSpeedOfTheEngine" becomes
        // "OtherSpeedOfTheE". The file still saves although the database lacks that name.
        Assert.Equal(new[] { "OtherSpeedOfTheE", "IgnitionAdvance", "CoolantTemp" }, Enumerable.Range(0, saved.GetNrOfChannels()).Select(i => saved.GetChannel(i).channelName));
        // The unit is cut to 8 characters: "rev/minute" becomes "rev/minu".
        Assert.Equal("rev/minu", saved.GetChannel(0).unit);
    }
}
