/*
 * Runs the program's entry point; an idle handler records the first open form's title and closes
 * that form, and the test then checks the title.
 */
namespace ECULogger.Tests;

using System.Windows.Forms;
using Xunit;

public class StartTests
{
    [Fact]
    public void StartOpensTheMainFormWithItsTitle()
    {
        string title = null;
        Application.Idle += (s, e) =>
        {
            // The null check makes the handler act only once, although it stays attached.
            if (title == null && Application.OpenForms.Count > 0)
            {
                title = Application.OpenForms[0].Text;
                Application.OpenForms[0].Close();
            }
        };
        typeof(CMainForm).Assembly.EntryPoint.Invoke(null, null);
        Assert.Equal("ECU Logger v5.2", title);
    }
}
