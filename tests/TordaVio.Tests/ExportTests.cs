/*
 * Checks the DST export end to end and piece by piece. End to end, a sample design is opened
 * through an app session, exported, and the written file is reopened. Piece by piece, the step
 * encoder, the stitch-length splitter and the file writer are called directly on small inputs. The
 * helpers turn the view model's stitches into offsets from the first stitch, so a reopened file is
 * compared by shape rather than by absolute position. They also decode a three-byte step back to x
 * and y, so encoded steps are checked by value.
 */
using BelvoFen.Classes.Drawing;
using BelvoFen.Handlers.ViewModels;
using TordaVio.Classes.Export;

namespace TordaVio.Tests;

public class ExportTests
{
    const int Normal = 1, ColorChange = 2, NeedleUp = 9, End = 14;

    [Theory]
    [InlineData("tap Export")]
    [InlineData("menu File Export")]
    public void ExportWritesADstThatReopensWithTheSameStitches(string command)
    {
        using var app = new AppSession();
        app.Open(AppSession.Sample("sample.pes"));
        var original = Stitches(app.ViewModel);

        // The dialog answer is the folder the save dialog reads, so the file is written into the
        // session's temporary home.
        app.Run(command, app.Home);

        string file = Path.Combine(app.Home, "sample.dst");
        Assert.Contains("[file saver] sample.dst - folder?", app.Output);
        Assert.Contains($"[toast] File Exported: {file}", app.Output);
        app.Open(file);
        // The reopened design holds one more stitch than the original: a NeedleUp at the last
        // position.
        Assert.Equal(original.Append(original[^1] with { Item3 = NeedleUp }), Stitches(app.ViewModel));
        Assert.Equal(2, app.ViewModel.ColorSections.Count);
    }

    [Fact]
    public void NothingIsExportedWithoutADesignOrWhenTheSaveIsCancelled()
    {
        using var app = new AppSession();

        app.Run("tap Export");
        Assert.DoesNotContain("[file saver]", app.Output);

        // The empty answer cancels the save dialog, so the dialog is shown but no toast follows
        // and no file is written.
        app.Open(AppSession.Sample("sample.pes")).Run("tap Export", "");
        Assert.Contains("[file saver] sample.dst - folder?", app.Output);
        Assert.DoesNotContain("[toast]", app.Output);
        Assert.Empty(Directory.GetFiles(app.Home, "*.dst"));
    }

    [Theory]
    [InlineData(0, 0)]
    [InlineData(1, -1)]
    [InlineData(2, -2)]
    [InlineData(3, -3)]
    [InlineData(4, -4)]
    [InlineData(5, -5)]
    [InlineData(9, -9)]
    [InlineData(13, -13)]
    [InlineData(14, -14)]
    [InlineData(27, -27)]
    [InlineData(40, -40)]
    [InlineData(41, -41)]
    [InlineData(81, -81)]
    [InlineData(121, -121)]
    [InlineData(-121, 121)]
    [InlineData(-41, 40)]
    public void TajimaStepsDecodeBackToTheStep(int x, int y)
    {
        var bytes = new byte[3];
        DSTExport.EncodeTajimaXY(x, y, Normal, ref bytes);

        Assert.Equal((x, y), Decode(bytes));
        // The mask 0xC3 keeps the third byte's lowest two and highest two bits, which must read
        // 0x03 for a Normal stitch.
        Assert.Equal(0x03, bytes[2] & 0xC3);
        // In byte 2 the scan starts at bit 2, because bits 0 and 1 are both set there, as the
        // assertion above requires.
        for (int b = 0; b < 3; b++)
            for (int bit = b == 2 ? 2 : 0; bit < 8; bit += 2)
                Assert.False((bytes[b] >> bit & 3) == 3, $"byte {b} sets both signs at bit {bit}");
    }

    [Theory]
    [InlineData(Normal, 0x03, 0x41)]
    [InlineData(NeedleUp, 0x83, 0x41)]
    [InlineData(ColorChange, 0xC3, 0x41)]
    [InlineData(End, 0xF3, 0x00)]
    public void TajimaCommandsSetTheThirdByte(int command, int third, int first)
    {
        var bytes = new byte[3];
        // Step (1, -1) sets bit 0 of the first byte for x and bit 6 for y, giving 0x41; with End
        // the first byte is expected to be 0x00.
        DSTExport.EncodeTajimaXY(1, -1, command, ref bytes);

        Assert.Equal(new byte[] { (byte)first, 0, (byte)third }, bytes);
    }

    [Theory]
    [InlineData(122, 0)]
    [InlineData(-122, 0)]
    [InlineData(0, 122)]
    [InlineData(0, -122)]
    public void TajimaStepPast121IsAnError(int x, int y)
    {
        var bytes = new byte[3];

        // 121 is the largest reach of five ternary digits (1+3+9+27+81), so 122 on either axis
        // throws.
        Assert.Throws<ArgumentException>(() => DSTExport.EncodeTajimaXY(x, y, Normal, ref bytes));
    }

    [Theory]
    [InlineData(121, -121, Normal, 1, Normal)]
    [InlineData(300, -150, Normal, 3, Normal)]
    [InlineData(-122, 0, ColorChange, 2, NeedleUp)]
    [InlineData(0, 363, NeedleUp, 3, NeedleUp)]
    public void LongStepsAreSplitIntoEqualSteps(int dx, int dy, int type, int steps, int splitType)
    {
        var split = new List<StichPoint>();
        DSTExport.LimitStitchLength([Point(10, 20, Normal), Point(10 + dx, 20 + dy, type)], ref split);

        // The step is expected in equal parts of at most 121 per axis; for example, 300 by -150
        // gives 3 parts of 100 by -50. The first point keeps Normal and the last keeps its type,
        // while the points between become NeedleUp when the long step was a ColorChange or
        // NeedleUp.
        var expected = Enumerable.Range(0, steps + 1).Select(j =>
            (10f + dx * j / (float)steps, 20f + dy * j / (float)steps, j == 0 ? Normal : j == steps ? type : splitType));
        Assert.Equal(expected, split.Select(p => (p.x, p.y, p.pointType)));
    }

    [Fact]
    public void DstHeaderHoldsNameCountsAndExtents()
    {
        var stream = new MemoryStream();
        List<StichPoint> points = [Point(-50, -20, Normal), Point(70, -20, Normal), Point(70, 200, NeedleUp)];

        DSTExport.SaveDSTFile("a very long design name.dst", ref stream, points, [Colors.Red, Colors.Blue]);

        var bytes = stream.ToArray();
        string header = System.Text.Encoding.ASCII.GetString(bytes, 0, 512);
        // LA: holds only the first 16 characters of the name, and the header is padded with spaces
        // to 512 bytes.
        Assert.Equal("LA:a very long desi\rST:5      \rCO:1  \r+X:120  \r-X:0    \r+Y:220  \r-Y:0    \r"
            + "AX:+    0\rAY:+    0\rMX:+     \rMY:+     \rPD:      \r\x1A", header.TrimEnd(' '));
        Assert.Equal(512 + 4 * 3 + 4, bytes.Length);
        Assert.Equal([0, 0, 0xF3, 0x1A], bytes[^4..]);
        // The first record is a zero step to the first point, and the rise of 220 to the NeedleUp
        // point is split into two steps of 110.
        Assert.Equal([(0, 0), (120, 0), (0, 110), (0, 110)], Enumerable.Range(0, 4).Select(i => Decode(bytes[(512 + 3 * i)..])));
    }

    static List<(float, float, int)> Stitches(MainPageViewModel viewModel)
    {
        var first = viewModel.stichPoints[0];
        return viewModel.stichPoints.Select(p => (p.x - first.x, p.y - first.y, p.pointType)).ToList();
    }

    static StichPoint Point(float x, float y, int type) => new(x, y, type, Colors.Red, 0);

    /// <summary>
    /// Each digit is its plus bit minus its minus bit, weighted 1, 3, 9, 27 and 81; x uses bytes 0,
    /// 1, 0, 1, 2, and y uses the same bytes with its own bit pairs.
    /// </summary>
    static (int, int) Decode(byte[] b)
    {
        int Bit(int i, int bit) => b[i] >> bit & 1;
        int Digit(int i, int plus, int minus) => Bit(i, plus) - Bit(i, minus);
        return (Digit(0, 0, 1) + 3 * Digit(1, 0, 1) + 9 * Digit(0, 2, 3) + 27 * Digit(1, 2, 3) + 81 * Digit(2, 2, 3),
            Digit(0, 7, 6) + 3 * Digit(1, 7, 6) + 9 * Digit(0, 5, 4) + 27 * Digit(1, 5, 4) + 81 * Digit(2, 5, 4));
    }
}
