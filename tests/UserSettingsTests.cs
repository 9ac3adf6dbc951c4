namespace ECULogger.Tests;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

public class UserSettingsTests
{
    static IEnumerable<Control> All(Control c) => c.Controls.Cast<Control>().SelectMany(k => All(k).Prepend(k));

    // Types the file name into the file dialog that the action opens and accepts it, as the user does.
    static void Choosing(string file, Action action)
    {
        var timer = new Timer { Interval = 50 };
        timer.Tick += (s, e) =>
        {
            var dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal);
            if (dialog == null)
                return;
            timer.Stop();
            All(dialog).OfType<ComboBox>().First(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = file;
            ((Button)dialog.AcceptButton).PerformClick();
        };
        timer.Start();
        try { action(); }
        finally { timer.Dispose(); }
    }

    [Fact]
    public void TheChosenDatabaseAndConfigAreInTheMostRecentCombosAfterARestartAndLoadFromThere()
    {
        string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
        string db = Path.Combine(dir, "mru-device.xml"), cfg = Path.Combine(dir, "mru-config.spt");
        File.Copy(Fixture.Example("example-device.xml"), db);
        using (var form = Fixture.NewForm())
        {
            Choosing(db, () => Fixture.Call(form, "ClickedBtnDeviceDatabase", form, EventArgs.Empty));
            Choosing(cfg, () => Fixture.Call(form, "ClickedBtnSaveConfigFile", form, EventArgs.Empty));
        }
        using var next = Fixture.NewForm();
        Assert.Equal("mru-device", Fixture.Get<ComboBox>(next, "cmbDeviceDatabase").Items[0]);
        Assert.NotNull(Fixture.Get<CDeviceXML>(next, "m_devicedatabase"));
        var configs = Fixture.Get<ComboBox>(next, "cmbLoggerConfigFile");
        Assert.Equal("mru-config", configs.Items[0]);
        var shown = Fixture.Answering(DialogResult.OK, () => configs.SelectedIndex = 0);
        Assert.Contains("mru-config", Assert.Single(shown));
        var settings = Fixture.Get<UserSettings>(next, "m_usersettings");
        settings.removeMostRecentConfig(Fixture.Get<StreamWriter>(next, "m_tempfile"));
        settings.removeMostRecentDevice(Fixture.Get<StreamWriter>(next, "m_tempfile"));
        Directory.Delete(dir, true);
    }
}
