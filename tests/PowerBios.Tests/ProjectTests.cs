/*
 * Checks what the load, selection and script jobs rest on without starting WPF: the setting
 * catalogues, the tabs and names in MainWindow.xaml, the resources built into PowerBios.dll and
 * the editor theme.
 */
using System.Reflection.Metadata;
using System.Reflection.PortableExecutable;
using System.Resources;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Xunit;

/// <summary>
/// Finds the repository by walking up from the test output folder to PowerBios.sln, then reads
/// src/MainWindow.xaml, every top-level .cs file in src and the two semicolon-separated catalogues
/// once into static fields. Catalogue rows are checked field by field, while the other tests pull
/// names out of the joined source text with regular expressions and require each one in the XAML,
/// the catalogues or the built assembly. The assembly test needs a build under src/bin to have run
/// first.
/// </summary>
public class ProjectTests
{
    static readonly string Src = Path.Combine(Root(), "src");
    static string Root()
    {
        // If no folder up to the drive root holds PowerBios.sln, GetDirectoryName returns null and
        // Path.Combine throws ArgumentNullException.
        var dir = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(dir, "PowerBios.sln"))) dir = Path.GetDirectoryName(dir);
        return dir;
    }
    static readonly string Xaml = File.ReadAllText(Path.Combine(Src, "MainWindow.xaml"));
    /// <summary>
    /// Subfolders of src are not read, and the files are joined with no separator, so every regex
    /// below sees one string.
    /// </summary>
    static readonly string Code = string.Concat(Directory.GetFiles(Src, "*.cs").Select(File.ReadAllText));
    static string[] Lines(string csv) => File.ReadAllLines(Path.Combine(Src, "Resources", csv));

    // The same replacements as CreateDico, wrapped as ParseHelp wraps them.
    static string HelpXaml(string help) =>
        "<TextBlock xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\">" +
        help.Replace("<B>", "<Bold>").Replace("</B>", "</Bold>").Replace("<BR>", "<LineBreak></LineBreak>")
            .Replace("<Bul>", "<LineBreak></LineBreak><Ellipse Height=\"5\" Width=\"5\" Fill=\"Black\" Margin=\"5, 0, 5, 1\"/>") +
        "</TextBlock>";

    [Theory]
    [InlineData("ThinkCentreList.csv")]
    [InlineData("ThinkPadList.csv")]
    public void Catalogue_lines_load_as_settings(string csv)
    {
        var fields = Lines(csv).Select(l => l.Split(';')).ToList();
        Assert.All(fields, f => Assert.Equal(8, f.Length));
        // Field 0 is the item key and must not repeat within one catalogue; the same key may still
        // appear in both files.
        Assert.Equal(fields.Count, fields.Select(f => f[0]).Distinct().Count());
        Assert.All(fields, f => Assert.Contains(f[5], new[] { "Drop", "Toggle", "Time", "Boot" }));
        // XDocument.Parse throws on unbalanced markup, so a help text with an open B tag fails
        // here.
        Assert.All(fields, f => XDocument.Parse(HelpXaml(f[7])));
        // Boot editors need one of the sections CreateBiosItem places at the top.
        var bootSections = new[] { "Boot", "Primary Boot Sequence", "Error Boot Sequence", "Automatic Boot Sequence", "BootOrder", "Boot Priority Order" };
        // Field 3 is the section, checked only for rows whose field 5 is Boot.
        Assert.All(fields.Where(f => f[5] == "Boot"), f => Assert.Contains(f[3], bootSections));
    }

    // An uncatalogued item goes to the unknown-item handler, where a date or time value stops
    // the whole load; each one the load code names must be a Time row.
    [Fact]
    public void Date_and_time_items_named_by_the_load_code_are_catalogued()
    {
        var rows = Lines("ThinkCentreList.csv").Concat(Lines("ThinkPadList.csv")).Select(l => l.Split(';')).ToList();
        // Each name the code compares with WmiItem must be a Time row in either catalogue.
        foreach (Match m in Regex.Matches(Code, "WmiItem == \"([^\"]+)\""))
            Assert.Contains(rows, f => f[0] == m.Groups[1].Value && f[5] == "Time");
    }

    [Fact]
    public void Every_menu_has_its_tab_and_counter()
    {
        // Field 2 is the menu; Main and New are added because no catalogue row names them.
        var menus = Lines("ThinkCentreList.csv").Concat(Lines("ThinkPadList.csv")).Select(l => l.Split(';')[2])
            .Append("Main").Append("New").Distinct();
        foreach (var m in menus)
            foreach (var name in new[] { "Wrap_Menu_", "Border_Count_Tab_", "Count_Tab_" })
                Assert.Contains("x:Name=\"" + name + m + "\"", Xaml);
        // Matched as one literal, so the Config counter must start at 0 with Text written right
        // after x:Name.
        Assert.Contains("x:Name=\"Count_Tab_Config\" Text=\"0\"", Xaml);
    }

    [Fact]
    public void Looked_up_names_and_unsubscribed_handlers_are_in_the_xaml()
    {
        foreach (Match m in Regex.Matches(Code, "FindName\\(\"(\\w+)\"\\)"))
            Assert.Contains("x:Name=\"" + m.Groups[1].Value + "\"", Xaml);
        foreach (Match m in Regex.Matches(Code, @"void (\w+)\s*\(object sender, [\w.]*EventArgs \w+\)"))
        {
            var handler = m.Groups[1].Value;
            // A handler subscribed in code with += is skipped; any other must appear in the XAML
            // as an attribute value, such as Click="Handler".
            if (!Regex.IsMatch(Code, @"\+=\s*" + handler + @"\b"))
                Assert.Contains("=\"" + handler + "\"", Xaml);
        }
    }

    [Fact]
    public void Built_dll_holds_the_catalogues_theme_and_images()
    {
        // Takes the first PowerBios.dll under bin, whichever configuration built it.
        var dll = Directory.GetFiles(Path.Combine(Src, "bin"), "PowerBios.dll", SearchOption.AllDirectories).First();
        using var pe = new PEReader(File.OpenRead(dll));
        var md = pe.GetMetadataReader();
        var resources = md.ManifestResources.ToDictionary(h => md.GetString(md.GetManifestResource(h).Name), h => md.GetManifestResource(h));
        Assert.Contains("PowerBios.Resources.ThinkCentreList.csv", resources.Keys);
        Assert.Contains("PowerBios.Resources.ThinkPadList.csv", resources.Keys);

        var g = resources["PowerBios.g.resources"];
        // The resource's Offset counts from the start of the CLI resources directory, and the data
        // there begins with its length as a 4-byte integer.
        var block = pe.GetSectionData(pe.PEHeaders.CorHeader.ResourcesDirectory.RelativeVirtualAddress + (int)g.Offset).GetReader();
        var bytes = block.ReadBytes(block.ReadInt32());
        using var reader = new ResourceReader(new MemoryStream(bytes));
        var keys = reader.Cast<System.Collections.DictionaryEntry>().Select(e => (string)e.Key).ToList();
        Assert.Contains("resources/powershell-dark.xshd", keys);
        // WPF stores keys in PowerBios.g.resources in lower case, so the image name from the code
        // is lowered before the lookup.
        foreach (Match m in Regex.Matches(Code, "images/(\\w+\\.png)"))
            Assert.Contains("images/" + m.Groups[1].Value.ToLowerInvariant(), keys);
    }

    [Fact]
    public void Editor_theme_is_a_named_xshd_definition()
    {
        var doc = XDocument.Load(Path.Combine(Src, "Resources", "PowerShell-Dark.xshd"));
        // HighlightingLoader.Load rejects any root whose local name is not SyntaxDefinition and
        // takes the definition's name from its name attribute.
        Assert.Equal("{http://icsharpcode.net/sharpdevelop/syntaxdefinition/2008}SyntaxDefinition", doc.Root.Name.ToString());
        Assert.False(string.IsNullOrEmpty((string)doc.Root.Attribute("name")));
    }
}
