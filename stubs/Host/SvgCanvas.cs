// Stand-in for the platform's drawing surface: a recording ICanvas that turns what a GraphicsView's
// drawable draws (lines, rectangles, ellipses, arcs, strings, paths) into SVG elements with their stroke
// and fill colours and the current transform; `show` also puts labels and buttons in as text.
using System.Globalization;
using System.Numerics;
using System.Security;
using System.Text;
using Microsoft.Maui.Graphics.Text;

namespace Host;

/// <summary>
/// In the font-free text path below, GetStringSize ignores the font argument and counts each
/// character as 0.6 of the font size wide and a line as 1.2 font sizes high, where a platform
/// canvas measures the text with the given font.
/// </summary>
sealed class SvgCanvas(Size size) : ICanvas
{
    sealed class State
    {
        public Color Stroke = Colors.Black, Fill = Colors.White, FontColor = Colors.Black;
        public float StrokeSize = 1, FontSize = 12, Alpha = 1;
        public float[] Dash;
        public Matrix3x2 Transform = Matrix3x2.Identity;

        public State Copy() => (State)MemberwiseClone();
    }

    readonly StringBuilder svg = new();
    readonly Stack<State> saved = new();
    State state = new();

    /// <summary>One element a drawing wrote, with its transform.</summary>
    public sealed record Mark(string Element, string Attributes, string Paint, string Text, Matrix3x2 Transform);

    List<Mark> recording;

    /// <summary>What the view's drawable draws, in the view's own coordinates, to be placed later.</summary>
    public List<Mark> Record(GraphicsView view, Size size)
    {
        ResetState();
        recording = [];
        try
        {
            view.Drawable?.Draw(this, new RectF(0, 0, (float)size.Width, (float)size.Height));
        }
        catch (Exception ex)
        {
            Ui.Report(ex);
        }
        var drawing = recording;
        recording = null;
        ResetState();
        return drawing;
    }

    /// <summary>The view's background and its last drawing, with the view's transform to the window.</summary>
    public void Place(GraphicsView view, List<Mark> drawing, Matrix3x2 transform, Size size)
    {
        ResetState();
        state.Transform = transform;
        if (view.BackgroundColor is { } background)
        {
            FillColor = background;
            FillRectangle(0, 0, (float)size.Width, (float)size.Height);
        }
        foreach (var mark in drawing)
            Write(mark with { Transform = mark.Transform * transform });
        ResetState();
    }

    /// <summary>A label's, button's or entry's text in its size, with its transform to the window (framed
    /// for a button or entry).</summary>
    public void Text(string text, Matrix3x2 transform, Size size, bool framed)
    {
        ResetState();
        state.Transform = transform;
        var (w, h) = ((float)size.Width, (float)size.Height);
        if (framed)
            DrawRectangle(0, 0, w, h);
        DrawString(text, 2, 0, w - 4, h, HorizontalAlignment.Left, VerticalAlignment.Center);
    }

    public void Save(string path)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
        File.WriteAllText(path,
            $"<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"{N(size.Width)}\" height=\"{N(size.Height)}\">\n" +
            $"<rect width=\"100%\" height=\"100%\" fill=\"#ffffff\"/>\n{svg}</svg>\n");
    }

    static string N(double value) => value.ToString("0.##", CultureInfo.InvariantCulture);

    string Paint(string attribute, Color c) => c == null ? $" {attribute}=\"none\""
        : $" {attribute}=\"#{(int)(c.Red * 255):x2}{(int)(c.Green * 255):x2}{(int)(c.Blue * 255):x2}\"" +
          (c.Alpha * state.Alpha < 1 ? $" {attribute}-opacity=\"{N(c.Alpha * state.Alpha)}\"" : "");

    string Stroked => " fill=\"none\"" + Paint("stroke", state.Stroke) + $" stroke-width=\"{N(state.StrokeSize)}\"" +
        (state.Dash is { Length: > 0 } dash ? $" stroke-dasharray=\"{string.Join(' ', dash.Select(d => N(d * state.StrokeSize)))}\"" : "");

    string Filled => Paint("fill", state.Fill);

    void Add(string element, string attributes, string paint, string text = null)
    {
        var mark = new Mark(element, attributes, paint, text, state.Transform);
        if (recording != null)
            recording.Add(mark);
        else
            Write(mark);
    }

    void Write(Mark mark)
    {
        var (element, attributes, paint, text, m) = mark;
        string transform = m.IsIdentity ? ""
            : m.M11 == 1 && m.M12 == 0 && m.M21 == 0 && m.M22 == 1 ? $" transform=\"translate({N(m.M31)} {N(m.M32)})\""
            : $" transform=\"matrix({N(m.M11)} {N(m.M12)} {N(m.M21)} {N(m.M22)} {N(m.M31)} {N(m.M32)})\"";
        svg.Append($"<{element} {attributes}{paint}{transform}");
        svg.AppendLine(text == null ? "/>" : $">{SecurityElement.Escape(text)}</{element}>");
    }

    static string Box(float x, float y, float w, float h) => $"x=\"{N(x)}\" y=\"{N(y)}\" width=\"{N(w)}\" height=\"{N(h)}\"";

    static string Oval(float x, float y, float w, float h) => $"cx=\"{N(x + w / 2)}\" cy=\"{N(y + h / 2)}\" rx=\"{N(w / 2)}\" ry=\"{N(h / 2)}\"";

    static string PathData(PathF path)
    {
        if (path.SegmentTypes.Contains(PathOperation.Arc))
            path = path.GetFlattenedPath(0.5f, true);
        var points = path.Points.ToArray();
        int at = 0;
        string Next(string command, int count) =>
            command + string.Join(' ', points.Skip((at += count) - count).Take(count).Select(p => $"{N(p.X)},{N(p.Y)}"));
        return "d=\"" + string.Concat(path.SegmentTypes.Select(operation => operation switch
        {
            PathOperation.Move => Next("M", 1),
            PathOperation.Line => Next("L", 1),
            PathOperation.Quad => Next("Q", 2),
            PathOperation.Cubic => Next("C", 3),
            PathOperation.Close => "Z",
            _ => "",
        })) + "\"";
    }

    static PathF Arc(float x, float y, float width, float height, float start, float end, bool clockwise, bool closed)
    {
        var path = new PathF();
        path.AddArc(x, y, x + width, y + height, start, end, clockwise);
        if (closed)
            path.Close();
        return path;
    }

    public void DrawLine(float x1, float y1, float x2, float y2) =>
        Add("line", $"x1=\"{N(x1)}\" y1=\"{N(y1)}\" x2=\"{N(x2)}\" y2=\"{N(y2)}\"", Stroked);

    public void DrawRectangle(float x, float y, float width, float height) => Add("rect", Box(x, y, width, height), Stroked);

    public void FillRectangle(float x, float y, float width, float height) => Add("rect", Box(x, y, width, height), Filled);

    public void DrawRoundedRectangle(float x, float y, float width, float height, float cornerRadius) =>
        Add("rect", Box(x, y, width, height) + $" rx=\"{N(cornerRadius)}\"", Stroked);

    public void FillRoundedRectangle(float x, float y, float width, float height, float cornerRadius) =>
        Add("rect", Box(x, y, width, height) + $" rx=\"{N(cornerRadius)}\"", Filled);

    public void DrawEllipse(float x, float y, float width, float height) => Add("ellipse", Oval(x, y, width, height), Stroked);

    public void FillEllipse(float x, float y, float width, float height) => Add("ellipse", Oval(x, y, width, height), Filled);

    public void DrawArc(float x, float y, float width, float height, float startAngle, float endAngle, bool clockwise, bool closed) =>
        DrawPath(Arc(x, y, width, height, startAngle, endAngle, clockwise, closed));

    public void FillArc(float x, float y, float width, float height, float startAngle, float endAngle, bool clockwise) =>
        FillPath(Arc(x, y, width, height, startAngle, endAngle, clockwise, true), WindingMode.NonZero);

    public void DrawPath(PathF path) => Add("path", PathData(path), Stroked);

    public void FillPath(PathF path, WindingMode windingMode) =>
        Add("path", PathData(path) + (windingMode == WindingMode.EvenOdd ? " fill-rule=\"evenodd\"" : ""), Filled);

    public void DrawString(string value, float x, float y, HorizontalAlignment horizontalAlignment) =>
        Add("text", $"x=\"{N(x)}\" y=\"{N(y)}\" font-size=\"{N(state.FontSize)}\" text-anchor=\"" +
            (horizontalAlignment switch { HorizontalAlignment.Center => "middle", HorizontalAlignment.Right => "end", _ => "start" }) + "\"",
            Paint("fill", state.FontColor), value ?? "");

    /// <summary>
    /// The text is neither wrapped nor clipped to the box, and textFlow and lineSpacingAdjustment
    /// are ignored, unlike a platform canvas; the box only fixes the anchor point, and the vertical
    /// centring is approximated from the font size.
    /// </summary>
    public void DrawString(string value, float x, float y, float width, float height, HorizontalAlignment horizontalAlignment,
        VerticalAlignment verticalAlignment, TextFlow textFlow = TextFlow.ClipBounds, float lineSpacingAdjustment = 0) =>
        DrawString(value,
            horizontalAlignment switch { HorizontalAlignment.Center => x + width / 2, HorizontalAlignment.Right => x + width, _ => x },
            verticalAlignment switch
            {
                VerticalAlignment.Center => y + height / 2 + state.FontSize / 3,
                VerticalAlignment.Bottom => y + height - state.FontSize / 4,
                _ => y + state.FontSize,
            },
            horizontalAlignment);

    /// <summary>
    /// Only the plain text of the attributed text is drawn; its attributes are dropped.
    /// </summary>
    public void DrawText(IAttributedText value, float x, float y, float width, float height) =>
        DrawString(value?.Text, x, y, width, height, HorizontalAlignment.Left, VerticalAlignment.Top);

    public SizeF GetStringSize(string value, IFont font, float fontSize) =>
        new((value?.Length ?? 0) * fontSize * 0.6f, fontSize * 1.2f);

    public SizeF GetStringSize(string value, IFont font, float fontSize, HorizontalAlignment horizontalAlignment,
        VerticalAlignment verticalAlignment) => GetStringSize(value, font, fontSize);

    public void Translate(float tx, float ty) => ConcatenateTransform(Matrix3x2.CreateTranslation(tx, ty));

    public void Scale(float sx, float sy) => ConcatenateTransform(Matrix3x2.CreateScale(sx, sy));

    public void Rotate(float degrees, float x, float y) =>
        ConcatenateTransform(Matrix3x2.CreateRotation(degrees * MathF.PI / 180, new Vector2(x, y)));

    public void Rotate(float degrees) => Rotate(degrees, 0, 0);

    public void ConcatenateTransform(Matrix3x2 transform) => state.Transform = transform * state.Transform;

    public void SaveState() => saved.Push(state.Copy());

    public bool RestoreState()
    {
        if (saved.Count == 0)
            return false;
        state = saved.Pop();
        return true;
    }

    public void ResetState()
    {
        saved.Clear();
        state = new State();
    }

    /// <summary>
    /// A gradient or other paint that is not a SolidPaint becomes one flat colour here (its
    /// BackgroundColor, or null), where a platform canvas fills with the paint itself.
    /// </summary>
    public void SetFillPaint(Paint paint, RectF rectangle) => FillColor = (paint as SolidPaint)?.Color ?? paint?.BackgroundColor;

    // Images, shadows and clipping are not recorded.
    public void DrawImage(Microsoft.Maui.Graphics.IImage image, float x, float y, float width, float height) { }
    public void SetShadow(SizeF offset, float blur, Color color) { }
    public void ClipPath(PathF path, WindingMode windingMode = WindingMode.NonZero) { }
    public void ClipRectangle(float x, float y, float width, float height) { }
    public void SubtractFromClip(float x, float y, float width, float height) { }

    public float DisplayScale { get; set; } = 1;
    public float StrokeSize { get => state.StrokeSize; set => state.StrokeSize = value; }
    /// <summary>
    /// These settings outside State (miter limit, caps, joins, dash offset, font, antialiasing,
    /// blend mode) are stored but never reach the SVG, and SaveState and RestoreState do not keep
    /// them, whereas a platform canvas saves them with the rest of its state.
    /// </summary>
    public float MiterLimit { get; set; } = 10;
    public Color StrokeColor { get => state.Stroke; set => state.Stroke = value; }
    public LineCap StrokeLineCap { get; set; }
    public LineJoin StrokeLineJoin { get; set; }
    public float[] StrokeDashPattern { get => state.Dash; set => state.Dash = value; }
    public float StrokeDashOffset { get; set; }
    public Color FillColor { get => state.Fill; set => state.Fill = value; }
    public Color FontColor { get => state.FontColor; set => state.FontColor = value; }
    public IFont Font { get; set; }
    public float FontSize { get => state.FontSize; set => state.FontSize = value; }
    public float Alpha { get => state.Alpha; set => state.Alpha = value; }
    public bool Antialias { get; set; } = true;
    public BlendMode BlendMode { get; set; }
}
