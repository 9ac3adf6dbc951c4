namespace ECULogger.Tests;

using System.IO;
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
        Assert.True(list.VirtualListSize > 0);
    }

    [Fact]
    public void AMalformedDatabaseShowsAnErrorAndLeavesNoDatabase()
    {
        string file = Path.GetTempFileName();
        File.WriteAllText(file, "<device><can");
        using var form = Fixture.NewForm();
        var shown = Fixture.Answering(DialogResult.OK, () => Fixture.Call(form, "LoadDeviceDatabase", file));
        Assert.Single(shown);
        Assert.Null(Fixture.Get<CDeviceXML>(form, "m_devicedatabase"));
    }
}
