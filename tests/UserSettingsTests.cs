/*
 * Tests that a device database and a logger config chosen through the form's button handlers show
 * up first in the most-recent combo boxes. The first test picks both on one form, disposes it,
 * opens a fresh form, and checks that the choices were kept and can be loaded from the combos. The
 * second test deletes the current-user registry key first, then checks that choosing still works.
 */
namespace ECULogger.Tests;

using System;
using System.IO;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

public class UserSettingsTests
{
    [Fact]
    public void TheChosenDatabaseAndConfigAreInTheMostRecentCombosAfterARestartAndLoadFromThere()
    {
        // A unique temp directory keeps these file names from clashing with other runs.
        string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
        string db = Path.Combine(dir, "mru-device.xml"), cfg = Path.Combine(dir, "mru-config.spt");
        File.Copy(Fixture.Example("example-device.xml"), db);
        using (var form = Fixture.NewForm())
        {
            Fixture.Clicking(() => Fixture.Call(form, "ClickedBtnDeviceDatabase", form, EventArgs.Empty), db);
            Fixture.Clicking(() => Fixture.Call(form, "ClickedBtnSaveConfigFile", form, EventArgs.Empty), cfg);
        }
        // The first form is disposed before this one is created, so the combos here can only be
        // filled from stored settings.
        using var next = Fixture.NewForm();
        // Combo items hold the file name without its extension, and index 0 holds the newest
        // entry.
        Assert.Equal("mru-device", Fixture.Get<ComboBox>(next, "cmbDeviceDatabase").Items[0]);
        Assert.NotNull(Fixture.Get<CDeviceXML>(next, "m_devicedatabase"));
        var configs = Fixture.Get<ComboBox>(next, "cmbLoggerConfigFile");
        Assert.Equal("mru-config", configs.Items[0]);
        // Selecting index 0 loads that config; the helper answers OK to each dialog and returns
        // their texts, and exactly one is expected, naming the config.
        var shown = Fixture.Answering(DialogResult.OK, () => configs.SelectedIndex = 0);
        Assert.Contains("mru-config", Assert.Single(shown));
        var settings = Fixture.Get<UserSettings>(next, "m_usersettings");
        // Removing both newest entries takes this test's choices back out of the stored settings.
        settings.removeMostRecentConfig(Fixture.Get<StreamWriter>(next, "m_tempfile"));
        settings.removeMostRecentDevice(Fixture.Get<StreamWriter>(next, "m_tempfile"));
        Directory.Delete(dir, true);
    }

    [Fact]
    public void WithoutTheUserKeyADatabaseAndAConfigAreStillChosen()
    {
        const string key = @"SOFTWARE\PelreRen Srl\ECUCommClient";
        string db = Fixture.Example("example-device.xml"), cfg = Path.Combine(Path.GetTempPath(), $"config_{Guid.NewGuid():N}.spt");
        Registry.CurrentUser.DeleteSubKeyTree(key);
        try
        {
            using var form = Fixture.NewForm();
            Fixture.Clicking(() => Fixture.Call(form, "ClickedBtnDeviceDatabase", form, EventArgs.Empty), db);
            Assert.Equal("example-device", Fixture.Get<ComboBox>(form, "cmbDeviceDatabase").Items[0]);
            Fixture.Clicking(() => Fixture.Call(form, "ClickedBtnSaveConfigFile", form, EventArgs.Empty), cfg);
            Assert.Equal(Path.GetFileNameWithoutExtension(cfg), Fixture.Get<ComboBox>(form, "cmbLoggerConfigFile").Items[0]);
        }
        finally
        {
            // The key is recreated empty, whether or not the asserts passed.
            Registry.CurrentUser.CreateSubKey(key).Close();
            File.Delete(cfg);
        }
    }
}
