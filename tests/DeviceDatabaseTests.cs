/*
 * Drives the main form through its private members via Fixture to check how a device database XML
 * file is loaded and shown. Tests load the example file and then switch the view radio buttons,
 * type into the search box or rewrite the file on disk. They read the channel list back from the
 * items of the virtual ListView. Message boxes are answered through Fixture.Answering, which
 * returns the texts shown so tests can count or match them.
 */
namespace ECULogger.Tests;

using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

public class DeviceDatabaseTests
{
    [Fact]
    public void LoadingTheExampleDatabaseListsItsChannels()
    {
        using var form = Fixture.NewForm();
        Assert.True((bool)Fixture.Call(form, "LoadDeviceDatabase", Fixture.Example("example-device.xml")));
        var list = Fixture.Get<ListView>(form, "lstViewChannels");
        // A virtual list reports its length through VirtualListSize, so a positive size means
        // channels were listed.
        Assert.True(list.VirtualListSize > 0);
    }

    [Fact]
    public void AMalformedDatabaseShowsAnErrorAndLeavesNoDatabase()
    {
        string file = Path.GetTempFileName();
        // The XML is cut off mid-element, so parsing cannot succeed.
        File.WriteAllText(file, "<device><can");
        using var form = Fixture.NewForm();
        var shown = Fixture.Answering(DialogResult.OK, () => Fixture.Call(form, "LoadDeviceDatabase", file));
        Assert.Single(shown);
        // A failed load must leave the database field null rather than partly filled.
        Assert.Null(Fixture.Get<CDeviceXML>(form, "m_devicedatabase"));
    }

    /// <summary>
    /// Reads the text of each virtual item from index 0 to VirtualListSize - 1, in list order.
    /// </summary>
    static string[] Listed(ListView list) => Enumerable.Range(0, list.VirtualListSize).Select(i => list.Items[i].Text).ToArray();

    [Fact]
    public void TheViewsListAllLoggerOrOffsetCorrectableChannelsAndASelectedOneShowsItsNotes()
    {
        using var form = Fixture.NewForm();
        Fixture.Call(form, "LoadDeviceDatabase", Fixture.Example("example-device.xml"));
        var list = Fixture.Get<ListView>(form, "lstViewChannels");
        Fixture.Get<RadioButton>(form, "btnRadioAll").Checked = true;
        string[] all = Listed(list);
        Fixture.Get<RadioButton>(form, "btnRadioOffsetCorrectable").Checked = true;
        // The offset-correctable view holds just these two channels, in this order.
        Assert.Equal(new[] { "ManifoldPressure", "SuspensionFront" }, Listed(list));
        // Forces the native control to exist before items are selected.
        _ = list.Handle;
        list.SelectedIndices.Add(1);
        Assert.Equal("Zero with the bike on its wheels", Fixture.Get<Label>(form, "txtChannelNotes").Text);
        Fixture.Get<RadioButton>(form, "btnRadioFiltered").Checked = true;
        // The filtered view is the whole list without the two offset-correctable channels, in the
        // same order.
        Assert.Equal(all.Except(new[] { "ManifoldPressure", "SuspensionFront" }), Listed(list));
    }

    [Fact]
    public void AChannelAlreadyInTheConfigurationStaysUnselected()
    {
        using var form = Fixture.NewForm();
        Fixture.Call(form, "LoadDeviceDatabase", Fixture.Example("example-device.xml"));
        var list = Fixture.Get<ListView>(form, "lstViewChannels");
        _ = list.Handle;
        list.SelectedIndices.Add(1);
        // Adds channel 1 to the configuration, so it becomes the already-configured case.
        Fixture.Call(form, "ClickedBtnAddChannel", form, EventArgs.Empty);
        list.SelectedIndices.Clear();
        list.SelectedIndices.Add(0);
        // a click in the list first deselects the whole range
        Fixture.Call(form, "OnMultiSelectionChangedLstChannels", list, new ListViewVirtualItemsSelectionRangeChangedEventArgs(0, 2, false));
        list.SelectedIndices.Add(1);
        // Selecting channel 1 again is refused, so only index 0 stays selected.
        Assert.Equal(new[] { 0 }, list.SelectedIndices.Cast<int>());
    }

    /// <summary>
    /// Fragments split at '*' must occur in the name in this order, and "temp" shows that case is
    /// ignored. For example, "e*s*d" matches EngineSpeed through e, then the s of Speed, then the
    /// final d. "d*e" matches ManifoldPressure through the d of Manifold and then the e of
    /// Pressure.
    /// </summary>
    [Theory]
    [InlineData("temp", "CoolantTemp OilTemp AirTemp")]
    [InlineData("*Temp", "CoolantTemp OilTemp AirTemp")]
    [InlineData("Oil*", "OilTemp")]
    [InlineData("e*s*d", "EngineSpeed VehicleSpeed")]
    [InlineData("*e*s*d", "EngineSpeed VehicleSpeed")]
    [InlineData("d*e", "IgnitionAdvance ManifoldPressure")]
    public void TheSearchBoxListsTheChannelsThatContainItsFragmentsInOrder(string search, string expected)
    {
        using var form = Fixture.NewForm();
        Fixture.Call(form, "LoadDeviceDatabase", Fixture.Example("example-device.xml"));
        Fixture.Get<RadioButton>(form, "btnRadioAll").Checked = true;
        Fixture.Get<TextBox>(form, "edtSearchChannel").Text = search;
        Assert.Equal(expected, string.Join(" ", Listed(Fixture.Get<ListView>(form, "lstViewChannels"))));
    }

    [Fact]
    public void ChangingTheLoadedDatabaseOnDiskReloadsItAndSaysSo()
    {
        string file = Path.GetTempFileName();
        File.Copy(Fixture.Example("example-device.xml"), file, true);
        using var form = Fixture.NewForm();
        // Records the temp file among the recent devices, passing the form's own log writer.
        Fixture.Get<UserSettings>(form, "m_usersettings").addToMostRecentDevices(file, Fixture.Get<StreamWriter>(form, "m_tempfile"));
        Fixture.Call(form, "LoadDeviceDatabase", file);
        File.WriteAllText(file, File.ReadAllText(file).Replace("desc=\"Engine speed\"", "desc=\"Crank speed\""));
        // Moves the write time a minute ahead so the rewrite counts as a change even within the
        // same timestamp tick.
        File.SetLastWriteTime(file, DateTime.Now.AddMinutes(1));
        // Waits until channel 0 carries the new description, answering every box with OK.
        var shown = Fixture.Answering(DialogResult.OK, () => Fixture.WaitFor(() =>
            Fixture.Get<CDeviceXML>(form, "m_devicedatabase")?.GetUnfilteredChannel(0).Desc == "Crank speed"));
        // Exactly one message was shown, and it contains the modified-database warning.
        Assert.Contains(strings.txtWarningDatabaseModified, Assert.Single(shown));
        File.Delete(file);
    }
}
