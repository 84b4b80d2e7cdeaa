/*
 * Pins viewer arithmetic to concrete numbers: zoom and pinch steps after a pan, the slider range
 * from the fit scale, StichPointsGDI fitting, flipping and centring, and splitting and recolouring
 * stitch sections by colour.
 */
using BelvoFen.Classes.Drawing;

namespace TordaVio.Tests;

public class ViewerRulesTests
{
    static readonly Dictionary<char, Color> Thread = new() { ['R'] = Colors.Red, ['G'] = Colors.Green, ['B'] = Colors.Blue };

    [Theory]
    [InlineData("tap Zoom+", 0.775f, 470.97f, 400f)]
    [InlineData("tap Zoom-", 1 / 0.775f, 522.5f, 400f)]
    [InlineData("pinch #gdc 2 0 0", 0.8f, 625f, 500f)]
    [InlineData("pinch #gdc 0.5 0 0", 1.25f, 400f, 320f)]
    public void ZoomStepMovesTheWindowOriginAsDocumented(string command, float scale, float x, float y)
    {
        using var app = new AppSession();
        var vm = app.Open(AppSession.Sample("sample.dst")).Run("pan #gdc 500 400").ViewModel;

        // In the pinch rows the expected origin is the panned origin divided by the new scale, so
        // 500 / 0.8 = 625 and 400 / 0.8 = 500.
        app.Run(command);

        Assert.Equal(scale, vm.mscale, 4);
        Assert.Equal(x, vm.m_fWindowOrgX, 2);
        Assert.Equal(y, vm.m_fWindowOrgY, 2);
    }

    [Fact]
    public void SliderRangeGrowsWithTheFitScale()
    {
        using var app = new AppSession();
        var vm = app.Open(AppSession.Sample("sample.dst")).ViewModel;

        // The sample's fit scale is 80 / 800 = 0.1, and the slider spans 0 to 11 and starts at its
        // midpoint of 5.5.
        Assert.Equal(80f / 800, vm.def_scale, 5);
        Assert.Equal(11, vm.nSliderRange);
        var slider = app.Find<Slider>("mSlider");
        Assert.Equal((0, 11, 5.5), (slider.Minimum, slider.Maximum, slider.Value));
    }

    [Theory]
    [InlineData(0, 0, 100, 50, 200, 200, 0f, 0, 0, 0.5f, 0, 150, 200, 50)]
    [InlineData(0, 0, 100, 50, 200, 200, 0.5f, 0, 0, 1f, 50, 125, 150, 75)]
    [InlineData(-50, -20, 50, 30, 200, 200, 0f, 10, -20, 0.5f, 10, 130, 210, 30)]
    [InlineData(0, 0, 100, 50, 400, 200, 0f, 0, 0, 0.5f, 100, 150, 300, 50)]
    public void FitScalesFlipsAndCentresTheDesign(float x1, float y1, float x2, float y2, float width, float height, float zoom,
        int originX, int originY, float scale, long ex1, long ey1, long ex2, long ey2)
    {
        var fit = new StichPointsGDI(null, null);
        fit.GenerateStichData([new StichPoint(x1, y1, 1, Colors.Red, 0), new StichPoint(x2, y2, 1, Colors.Red, 0)]);

        // The steps run as flip, scale, zero and pad. In row one the 100 by 50 extent divided by
        // 0.5 gives 200 by 100, which is centred in a 200-high canvas at y 50 to 150. The flip
        // puts the first point at the bottom, and the origin row shifts everything by (10, -20).
        fit.InvertYpoints();
        fit.CalcScale(width, height, zoom, out _, out float fitScale);
        fit.ZerofyAndScalePoints();
        fit.RecalcPointsByPadding(width, height, originX, originY);

        // The returned fit scale leaves out zoom, while fit.scale adds it back, so with zoom 0.5
        // the two are 0.5 and 1.
        Assert.Equal(scale - zoom, fitScale, 5);
        Assert.Equal(scale, fit.scale, 5);
        Assert.Equal(new CPoint(ex1, ey1), fit.GetPointIndexByIndex(0));
        Assert.Equal(new CPoint(ex2, ey2), fit.GetPointIndexByIndex(1));
    }

    [Theory]
    [InlineData("RRRR", "R")]
    [InlineData("RRGGRRR", "RGR")]
    [InlineData("RGGBBRR", "RGBR")]
    public void SectionsAreRunsOfColour(string points, string sections)
    {
        using var app = new AppSession();
        var vm = app.ViewModel;

        vm.GenerateStichSectionsData(Stitches(points));

        // Keys count up from 1, and a colour that comes back after another colour opens a new
        // section, so RRGGRRR gives three sections.
        Assert.Equal(Enumerable.Range(1, sections.Length), vm.SectionsDictionary.Keys);
        Assert.Equal(sections.Select(c => Thread[c]), vm.SectionsDictionary.Values.Select(run => Assert.Single(run.Select(p => p.pointColor).Distinct())));
    }

    [Theory]
    [InlineData("RRGGRR", 0, "BBGGRR")]
    [InlineData("RRGGRR", 1, "RRBBRR")]
    public void UpdateSectionColorRecoloursOneRun(string points, int section, string expected)
    {
        using var app = new AppSession();
        var vm = app.Open(AppSession.Sample("sample.dst")).ViewModel;
        // The sample's points are replaced so that sections come from the test string. The section
        // index starts at zero, so 0 recolours the first run and 1 the second.
        vm.stichPoints.Clear();
        vm.stichPoints.AddRange(Stitches(points));

        vm.UpdateSectionColor(section, Colors.Blue);

        Assert.Equal(expected.Select(c => Thread[c]), vm.stichPoints.Select(p => p.pointColor));
        Assert.Equal(Colors.Blue, vm.m_Viewer2D.SectionsColors[section]);
    }

    static List<StichPoint> Stitches(string colours) =>
        colours.Select((c, i) => new StichPoint(i, i, 1, Thread[c], 0)).ToList();
}
