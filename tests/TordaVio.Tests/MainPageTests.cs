/*
 * Drives the main page through AppSession text commands such as tap, menu, set, pinch, pan,
 * pointer and wait, and checks the view model and the screen SVG. Most tests open sample.dst,
 * whose 13 points draw as seven stitch lines in two colours. They then compare the box around the
 * drawn lines before and after a command. Drawn parses every line and ellipse on the "gdc" view.
 * Stitches keeps the undashed lines, CrossHair the "2.5 2.5" dashed ones, and the design box uses
 * "5 5" dashes.
 */
using System.Globalization;
using System.Text.RegularExpressions;
using BelvoFen.GUI.Controls;
using BelvoFen.GUI.Viwes;
using Host;
using Microsoft.Maui;
using Microsoft.Maui.Handlers;

namespace TordaVio.Tests;

public class MainPageTests
{
    /// <summary>
    /// The info label text, with its exact spacing and separators.
    /// </summary>
    const string Info = "   Design: Tajima DST Embroidery File    | Design Size: 80 x 60   | Stitches: 13   | Colors: 2";

    [Fact]
    public void ToolBarItemsReachTheirCommands()
    {
        using var app = new AppSession();
        var vm = app.Open(AppSession.Sample("sample.dst")).ViewModel;
        Assert.Equal(13, vm.stichPoints.Count);

        app.Run("tap Zoom+");
        // mscale falls as the view zooms in: Zoom+ gives 0.775, and the drawing grows by 1/0.775.
        // Center then puts the scale back to 1 and the origin back to 0,0, so Zoom- from there
        // gives 1/0.775.
        Assert.Equal(0.775f, vm.mscale, 4);
        app.Run("tap Center");
        Assert.Equal((1f, 0f, 0f), (vm.mscale, vm.m_fWindowOrgX, vm.m_fWindowOrgY));
        app.Run("tap Zoom-");
        Assert.Equal(1 / 0.775f, vm.mscale, 4);
        app.Run("tap Points");
        Assert.True(vm.showPoints);
        // The second argument answers the file saver with an empty folder.
        app.Run("tap Export", "");
        Assert.Contains("[file saver] sample.dst - folder?", app.Output);
        app.Run("tap About");
        Assert.IsType<AboutPage>(app.Page);
        // Close leaves the About page before Settings is tapped.
        app.Run("tap Close").Run("tap Settings");
        Assert.IsType<SettingsDlg>(app.Page);
    }

    [Fact]
    public void SideBarIconOpensADesign()
    {
        using var app = new AppSession();
        // The side toolbar holds exactly one item, which has no text.
        var icon = Assert.Single(HostApp.Walk(app.Find<SideToolBar>("sideToolBar")).OfType<TToolBarItem>());
        Assert.Equal("", icon.Text);

        // The second argument is the path given to the file picker the icon opens.
        app.Run("tap #sideToolBar", AppSession.Sample("sample.dst"));

        Assert.Contains("[file picker] Please select an embroidary file", app.Output);
        Assert.Equal(7, Stitches(app).Count);
    }

    [Fact]
    public void OpenedDesignIsDrawnFittedAndCentred()
    {
        using var app = new AppSession();
        app.Open(AppSession.Sample("sample.dst"));

        var lines = Stitches(app);
        var (left, top, right, bottom) = Extent(lines);
        // The fit scale is 80/800 + 0.5 = 0.6. The 80 by 60 design therefore draws about 133.3 by
        // 100 pixels, centred on 600,400.
        float scale = 80f / 800 + 0.5f;
        Assert.Equal(7, lines.Count);
        // Two distinct strokes appear, one colour per section.
        Assert.Equal(2, lines.Select(l => l.Stroke).Distinct().Count());
        Assert.InRange(right - left, 80 / scale - 1, 80 / scale + 1);
        Assert.InRange(bottom - top, 60 / scale - 1, 60 / scale + 1);
        Assert.InRange((left + right) / 2, 599, 601);
        Assert.InRange((top + bottom) / 2, 399, 401);
    }

    [Fact]
    public void DesignInfoLineShowsFormatSizeStitchesAndColours()
    {
        using var app = new AppSession();
        app.Open(AppSession.Sample("sample.dst"));

        Assert.Equal(Info, ((Label)app.Find<Border>("DesignInfoCtrl").Content).Text);
        // Show also returns a text listing in which labels appear as "[label] " entries.
        Assert.Contains("[label] " + Info, app.Host.Show());
    }

    /// <summary>
    /// Each row gives a command, the point it zooms about and the expected factor. Buttons and the
    /// slider zoom about the view centre, and a pinch zooms about its own point. A pinch of 2
    /// expects 1.25 and a pinch of 0.5 expects 0.8, not the pinch's own scale.
    /// </summary>
    [Theory]
    [InlineData("tap Zoom+", 600, 400, 1 / 0.775)]
    [InlineData("tap Zoom-", 600, 400, 0.775)]
    [InlineData("set #mSlider 6.5", 600, 400, 1 / 0.775)]
    [InlineData("set #mSlider 4.5", 600, 400, 0.775)]
    [InlineData("pinch #gdc 2 300 200", 300, 200, 1.25)]
    [InlineData("pinch #gdc 0.5 300 200", 300, 200, 0.8)]
    public void ZoomScalesTheDrawingAboutItsPoint(string command, double x, double y, double factor)
    {
        using var app = new AppSession();
        app.Open(AppSession.Sample("sample.dst"));
        var before = Extent(Stitches(app));

        var after = Extent(Stitches(app.Run(command)));

        // Each edge must land at x + (edge − x) × factor, within 2 pixels. For example, a left
        // edge at 533.3 with Zoom+ goes to 600 − 66.7 × 1.29, about 514.
        Assert.InRange(after.Left, x + (before.Left - x) * factor - 2, x + (before.Left - x) * factor + 2);
        Assert.InRange(after.Right, x + (before.Right - x) * factor - 2, x + (before.Right - x) * factor + 2);
        Assert.InRange(after.Top, y + (before.Top - y) * factor - 2, y + (before.Top - y) * factor + 2);
        Assert.InRange(after.Bottom, y + (before.Bottom - y) * factor - 2, y + (before.Bottom - y) * factor + 2);
    }

    [Fact]
    public void CenterRefitsTheDesign()
    {
        using var app = new AppSession();
        app.Open(AppSession.Sample("sample.dst"));
        var fitted = Extent(Stitches(app));

        // After two zooms and a pan, Center must give back exactly the fitted box, scale 1 and the
        // slider at its midpoint.
        app.Run("tap Zoom+").Run("tap Zoom+").Run("pan #gdc 120 -60").Run("tap Center");

        Assert.Equal(fitted, Extent(Stitches(app)));
        Assert.Equal(1f, app.ViewModel.mscale);
        var slider = app.Find<Slider>("mSlider");
        Assert.Equal(slider.Maximum / 2, slider.Value);
    }

    [Theory]
    [InlineData("pointer #gdc press 100 100;pointer #gdc move 150 120;pointer #gdc release 150 120;pointer #gdc move 300 300", 50, 20)]
    [InlineData("pan #gdc 40 -20", 40, -20)]
    public void DragAndPanMoveTheDrawing(string commands, double dx, double dy)
    {
        using var app = new AppSession();
        app.Open(AppSession.Sample("sample.dst"));
        var before = Extent(Stitches(app));

        foreach (var command in commands.Split(';'))
            app.Run(command);

        Assert.Equal((before.Left + dx, before.Top + dy, before.Right + dx, before.Bottom + dy), Extent(Stitches(app)));
    }

    [Theory]
    [InlineData("tap Points")]
    [InlineData("menu Edit Show All Points")]
    public void PointsShowTheStitchPoints(string command)
    {
        using var app = new AppSession();
        app.Open(AppSession.Sample("sample.dst"));
        // The ellipse centres must match pointsForInfo in the same order.
        var points = app.ViewModel.m_Viewer2D.pointsForInfo.Select(p => ((double)p.x, (double)p.y));

        Assert.DoesNotContain(Drawn(app), s => s.Kind == "ellipse");

        // Running the same command twice turns the points on and then off.
        Assert.Equal(points, Drawn(app.Run(command)).Where(s => s.Kind == "ellipse").Select(s => (s.X1, s.Y1)));
        Assert.DoesNotContain(Drawn(app.Run(command)), s => s.Kind == "ellipse");
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void CrossHairFollowsEveryTenthPointerMoveWhileOn(bool on)
    {
        // The session's preferences JSON switches the crosshair setting.
        using var app = new AppSession(Settings("ShowCrossHairs", on));
        app.Open(AppSession.Sample("sample.dst"));

        // Nine moves draw no crosshair, and only the tenth draws it.
        for (int i = 1; i < 10; i++)
            app.Run($"pointer #gdc move {300 + i} 200");
        Assert.Empty(CrossHair(app));
        app.Run("pointer #gdc move 310 250");

        // When on, the crosshair lines cross the whole 1200 by 800 view through the pointer at
        // 310,250.
        Shape[] expected = on ? [new("line", 0, 250, 1200, 250, "#000000", "2.5 2.5"), new("line", 310, 0, 310, 800, "#000000", "2.5 2.5")] : [];
        Assert.Equal(expected, CrossHair(app));
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void DesignBoxBlinksEachSecondWhileOn(bool on)
    {
        using var app = new AppSession(Settings("ShowDesignBox", on));
        app.Open(AppSession.Sample("sample.dst"));
        var design = Extent(Stitches(app));

        var seen = new HashSet<bool>();
        // Waits of 1.1 seconds each, up to four, record whether the box is drawn, stopping once
        // both states have been seen. Each time the box shows, it must frame exactly the design.
        for (int i = 0; i < 4 && seen.Count < 2; i++)
        {
            var box = Drawn(app.Run("wait 1100")).Where(s => s.Dash == "5 5").ToList();
            if (box.Count > 0)
                Assert.Equal(design, Extent(box));
            seen.Add(box.Count > 0);
        }

        Assert.Equal(on ? new[] { false, true } : new[] { false }, seen.Order());
    }

    [Theory]
    [InlineData("File Open")]
    [InlineData("File Import")]
    public void FileMenuOpensADesign(string item)
    {
        using var app = new AppSession();
        // The second argument answers the file picker that the menu item opens.
        app.Run("menu " + item, AppSession.Sample("sample.dst"));

        Assert.Equal(Info, ((Label)app.Find<Border>("DesignInfoCtrl").Content).Text);
        Assert.Equal(7, Stitches(app).Count);
    }

    [Theory]
    [InlineData("File Save")]
    [InlineData("File Save As")]
    public void FileSaveIsUnderConstruction(string item)
    {
        using var app = new AppSession();
        app.Run("menu " + item);

        // Both save items lead to the same under-construction alert.
        Assert.Contains("[alert] Information: Save As Document - Under Construction TordaVio LTD.", app.Output);
    }

    [Fact]
    public void FileExitQuitsTheApplication()
    {
        using var app = new AppSession();

        app.Run("menu File Exit");

        // Quitting sets HasQuit and logs "[host] quit".
        Assert.True(app.Host.HasQuit);
        Assert.Contains("[host] quit", app.Output);
    }

    [Fact]
    public void OptionsSettingsTogglesTheSectionPanel()
    {
        using var app = new AppSession();
        var panel = app.Find<SliderWindow>("SettingsPanel");
        // The panel starts visible, and each menu use flips it.
        Assert.True(panel.IsVisible);

        app.Run("menu Options Settings");
        Assert.False(panel.IsVisible);
        app.Run("menu Options Settings");
        Assert.True(panel.IsVisible);
    }

    [Fact]
    public void AboutThreadsShowsAboutPageWithWebsiteLinkAndClose()
    {
        using var app = new AppSession();
        app.Run("menu About Threads About Threads");
        Assert.IsType<AboutPage>(app.Page);

        // Tapping the trial label hands the website address to the launcher. Close then returns to
        // MainPage.
        app.Run("tap You Have 6 Months Free trial - For more information visit our website");
        Assert.Contains("[launcher] https://www.vendor.example", app.Output);

        app.Run("tap Close");
        Assert.IsType<BelvoFen.GUI.Viwes.MainPage>(app.Page);
    }

    /// <summary>
    /// Builds {"": {key: "true"|"false"}}, with the value written as a string.
    /// </summary>
    static string Settings(string key, bool on) => "{\"\": {\"" + key + "\": \"" + (on ? "true" : "false") + "\"}}";

    /// <summary>
    /// An ellipse stores its centre in both X1,Y1 and X2,Y2. Stroke is null for ellipses, and Dash
    /// is null for undashed lines.
    /// </summary>
    record Shape(string Kind, double X1, double Y1, double X2, double Y2, string Stroke, string Dash);

    /// <summary>The lines and circles the drawing view draws, in its own coordinates, from `show`'s SVG.</summary>
    static List<Shape> Drawn(AppSession app)
    {
        app.Host.Show();
        string translate = AppSession.Translate(app.Find<View>("gdc"));
        // Matches self-closing line and ellipse elements and reads their attributes into a
        // dictionary. It keeps only those whose transform is the "gdc" view's.
        return Regex.Matches(File.ReadAllText(Path.Combine(app.Home, "screen.svg")), "<(line|ellipse) ([^>]*)/>")
            .Select(m => (Kind: m.Groups[1].Value, A: Regex.Matches(m.Groups[2].Value, "([a-z0-9-]+)=\"([^\"]*)\"").ToDictionary(a => a.Groups[1].Value, a => a.Groups[2].Value)))
            .Where(e => e.A["transform"] == translate)
            .Select(e => e.Kind == "line"
                ? new Shape("line", N(e.A["x1"]), N(e.A["y1"]), N(e.A["x2"]), N(e.A["y2"]), e.A["stroke"], e.A.GetValueOrDefault("stroke-dasharray"))
                : new Shape("ellipse", N(e.A["cx"]), N(e.A["cy"]), N(e.A["cx"]), N(e.A["cy"]), e.A["stroke"], null))
            .ToList();
    }

    static List<Shape> Stitches(AppSession app) => Drawn(app).Where(s => s.Kind == "line" && s.Dash == null).ToList();

    static List<Shape> CrossHair(AppSession app) => Drawn(app).Where(s => s.Dash == "2.5 2.5").ToList();

    static double N(string text) => double.Parse(text, CultureInfo.InvariantCulture);

    /// <summary>
    /// The box spans both ends of every shape. Min and Max throw on an empty list, so at least one
    /// shape must be drawn.
    /// </summary>
    static (double Left, double Top, double Right, double Bottom) Extent(List<Shape> shapes) => (
        shapes.Min(s => Math.Min(s.X1, s.X2)), shapes.Min(s => Math.Min(s.Y1, s.Y2)),
        shapes.Max(s => Math.Max(s.X1, s.X2)), shapes.Max(s => Math.Max(s.Y1, s.Y2)));
}
