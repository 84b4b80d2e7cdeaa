/*
 * Opens embroidery design files through an AppSession and checks what the app shows afterwards:
 * the decoded stitch list, the colour sections, the info label and the lines drawn on the "gdc"
 * view. The helpers flatten the view model into comparable strings. Stitches and Design do the
 * flattening, and DrawnLineEnds reads the screen SVG that Host.Show writes. A failed open is
 * checked through the "[alert]" lines in the session output, and the Design snapshot taken before
 * it must still match afterwards.
 */
using System.Globalization;
using System.Text.RegularExpressions;

namespace TordaVio.Tests;

public class FormatTests
{
    /// <summary>
    /// Expected alert when a file's bytes don't parse, or when its extension is not one the app
    /// reads.
    /// </summary>
    const string Damaged = "The file could not be opened. It appears to be damaged or corrupted. Please try another file.";
    /// <summary>
    /// Each sample holds two colour blocks, written as "x,y,pointType" triples: six points in the
    /// first block and four in the second.
    /// </summary>
    const string Block1 = "30,0,1 30,20,1 0,20,1 0,0,1 10,10,1 20,10,1";
    const string Block2 = "80,40,1 80,60,1 60,60,1 60,40,1";
    /// <summary>
    /// The same points with y negated, for samples whose decoded y values come out below zero.
    /// </summary>
    const string YDown1 = "30,0,1 30,-20,1 0,-20,1 0,0,1 10,-10,1 20,-10,1";
    const string YDown2 = "80,-40,1 80,-60,1 60,-60,1 60,-40,1";

    /// <summary>
    /// The rows differ only in the points that join the two blocks and in any trailing point, and
    /// the point types of these vary by format.
    /// </summary>
    [Theory]
    [InlineData("sample.csd", "Poem Embroidery File", Block1 + " 20,10,2 60,40,10 " + Block2)]
    [InlineData("sample_type1.csd", "Poem Embroidery File", Block1 + " 20,10,2 60,40,10 " + Block2)]
    [InlineData("sample.pcm", "PCM Embroidery File", Block1 + " 20,10,2 60,40,10 " + Block2)]
    [InlineData("sample.pcs", "Pfaff Embroidery File", Block1 + " 20,10,2 60,40,10 " + Block2)]
    [InlineData("sample.tap", "TAP Embroidery File", Block1 + " 20,10,2 60,40,10 " + Block2)]
    [InlineData("sample.dsb", "Barudan Embroidery File", Block1 + " 20,10,2 60,40,9 " + Block2)]
    [InlineData("sample.dsz", "Barudan Embroidery File", Block1 + " 20,10,2 60,40,9 " + Block2)]
    [InlineData("sample.exp", "Melco Expanded Embroidery File", Block1 + " 20,10,2 60,40,9 " + Block2)]
    [InlineData("sample.hus", "Husqavarna Embroidery File", Block1 + " 20,10,2 60,40,9 " + Block2)]
    [InlineData("sample.jef", "Janome Embroidery File", Block1 + " 20,10,2 60,40,9 " + Block2)]
    [InlineData("sample.sst", "SWF/Sunstar Embroidery File", Block1 + " 20,10,2 60,40,9 " + Block2)]
    [InlineData("sample.u01", "U01 Embroidery File", Block1 + " 20,10,2 60,40,9 " + Block2)]
    [InlineData("sample.dst", "Tajima DST Embroidery File", Block1 + " 20,10,2 60,40,9 " + Block2 + " 60,40,9")]
    [InlineData("sample.inb", "Inbro Embroidery File", Block1 + " 20,10,2 60,40,10 " + Block2 + " 60,40,1")]
    [InlineData("sample.ksm", "Pfaff Embroidery File", Block1 + " 20,10,9 60,40,2 " + Block2 + " 60,40,9")]
    [InlineData("sample.emd", "EMD Embroidery File", Block1 + " 60,40,10 " + Block2)]
    [InlineData("sample.plt", "PLT Embroidery File", Block1 + " 60,40,2 " + Block2)]
    [InlineData("sample.sew", "Janome Embroidery File", Block1 + " 20,10,2 60,40,1 80,40,9 80,60,1 60,60,1 60,40,1")]
    [InlineData("sample.xxx", "Singer Embroidery File", Block1 + " 20,10,2 20,10,9 60,40,9 " + Block2)]
    [InlineData("sample.pec", "Babylock Embroidery File", YDown1 + " 20,-10,2 60,-40,9 " + YDown2)]
    [InlineData("sample.pes", "Bernina/Babylock Embroidery File", YDown1 + " 20,-10,2 60,-40,9 " + YDown2)]
    [InlineData("sample.phb", "Brother Embroidery File", YDown1 + " 20,-10,2 60,-40,9 " + YDown2)]
    [InlineData("sample.shv", "SHV Embroidery File", "0,0,1 " + YDown1 + " 20,-10,2 60,-40,10 " + YDown2)]
    public void OpeningASampleShowsItsStitchesSectionsInfoAndDrawing(string sample, string format, string stitches)
    {
        using var app = new AppSession();

        app.Open(AppSession.Sample(sample));

        // The whole stitch list must match in order, including each point's type.
        Assert.Equal(stitches, Stitches(app));
        Assert.Equal(2, app.ViewModel.ColorSections.Count);
        string info = Info(app);
        // The trailing space makes the format name match whole, so a longer name that begins with
        // it would fail.
        Assert.Contains($"Design: {format} ", info);
        // The count comes from the expected string. For example, 6 + 2 + 4 gives 12 for most rows,
        // and the extra trailing point in the .dst row gives 13.
        Assert.Contains($"Stitches: {stitches.Split(' ').Length} ", info);
        Assert.EndsWith("Colors: 2", info);
        var sections = app.ViewModel.m_Viewer2D.SectionsDictionary;
        Assert.Equal(2, sections.Count);
        Assert.All(sections.Values, Assert.NotEmpty);
        var gdc = app.Find<GraphicsView>("gdc");
        var ends = DrawnLineEnds(app, gdc);
        // Each section line should be drawn once on the "gdc" view, giving two ends per line.
        Assert.Equal(2 * sections.Values.Sum(lines => lines.Count), ends.Count);
        Assert.All(ends, p => Assert.True(p.X >= 0 && p.X <= gdc.Width && p.Y >= 0 && p.Y <= gdc.Height, $"{p} outside the drawing"));
    }

    [Theory]
    [InlineData("design.dst", 512, 160001)]
    [InlineData("design.tap", 0, 160000)]
    public void ALargeDesignOpensWithAllItsStitches(string name, int header, int stitches)
    {
        // Each record moves one unit right. After 160000 of them the last point's x is 160000, and
        // a count over a 16-bit range still has to load.
        const int records = 160000;
        using var app = new AppSession();
        string path = Path.Combine(app.Home, name);
        // Only the .dst row gets a 512-byte header, filled with spaces.
        var file = Enumerable.Repeat((byte)' ', header).ToList();
        for (int i = 0; i < records; i++)
            file.AddRange([0x01, 0x00, 0x03]); // one unit to the right
        file.AddRange([0x00, 0x00, 0xF3]); // end
        File.WriteAllBytes(path, file.ToArray());

        app.Open(path);

        // The .dst row expects one more point than there are records, and the .tap row expects
        // exactly one per record.
        Assert.Equal(stitches, app.ViewModel.stichPoints.Count);
        Assert.Equal(records, app.ViewModel.stichPoints[^1].x);
        Assert.Contains($"Stitches: {stitches} ", Info(app));
    }

    [Fact]
    public void PltPenDownLinesWithNoPairOrSeveralPairsAllOpen()
    {
        using var app = new AppSession();
        string path = Path.Combine(app.Home, "design.plt");
        // Mixes "PD;" with no coordinates and "PD" lines carrying one, two or four pairs. These
        // must decode to the same stitches as the PLT sample, with no alert.
        File.WriteAllText(path, "IN;\nSP1;\nPD;\nPD30,0,30,20,0,20;\nPD0,0;\nPD10,10,20,10;\nSP2;\nPU60,40;\nPD;\nPD80,40,80,60,60,60,60,40;\nPU;\nSP0;\n");

        app.Open(path);

        Assert.Empty(Alerts(app));
        Assert.Equal(Block1 + " 60,40,2 " + Block2, Stitches(app));
    }

    /// <summary>
    /// The first two rows expect the generic damaged alert: a valid .dst renamed to an unknown
    /// extension, and seven junk bytes under .dst. The .hus row expects that format's own alert
    /// instead.
    /// </summary>
    [Theory]
    [InlineData("design.abc", "sample.dst", Damaged)]
    [InlineData("design.dst", null, Damaged)]
    [InlineData("design.hus", null, "Load Husqavarna Embroidery File - Under Construction TordaVio LTD.")]
    public void AFileThatCannotBeReadShowsTheAlertAndKeepsTheDesign(string name, string copyOf, string alert)
    {
        using var app = new AppSession();
        // A good design is loaded first so that the failed open can be shown to leave it
        // untouched.
        app.Open(AppSession.Sample("sample.jef"));
        string before = Design(app);
        string path = Path.Combine(app.Home, name);
        if (copyOf != null)
            File.Copy(AppSession.Sample(copyOf), path);
        else
            File.WriteAllBytes(path, [1, 2, 3, 4, 5, 6, 7]);

        app.Open(path);

        // Exactly one alert line must appear.
        Assert.Equal([$"[alert] Information: {alert}"], Alerts(app));
        Assert.Equal(before, Design(app));
    }

    [Fact]
    public void CancellingThePickerKeepsTheDesign()
    {
        using var app = new AppSession();
        app.Open(AppSession.Sample("sample.jef"));
        string before = Design(app);

        // An empty answer to the file picker cancels the open.
        app.Open("");

        // Both Open calls go through the file picker, so two picker lines appear.
        Assert.Equal(2, Regex.Matches(app.Output, @"\[file picker\]").Count);
        Assert.Empty(Alerts(app));
        Assert.Equal(before, Design(app));
    }

    static string Stitches(AppSession app) =>
        string.Join(" ", app.ViewModel.stichPoints.Select(p => $"{p.x},{p.y},{p.pointType}"));

    static string Info(AppSession app) => ((Label)app.Find<Border>("DesignInfoCtrl").Content).Text;

    /// <summary>
    /// The snapshot covers stitches, section count, info text and the line count of each drawn
    /// section, so any change to the design alters it.
    /// </summary>
    static string Design(AppSession app) =>
        $"{Stitches(app)} | {app.ViewModel.ColorSections.Count} | {Info(app)} | " +
        string.Join(",", app.ViewModel.m_Viewer2D.SectionsDictionary.Select(s => s.Value.Count));

    /// <summary>
    /// TrimEnd drops any trailing carriage return or spaces before comparing.
    /// </summary>
    static string[] Alerts(AppSession app) =>
        app.Output.Split('\n').Where(line => line.StartsWith("[alert]")).Select(line => line.TrimEnd()).ToArray();

    /// <summary>Both ends of every line the view draws in the screen's SVG, in the view's own coordinates.</summary>
    static List<Point> DrawnLineEnds(AppSession app, GraphicsView view)
    {
        // Show writes screen.svg into Home, so it must run before the file is read.
        app.Host.Show();
        string svg = File.ReadAllText(Path.Combine(app.Home, "screen.svg"));
        // Lines whose transform equals this view's translation belong to it, which leaves out
        // lines drawn by other views.
        string translate = AppSession.Translate(view);
        // The invariant culture makes "." parse as the decimal point whatever culture the machine
        // uses.
        static double N(Group g) => double.Parse(g.Value, CultureInfo.InvariantCulture);
        // The pattern expects x1, y1, x2 and y2 in that order, with the transform attribute after
        // them.
        return Regex.Matches(svg, @"<line x1=""([-\d.]+)"" y1=""([-\d.]+)"" x2=""([-\d.]+)"" y2=""([-\d.]+)""[^>]* transform=""([^""]+)""")
            .Where(m => m.Groups[5].Value == translate)
            .SelectMany(m => new[] { new Point(N(m.Groups[1]), N(m.Groups[2])), new Point(N(m.Groups[3]), N(m.Groups[4])) })
            .ToList();
    }
}
