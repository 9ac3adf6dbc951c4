/*
 * Calls the database list's column-click handler directly and reads the virtual list's cells after
 * each call. The first click on the name column sorts case-insensitively ascending, a second click
 * reverses that, and the rate column sorts by number from high to low.
 */
namespace ECULogger.Tests;

using System.Linq;
using System.Windows.Forms;
using Xunit;

public class SortTests
{
    [Fact]
    public void ClickingAHeaderSortsTheDatabaseListAndASecondClickReverses()
    {
        using var form = Fixture.NewForm();
        Fixture.Call(form, "LoadDeviceDatabase", Fixture.Example("example-device.xml"));
        var list = Fixture.Get<ListView>(form, "lstViewChannels");
        string[] Click(int column)
        {
            Fixture.Call(form, "OnClickColumnLstChannels", list, new ColumnClickEventArgs(column));
            return Enumerable.Range(0, list.VirtualListSize).Select(i => list.Items[i].SubItems[column].Text).ToArray();
        }
        string[] names = Click(0);
        Assert.Equal(names.OrderBy(n => n, System.StringComparer.CurrentCultureIgnoreCase), names);
        Assert.Equal(names.Reverse(), Click(0));
        // Each rate cell is parsed by its leading number, so "200 Hz" gives 200.
        var hz = Click(2).Select(t => int.Parse(t.Split(' ')[0])).ToArray();
        Assert.Equal(hz.OrderByDescending(h => h), hz);
    }
}
