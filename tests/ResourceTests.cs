/*
 * Checks that every resource the program reads exists: each string property of strings is
 * non-empty, and each property of Properties.Resources is non-null. Every name that
 * CMainForm.Designer.cs passes to ApplyResources or GetString must also be in the form's
 * invariant-culture resource set. The designer file is read as text and its names are found by
 * regular expressions.
 */
namespace ECULogger.Tests;

using System.Collections;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Xunit;

public class ResourceTests
{
    [Fact]
    public void EveryResourceNameTheProgramReadsIsThere()
    {
        const BindingFlags statics = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
        foreach (var p in typeof(strings).GetProperties(statics).Where(p => p.PropertyType == typeof(string)))
            Assert.False(string.IsNullOrEmpty((string)p.GetValue(null)), "strings." + p.Name);
        foreach (var p in typeof(Properties.Resources).GetProperties(statics).Where(p => p.Name != "ResourceManager"))
            Assert.True(p.GetValue(null) != null, "Properties.Resources." + p.Name);

        // The invariant-culture set holds the form's neutral resources.
        var names = new ComponentResourceManager(typeof(CMainForm)).GetResourceSet(CultureInfo.InvariantCulture, true, true)
            .Cast<DictionaryEntry>().Select(e => (string)e.Key).ToList();
        string designer = File.ReadAllText(Path.Combine(Fixture.Root, "src/CMainForm.Designer.cs"));
        // ApplyResources names are key prefixes: keys take the form "name.Property", so a name
        // passes if any key starts with it plus a dot.
        foreach (Match m in Regex.Matches(designer, "ApplyResources\\([^,]+, \"([^\"]+)\"\\)"))
            Assert.True(names.Any(n => n.StartsWith(m.Groups[1].Value + ".")), "CMainForm.resx: " + m.Groups[1].Value);
        foreach (Match m in Regex.Matches(designer, "GetString\\(\"([^\"]+)\"\\)"))
            Assert.Contains(m.Groups[1].Value, names);
    }
}
