/*
 * Checks the colour sections of a loaded sample.dst. It covers picking a section by double tap or
 * by tab, the ColorPicker's entries and bars, recolouring, each tab's own drawing, and the sliding
 * section panel. Red and Green are the sample's two section colours, and Cyan and Teal are colours
 * the tests set. Selection is read from each section's MViewer2DSections.bSelected. Drawn colours
 * are read back from the screen SVG by matching each line's ends and transform.
 */
using System.Globalization;
using System.Text.RegularExpressions;
using BelvoFen.GUI.Controls;
using Host;
using NViewer2D;

namespace TordaVio.Tests;

public class SectionColourTests
{
    /// <summary>
    /// These are in ToArgbHex form. The SVG writes lowercase, so comparisons with it lowercase
    /// these first.
    /// </summary>
    const string Red = "#FF0000", Green = "#00FF00", Cyan = "#00FFFF", Teal = "#007F7F";

    [Fact]
    public void DoubleTapOnAStitchOpensThePickerForItsSectionAndXClosesIt()
    {
        using var app = Loaded();
        // Sections are indexed from 0 here, but SectionID counts from 1: the second section, index
        // 1, is SectionID 2.
        var line = app.ViewModel.m_Viewer2D.SectionsDictionary[1][0];

        // A double tap at the midpoint of the section's first line picks that section.
        app.Run(Invariant($"doubletap #gdc {(line.X1 + line.X2) / 2} {(line.Y1 + line.Y2) / 2}"));

        Assert.True(app.MainPage.ColorSectionVisible);
        Assert.Equal(2, Picker(app).SectionID);
        Assert.Equal(Green, Picker(app).SelectedColor.ToArgbHex());
        Assert.Equal("R=0 G=255 B=0", app.Find<Label>("rgbLabel").Text);
        Assert.Equal([false, true], Selected(app));

        // The exit button hides the picker, sets SectionID back to -1 and clears every selection.
        app.Run("tap #colorPickerPanelExitBtn");

        Assert.False(app.MainPage.ColorSectionVisible);
        Assert.Equal(-1, Picker(app).SectionID);
        Assert.Equal([false, false], Selected(app));
    }

    [Theory]
    [InlineData(0, 0, 11, 1)]
    [InlineData(0, 0, 13, 0)]
    [InlineData(1, 11, 0, 2)]
    [InlineData(1, 13, 0, 0)]
    public void DoubleTapPicksTheNearestSectionWithin12Px(int section, float dx, float dy, int picked)
    {
        using var app = Loaded();
        var line = app.ViewModel.m_Viewer2D.SectionsDictionary[section][0];

        app.Run(Invariant($"doubletap #gdc {line.X1 + dx} {line.Y1 + dy}"));

        Assert.Equal(picked > 0, app.MainPage.ColorSectionVisible);
        Assert.Equal(picked > 0 ? picked : -1, Picker(app).SectionID);
        // Only the picked section may be selected, and none after a miss.
        Assert.Equal(Enumerable.Range(1, 2).Select(id => id == picked), Selected(app));
    }

    [Fact]
    public void TappingATabOpensThePickerAndFramesOnlyThatSection()
    {
        using var app = Loaded();

        // Tapping tab 2 and then tab 1 leaves only section 1 selected.
        app.Run("tap 2").Run("tap 1");

        Assert.True(app.MainPage.ColorSectionVisible);
        Assert.Equal(1, Picker(app).SectionID);
        Assert.Equal(Red, Picker(app).SelectedColor.ToArgbHex());
        Assert.Equal([true, false], Selected(app));
        // Only one frame is drawn (dark blue, width 8), and it sits on the first tab's view.
        var frame = Assert.Single(Regex.Matches(Svg(app), @"stroke=""#00008b"" stroke-width=""8"" transform=""([^""]+)"""));
        Assert.Equal(AppSession.Translate(TabView(app, 0)), frame.Groups[1].Value);
    }

    [Fact]
    public void PickFromTheEntriesRecoloursOnlyThatSectionInDrawingAndTab()
    {
        using var app = Loaded();
        app.Run("tap 2");

        // r1 holds the hue from 0 to 1. Moving Green's hue from 0.33 to 0.5 shows Cyan, but the
        // section keeps Green until Pick.
        app.Run("set #r1 0.5");

        Assert.Equal(Cyan, ((SolidColorBrush)app.Find<Microsoft.Maui.Controls.Shapes.Rectangle>("selectedColorRect").Fill).Color.ToArgbHex());
        Assert.Equal("R=0 G=255 B=255", app.Find<Label>("rgbLabel").Text);
        Assert.Equal(Green, app.ViewModel.ColorSections[1].SectionColor.ToArgbHex());

        app.Run("tap Pick");

        var vm = app.ViewModel;
        Assert.Equal([Red, Cyan], vm.ColorSections.Select(s => s.SectionColor.ToArgbHex()));
        Assert.Equal([Red, Cyan], vm.m_Viewer2D.SectionsColors.Select(c => c.ToArgbHex()));
        // The first six points are the first section's and stay Red, and every later point becomes
        // Cyan.
        Assert.Equal([Red, Red, Red, Red, Red, Red], vm.stichPoints.Take(6).Select(p => p.pointColor.ToArgbHex()));
        Assert.All(vm.stichPoints.Skip(6), p => Assert.Equal(Cyan, p.pointColor.ToArgbHex()));
        Assert.Equal([Red, Cyan], Tabs(app).Select(t => t.SectionColor.ToArgbHex()));
        // Pick clears the selection.
        Assert.Equal([false, false], Selected(app));
        var lines = Lines(Svg(app));
        var gdc = AppSession.Translate(app.Find<View>("gdc"));
        // Each section line on "gdc" must be drawn in its section's colour. The key is formatted
        // with the invariant culture so that it matches the SVG text.
        foreach (var (section, colour) in new[] { (0, Red), (1, Cyan) })
            Assert.All(vm.m_Viewer2D.SectionsDictionary[section], l =>
                Assert.Equal(colour.ToLowerInvariant(), lines[(Invariant($"{l.X1} {l.Y1} {l.X2} {l.Y2}"), gdc)]));
        Assert.All(lines.Where(l => l.Key.Transform == AppSession.Translate(TabView(app, 1))), l => Assert.Equal("#00ffff", l.Value));
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void BarsChangeTheColourAndTheSectionFollowsOnlyWhileTheSettingIsOn(bool live)
    {
        // Null preferences leave the setting at its default, which this test expects to recolour
        // the section live.
        using var app = Loaded(live ? null : """{ "": { "SectionColorChangeDuringPicker": "false" } }""");
        app.Run("tap 1");

        app.Run("pointer #bar1 press 105 35").Run("pan #bar3 -100 0");

        // After the press and the pan the entries read hue 0.5, saturation 1 and value 0.5, which
        // is Teal, 0,127,127.
        Assert.Equal(Teal, Picker(app).SelectedColor.ToArgbHex());
        Assert.Equal("R=0 G=127 B=127", app.Find<Label>("rgbLabel").Text);
        Assert.Equal(["0.5", "1", "0.5"], new[] { "r1", "g1", "b1" }.Select(e => app.Find<Entry>(e).Text));
        // With the setting off, section 0 stays Red until Pick.
        Assert.Equal(live ? Teal : Red, app.ViewModel.ColorSections[0].SectionColor.ToArgbHex());
        Assert.Equal(live ? Teal : Red, app.ViewModel.m_Viewer2D.SectionsColors[0].ToArgbHex());

        app.Run("tap Pick");

        Assert.Equal([Teal, Green], app.ViewModel.m_Viewer2D.SectionsColors.Select(c => c.ToArgbHex()));
    }

    [Theory]
    [InlineData(255, 0, 0, "0 1 1")]
    [InlineData(255, 255, 0, "0.17 1 1")]
    [InlineData(0, 255, 0, "0.33 1 1")]
    [InlineData(0, 255, 255, "0.5 1 1")]
    [InlineData(0, 0, 255, "0.67 1 1")]
    [InlineData(255, 0, 255, "0.83 1 1")]
    [InlineData(255, 0, 1, "1 1 1")]
    [InlineData(102, 51, 51, "0 0.5 0.4")]
    [InlineData(128, 128, 128, "0 0 0.5")]
    [InlineData(0, 0, 0, "0 0 0")]
    public void PickerShowsAColourAsHsvAndPicksItBackUnchanged(int r, int g, int b, string hsv)
    {
        using var app = Loaded();
        app.Run("tap 1");
        var colour = Color.FromRgb(r, g, b);

        Ui.Run(() => Picker(app).SelectedColor = colour);
        app.Run("tap Pick");

        Assert.Equal(hsv, string.Join(" ", new[] { "r1", "g1", "b1" }.Select(e => app.Find<Entry>(e).Text)));
        // Going through HSV and back must give the same 0–255 channels after rounding.
        Assert.Equal(Rgb(colour), Rgb(app.ViewModel.m_Viewer2D.SectionsColors[0]));
    }

    [Theory]
    [InlineData(0, 255, 0, 0)]
    [InlineData(60, 255, 255, 0)]
    [InlineData(120, 0, 255, 0)]
    [InlineData(180, 0, 255, 255)]
    [InlineData(240, 0, 0, 255)]
    [InlineData(300, 255, 0, 255)]
    [InlineData(359.765, 255, 0, 1)]
    public void HsvDrawerConvertsBothWaysAtTheSegmentEdges(double hue, int r, int g, int b)
    {
        var drawer = new HsvDrawer();

        var colour = drawer.ColorFromHSV(hue, 1, 1);
        drawer.ColorToHSV(Color.FromRgb(r, g, b), out float h, out float s, out float v);

        Assert.Equal(Color.FromRgb(r, g, b).ToArgbHex(), colour.ToArgbHex());
        Assert.Equal(hue, h, 0.01);
        // Full saturation and value must come back exactly as 1.
        Assert.Equal((1f, 1f), (s, v));
    }

    [Fact]
    public void EachTabShowsItsNumberColourModeAndItsOwnDrawing()
    {
        using var app = Loaded();
        var sections = app.ViewModel.ColorSections;
        var tabs = Tabs(app);
        string svg = Svg(app);

        // Each tab's l1 label shows its section number, counting from 1.
        Assert.Equal(["1", "2"], tabs.Select(t => ((Label)t.FindByName("l1")).Text));
        Assert.Equal([Red, Green], tabs.Select(t => t.SectionColor.ToArgbHex()));
        Assert.Equal(sections.Select(s => s.StichMode), tabs.Select(t => t.StichModes));
        var lines = Lines(svg);
        for (int i = 0; i < 2; i++)
        {
            // A tab's view draws the section's own MViewer2DSections object. Every line drawn with
            // that tab's transform must carry the section colour.
            Assert.Same(sections[i].MViewer2DSections, TabView(app, i).Drawable);
            var drawn = lines.Where(l => l.Key.Transform == AppSession.Translate(TabView(app, i))).Select(l => l.Value).ToList();
            Assert.NotEmpty(drawn);
            Assert.All(drawn, stroke => Assert.Equal(sections[i].SectionColor.ToArgbHex().ToLowerInvariant(), stroke));
        }
    }

    [Fact]
    public void DrawingTheTabsLeavesTheSectionsStitchesAsTheDesignHasThem()
    {
        using var app = Loaded();
        // The lists are captured before the tabs are drawn. Afterwards, their points joined in
        // section order must still equal the first points of the design, in order.
        var sections = app.ViewModel.ColorSections.Select(s => s.MViewer2DSections.ListStichPoints).ToList();

        Svg(app);

        var design = app.ViewModel.stichPoints.Select(p => (p.x, p.y));
        Assert.Equal(design.Take(sections.Sum(s => s.Count)), sections.SelectMany(s => s).Select(p => (p.x, p.y)));
    }

    [Fact]
    public void SectionPanelSetsStripHeightAndOrientationAndResetPutsThemBack()
    {
        using var app = Loaded();
        var strip = app.Find<CollectionView>("colorSectionsCollectionCtr");

        // The panel is slid in before its slider and buttons are used.
        SlidePanelIn(app);
        app.Run("set #sectionSizeSlider 100").Run("tap Vertical");

        // A section size of 100 sets the strip height. Vertical rotates both the sections and
        // their tabs by -90.
        Assert.Equal(100, strip.HeightRequest);
        Assert.Equal([-90.0, -90.0], app.ViewModel.ColorSections.Select(s => s.Rotate));
        Assert.Equal([-90.0, -90.0], Tabs(app).Select(t => t.Rotation));

        app.Run("tap Horizontal");

        Assert.Equal([0.0, 0.0], Tabs(app).Select(t => t.Rotation));

        // Reset puts the height back to 25 and the rotation back to 0. It also hides the picker
        // that tapping tab 1 had opened.
        app.Run("tap Vertical").Run("tap 1").Run("tap Reset");

        Assert.Equal(25, strip.HeightRequest);
        Assert.Equal([0.0, 0.0], Tabs(app).Select(t => t.Rotation));
        Assert.False(app.MainPage.ColorSectionVisible);
    }

    [Fact]
    public void SwapButtonSlidesThePanelInAndOutAgain()
    {
        using var app = new AppSession();
        var swap = app.Find<View>("swapBtn");
        var panel = app.Find<View>("mainBorder");
        // The panel starts off to the side at 350. Sliding in puts the swap button at -350 and the
        // panel at 0.
        Assert.Equal(350, panel.TranslationX);

        SlidePanelIn(app);

        Assert.Equal(-350, swap.TranslationX);
        Assert.Equal(0, panel.TranslationX);

        Slide(app, 0, 350);

        // After sliding back, the panel's "Section Size" label is no longer listed, but the swap
        // button still is.
        Assert.Equal((0.0, 350.0), (swap.TranslationX, panel.TranslationX));
        string shown = app.Host.Show();
        Assert.DoesNotContain("[label] Section Size", shown);
        Assert.Contains("[button] ⇄", shown);
    }

    [Fact]
    public void SliderSwitchShowsThePanelAndTogglesTheZoomSlider()
    {
        using var app = new AppSession();
        var panel = app.Find<View>("SettingsPanel");
        var slider = app.Find<Slider>("mSlider");
        app.Run("menu Options Settings");
        // The first switch tap shows the panel again and disables the zoom slider. The second
        // leaves the panel shown and enables the slider again.
        Assert.False(panel.IsVisible);

        app.Run("tap #sliderSwitchBtn");

        Assert.True(panel.IsVisible);
        Assert.False(slider.IsEnabled);

        app.Run("tap #sliderSwitchBtn");

        Assert.True(panel.IsVisible);
        Assert.True(slider.IsEnabled);
    }

    [Fact]
    public void HideButtonHidesThePicker()
    {
        using var app = Loaded();
        app.Run("tap 2");

        app.Run("tap #colorSectionHideBtn");

        Assert.False(app.MainPage.ColorSectionVisible);
    }

    [Theory]
    [InlineData(100, 10, true, 100, 10)]
    [InlineData(800, 0, false, 0, 0)]
    [InlineData(-800, 0, false, 0, 0)]
    [InlineData(0, -600, false, 0, 0)]
    [InlineData(0, 50, false, 0, 0)]
    public void DraggingThePickerMovesItOrHidesItPastTheEdges(double dx, double dy, bool shown, double x, double y)
    {
        using var app = Loaded();
        app.Run("tap 1");
        var picker = app.Find<View>("colorSectionsCtrPanel");

        app.Run(Invariant($"pan #colorSectionsCtrPanel {dx} {dy}"));

        Assert.Equal((shown, x, y), (picker.IsVisible, picker.TranslationX, picker.TranslationY));
    }

    [Theory]
    [InlineData(100, 10, "0,0,0")]
    [InlineData(800, 0, "-90,25,90")]
    [InlineData(0, -600, "-110,21,270")]
    [InlineData(-800, 0, "-80,27,0")]
    [InlineData(0, 50, "-75,20,180")]
    public void DraggingTheSectionPanelDocksThePickerBySideAndPutsThePanelBack(double dx, double dy, string pickerAt)
    {
        using var app = new AppSession();
        var panel = app.Find<View>("SettingsPanel");
        var picker = app.Find<View>("colorSectionsCtrPanel");

        app.Run(Invariant($"pan #SettingsPanel {dx} {dy}"));

        Assert.Equal("0,0", Invariant($"{panel.TranslationX},{panel.TranslationY}"));
        Assert.Equal(pickerAt, Invariant($"{picker.TranslationX},{picker.TranslationY},{picker.Rotation}"));
        Assert.Equal(pickerAt == "0,0,0", picker.IsVisible);
    }

    /// <summary>
    /// Null preferences use the session's defaults.
    /// </summary>
    static AppSession Loaded(string preferences = null)
    {
        var app = new AppSession(preferences);
        app.Open(AppSession.Sample("sample.dst"));
        return app;
    }

    static void SlidePanelIn(AppSession app) => Slide(app, -350, 0);

    /// <summary>Taps the swap button and lets its slide end with the button and the panel at these translations.</summary>
    static void Slide(AppSession app, double swapAt, double panelAt)
    {
        app.Run("tap ⇄");
        // Polls every 100 milliseconds, at most 30 times, until both the button and the panel
        // reach their targets. A slide that never finishes still ends the loop.
        for (int i = 0; i < 30 && (app.Find<View>("swapBtn").TranslationX != swapAt || app.Find<View>("mainBorder").TranslationX != panelAt); i++)
            app.Run("wait 100");
    }

    /// <summary>
    /// Keeps "." as the decimal point in the commands and line keys, whatever the culture.
    /// </summary>
    static string Invariant(FormattableString text) => text.ToString(CultureInfo.InvariantCulture);

    /// <summary>
    /// Turns 0–1 channels into rounded 0–255 values, so that colours can be compared as whole
    /// numbers.
    /// </summary>
    static string Rgb(Color c) => string.Join(" ", new[] { c.Red, c.Green, c.Blue }.Select(v => Math.Round(v * 255)));

    static ColorPicker Picker(AppSession app) => app.Find<ColorPicker>("colorPickerPanel");

    static bool[] Selected(AppSession app) => app.ViewModel.ColorSections.Select(s => s.MViewer2DSections.bSelected).ToArray();

    /// <summary>
    /// Tabs are listed in the order the page tree is walked.
    /// </summary>
    static List<SectionTabItem> Tabs(AppSession app) => HostApp.Walk(app.Page).OfType<SectionTabItem>().ToList();

    static GraphicsView TabView(AppSession app, int index) => (GraphicsView)Tabs(app)[index].FindByName("sectionGdc");

    /// <summary>The screen as Show writes it.</summary>
    static string Svg(AppSession app)
    {
        app.Host.Show();
        return File.ReadAllText(Path.Combine(app.Home, "screen.svg"));
    }

    /// <summary>Each drawn line's stroke, by its ends ("x1 y1 x2 y2") and transform.</summary>
    static Dictionary<(string Ends, string Transform), string> Lines(string svg) =>
        Regex.Matches(svg, @"<line x1=""([-\d.]+)"" y1=""([-\d.]+)"" x2=""([-\d.]+)"" y2=""([-\d.]+)""[^>]* stroke=""(#\w+)""[^>]* transform=""([^""]+)""")
            .GroupBy(m => ($"{m.Groups[1]} {m.Groups[2]} {m.Groups[3]} {m.Groups[4]}", m.Groups[6].Value))
            .ToDictionary(g => g.Key, g => g.Last().Groups[5].Value);
}
