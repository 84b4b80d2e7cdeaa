/*
 * Two MAUI IDrawable viewers turn lists of PointProcessor line segments into StichLine lists and
 * paint them on a canvas. Viewer2D splits the incoming lines into sections wherever the line
 * colour changes and keeps a parallel colour per section. Its Draw paints the background, optional
 * coloured point markers, each section's lines, then an optional crosshair and dotted bounding
 * box. HitPointTest maps a tap position back to a section key. Viewer2DSections holds one section,
 * either as StichPoint objects handed to StichPointsGDI or as lines from DrawElements, and redraws
 * it with a selection border. Some state changes request a repaint through Invalidate on the
 * attached GraphicsView when one is set.
 */
using BelvoFen.Classes.Drawing;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Runtime.CompilerServices;

namespace NViewer2D;

/// <summary>
/// Holds the current design as render lines, info points and colour-grouped sections; the drawing
/// and hit-testing methods read the state that DrawElements builds.
/// </summary>
public class Viewer2D : IDrawable
{
    /// <summary>
    /// Line segments supplied to DrawElements; each entry's mLine gives two endpoints and a colour,
    /// and a non-empty list switches the background from dark grey to white in Draw.
    /// </summary>
    public List<PointProcessor> pointsRender { get; private set; }
    /// <summary>
    /// Individual points with x, y and pointType; drawn as circles when showPoints is set and
    /// scanned for the design's bounding box and centre.
    /// </summary>
    public List<Point2d> pointsForInfo { get; private set; }

    /// <summary>
    /// Sections keyed 0, 1, 2, ... in order of appearance, each a run of consecutive lines sharing
    /// one colour; SortedDictionary keeps Draw and HitPointTest iterating in that key order.
    /// </summary>
    public SortedDictionary<int, List<StichLine>> SectionsDictionary { get; private set; }

    /// <summary>
    /// Colour for each section, indexed by the same key as SectionsDictionary; DrawElements appends
    /// to both together so index and key stay in step.
    /// </summary>
    public List<Microsoft.Maui.Graphics.Color> SectionsColors { get; private set; }

    /// <summary>
    /// When true, Draw skips lines whose two endpoints both lie well outside the visible area; the
    /// constructor turns it on for phones.
    /// </summary>
    public bool OptimizeEdgeDrawing;

    //display section
    public RectF drawingRect;//绘图区域
    /// <summary>
    /// Position of the crosshair drawn by the next Draw while bDrawCrossHairs is set.
    /// </summary>
    public Point CrossHairPoint;      //0.0.7
    /// <summary>
    /// One-shot flag: DrawCrossHairs clears it after drawing, so it must be set again before each
    /// repaint that should show the crosshair.
    /// </summary>
    public bool bDrawCrossHairs;
    /// <summary>
    /// Whether Draw adds the dotted bounding box; read and changed through the three ToggleBox
    /// methods.
    /// </summary>
    private bool _showBox;

    /// <summary>
    /// Optional view to repaint; UpdateSectionColor calls Invalidate on it only when it is not
    /// null.
    /// </summary>
    public GraphicsView mGUICtrl;       //用于触发重绘
    /// <summary>
    /// Integer codes carried in Point2d.pointType; the values are explicit and not contiguous (5 to
    /// 8 are absent), so lookups cast them to int keys rather than relying on enum order.
    /// </summary>
    public enum PointTypes
    {
        NONE = 0,
        NORMAL = 1,              //NORMAL POINTS
        COLORCHANGE = 2,         //COLOR CHANGE
        COLUMNSIDEA = 3,         //COLUMN SIDE A
        COLUMNSIDEB = 4,         //COLUMN SIDE B
        NEEDLEUP = 9,            //NEEDLE UP
        TRIM = 10,                //TRIM
        ARCNORMAL = 11,           //ARC NORMAL
        COLUMNARCSIDEA = 12,     //COLUMN ARC SIDE A
        COLUMNARCSIDEB = 13,     //COLUMN ARC SIDE B
        END = 14,                //END
        STONE = 15,              //STONE
        NEWCOLUMN = 16,           //NEW COLUMN
        NEWARCCOLUMN = 17,       //NEW ARCCOLUMN
        COLUMNPOINT = 18,         //COLUMNPOINT
        ALL = 19,                //ALL
        CONNECTOR = 20,          //CONNECTOR
        ARCFILLPOINT = 21,       //ARC FILLPOINT
        ONECLICKCOLUMN = 22,     //ONECLICKCOLUMN
        FILLPOINT = 23,          //FILLPOINT
        VOIDFILLPOINT = 24,      //VOIDFILLPOINT
        FIRSTVOIDFILLPOINT = 25, //FIRSTVOIDFILLPOINT
        NEWFILLPOINT = 26,       //NEWFILLPOINT
        LOCKSTART = 27,          //LOCKSTART
        LOCKEND = 28,            //LOCKEND 
        FLOODFILL = 29,          //FLOODFILL
        OUTLINE = 30,            //OUTLINE
        COLUMNOUTLINE = 31,      //COLUMN OUTLINE
        NORMALOUTLINE = 32,      //NORMAL OUTLINE
        CHAIN = 33,              //CHAIN
        ARCCHAIN = 34,           //ARC CHAIN
        COLUMNCONTSIDE1 = 35,    //COLUMN CONTOUR SIDE A
        COLUMNCONTSIDE2 = 36,     //COLUMN CONTOUR SIDE B
        MAGICWAND = 37,          //MAGIC WAND
        COLUMNCONTADVSIDE1 = 38, //COLUMN CONTOUR ADVANCED SIDE A
        COLUMNCONTADVSIDE2 = 39,  //COLUMN CONTOUR ADVANCED SIDE B
    }

    /// <summary>
    /// Display name for each point type code, keyed by the int value of PointTypes.
    /// </summary>
    public Dictionary<int, string> pointTypeNames { get; set; } = new();
    /// <summary>
    /// Marker colour per point type code; Draw falls back to black for a code with no entry, which
    /// includes NONE.
    /// </summary>
    public Dictionary<int, Microsoft.Maui.Graphics.Color> pointTypeColors { get; set; } = new();

    /// <summary>
    /// Index into pointsForInfo of the point highlighted in yellow, or -1 for none; Draw ignores
    /// values outside the list's range.
    /// </summary>
    public int selectedPointIndex { get; set; } = -1;
    /// <summary>
    /// Key of the section nearest the last HitPointTest position, or -1 before any test.
    /// </summary>
    public int selectedSectionID { get; set; } = -1;
    public bool DrawMode { get; set; } = false;//画设计标志
    public bool showPoints { get; set; } = false;

    public int markWidth { get; set; } = 5;
    public int HitPointWidth { get; set; } = 10;

    /// <summary>
    /// Radius of the circles drawn for info points and for the selected point.
    /// </summary>
    public int nRadius { get; set; } = 2;//pntsize

    public bool bAntiAlias { get; set; } = true;

    /// <summary>
    /// Plain endpoint pair copied out of a PointProcessor line so sections can be stored and
    /// redrawn from their own coordinates.
    /// </summary>
    public class StichLine
    {
        public float X1 { get; set; }
        public float Y1 { get; set; }
        public float X2 { get; set; }
        public float Y2 { get; set; }
    }

   
    /// <summary>
    /// nindex is a section key, because Draw looks up SectionsColors by key; a value outside
    /// 0..Count-1 makes the list indexer throw before any repaint is requested.
    /// </summary>
    public void UpdateSectionColor(int nindex, Microsoft.Maui.Graphics.Color SectionColor)     //0.0.7
    {
        
        SectionsColors[nindex] = SectionColor;
        if (mGUICtrl != null)
        {
            mGUICtrl.Invalidate();
        }
    }
        
    /// <summary>
    /// Sets up empty collections and fills the point-type name and colour tables for every code
    /// except NONE.
    /// </summary>
    public Viewer2D()
    {
        pointsRender = new List<PointProcessor>();
        pointsForInfo = new List<Point2d>();
        SectionsDictionary = new SortedDictionary<int, List<StichLine>>();
        SectionsColors = new List<Microsoft.Maui.Graphics.Color>();

        #region Add point Types to pointTypeName DICt with key as code for the string

        // On phones the off-screen culling in Draw is enabled; on other idioms OptimizeEdgeDrawing
        // keeps its default of false.
        if (Microsoft.Maui.Devices.DeviceInfo.Current.Idiom == Microsoft.Maui.Devices.DeviceIdiom.Phone)
        {
            OptimizeEdgeDrawing = true;
        }
        pointTypeNames[(int)PointTypes.NORMAL] = "NORMAL";
        pointTypeNames[(int)PointTypes.COLORCHANGE] = "COLORCHANGE";
        pointTypeNames[(int)PointTypes.COLUMNSIDEA] = "COLUMNSIDEA";
        pointTypeNames[(int)PointTypes.COLUMNSIDEB] = "COLUMNSIDEB";

        pointTypeNames[(int)PointTypes.NEEDLEUP] = "NEEDLEUP";
        pointTypeNames[(int)PointTypes.TRIM] = "TRIM";
        pointTypeNames[(int)PointTypes.ARCNORMAL] = "ARCNORMAL";
        pointTypeNames[(int)PointTypes.COLUMNARCSIDEA] = "COLUMNARCSIDEA";
        pointTypeNames[(int)PointTypes.COLUMNARCSIDEB] = "COLUMNARCSIDEB";

        pointTypeNames[(int)PointTypes.END] = "END";
        pointTypeNames[(int)PointTypes.STONE] = "STONE";
        pointTypeNames[(int)PointTypes.NEWCOLUMN] = "NEWCOLUMN";
        pointTypeNames[(int)PointTypes.NEWARCCOLUMN] = "NEWARCCOLUMN";
        pointTypeNames[(int)PointTypes.COLUMNPOINT] = "COLUMNPOINT";

        pointTypeNames[(int)PointTypes.ALL] = "ALL";
        pointTypeNames[(int)PointTypes.CONNECTOR] = "CONNECTOR";
        pointTypeNames[(int)PointTypes.ARCFILLPOINT] = "ARCFILLPOINT";
        pointTypeNames[(int)PointTypes.ONECLICKCOLUMN] = "ONECLICKCOLUMN";
        pointTypeNames[(int)PointTypes.FILLPOINT] = "FILLPOINT";

        pointTypeNames[(int)PointTypes.VOIDFILLPOINT] = "VOIDFILLPOINT";
        pointTypeNames[(int)PointTypes.FIRSTVOIDFILLPOINT] = "FIRSTVOIDFILLPOINT";
        pointTypeNames[(int)PointTypes.NEWFILLPOINT] = "NEWFILLPOINT";
        pointTypeNames[(int)PointTypes.LOCKSTART] = "LOCKSTART";
        pointTypeNames[(int)PointTypes.LOCKEND] = "LOCKEND ";

        pointTypeNames[(int)PointTypes.FLOODFILL] = "FLOODFILL";
        pointTypeNames[(int)PointTypes.OUTLINE] = "OUTLINE";
        pointTypeNames[(int)PointTypes.COLUMNOUTLINE] = "COLUMNOUTLINE";
        pointTypeNames[(int)PointTypes.NORMALOUTLINE] = "NORMALOUTLINE";
        pointTypeNames[(int)PointTypes.CHAIN] = "CHAIN";

        pointTypeNames[(int)PointTypes.ARCCHAIN] = "ARCCHAIN";
        pointTypeNames[(int)PointTypes.COLUMNCONTSIDE1] = "COLUMNCONTSIDE1";
        pointTypeNames[(int)PointTypes.COLUMNCONTSIDE2] = "COLUMNCONTSIDE2";
        pointTypeNames[(int)PointTypes.MAGICWAND] = "MAGICWAND";
        pointTypeNames[(int)PointTypes.COLUMNCONTADVSIDE1] = "COLUMNCONTADVSIDE1";

        pointTypeNames[(int)PointTypes.COLUMNCONTADVSIDE2] = "COLUMNCONTADVSIDE2";

        pointTypeColors[(int)PointTypes.NORMAL] = Microsoft.Maui.Graphics.Color.FromRgb(255, 0, 0);           // Red
        pointTypeColors[(int)PointTypes.COLORCHANGE] = Microsoft.Maui.Graphics.Color.FromRgb(0, 255, 0);        // Lime green
        pointTypeColors[(int)PointTypes.COLUMNSIDEA] = Microsoft.Maui.Graphics.Color.FromRgb(7, 19, 255);       // Nearly neon blue
        pointTypeColors[(int)PointTypes.COLUMNSIDEB] = Microsoft.Maui.Graphics.Color.FromRgb(117, 19, 255);       // Purple blue

        pointTypeColors[(int)PointTypes.NEEDLEUP] = Microsoft.Maui.Graphics.Color.FromRgb(0, 255, 0);         // Lime green
        pointTypeColors[(int)PointTypes.TRIM] = Microsoft.Maui.Graphics.Color.FromRgb(0, 0, 255);            // Blue
        pointTypeColors[(int)PointTypes.ARCNORMAL] = Microsoft.Maui.Graphics.Color.FromRgb(70, 19, 60);          // Black red
        pointTypeColors[(int)PointTypes.COLUMNARCSIDEA] = Microsoft.Maui.Graphics.Color.FromRgb(70, 119, 160);     // Jewel Teal
        pointTypeColors[(int)PointTypes.COLUMNARCSIDEB] = Microsoft.Maui.Graphics.Color.FromRgb(0, 219, 110);     // Abbey Green

        pointTypeColors[(int)PointTypes.END] = Microsoft.Maui.Graphics.Color.FromRgb(156, 219, 0);           // GREEEN
        pointTypeColors[(int)PointTypes.STONE] = Microsoft.Maui.Graphics.Color.FromRgb(116, 219, 10);        // Grass green
        pointTypeColors[(int)PointTypes.NEWCOLUMN] = Microsoft.Maui.Graphics.Color.FromRgb(116, 219, 110);     // Malachite Green
        pointTypeColors[(int)PointTypes.NEWARCCOLUMN] = Microsoft.Maui.Graphics.Color.FromRgb(156, 30, 170);      // Royal Heath Purple
        pointTypeColors[(int)PointTypes.COLUMNPOINT] = Microsoft.Maui.Graphics.Color.FromRgb(11, 108, 111);      // Abyss Blue

        pointTypeColors[(int)PointTypes.ALL] = Microsoft.Maui.Graphics.Color.FromRgb(12, 60, 200);           // Zaffre Blue
        pointTypeColors[(int)PointTypes.CONNECTOR] = Microsoft.Maui.Graphics.Color.FromRgb(100, 200, 255);       // Balloon blue
        pointTypeColors[(int)PointTypes.ARCFILLPOINT] = Microsoft.Maui.Graphics.Color.FromRgb(150, 80, 10);      // Nickel brown
        pointTypeColors[(int)PointTypes.ONECLICKCOLUMN] = Microsoft.Maui.Graphics.Color.FromRgb(0, 120, 30);     // Clear forest
        pointTypeColors[(int)PointTypes.FILLPOINT] = Microsoft.Maui.Graphics.Color.FromRgb(90, 40, 10);          // Brown hair

        pointTypeColors[(int)PointTypes.VOIDFILLPOINT] = Microsoft.Maui.Graphics.Color.FromRgb(10, 160, 70);     // Money green
        pointTypeColors[(int)PointTypes.FIRSTVOIDFILLPOINT] = Microsoft.Maui.Graphics.Color.FromRgb(200, 110, 35);   // Copper
        pointTypeColors[(int)PointTypes.NEWFILLPOINT] = Microsoft.Maui.Graphics.Color.FromRgb(101, 90, 13);      // Greek villa green
        pointTypeColors[(int)PointTypes.LOCKSTART] = Microsoft.Maui.Graphics.Color.FromRgb(60, 156, 170);        // Lochmara blue
        pointTypeColors[(int)PointTypes.LOCKEND] = Microsoft.Maui.Graphics.Color.FromRgb(100, 250, 199);         // Jade Green

        pointTypeColors[(int)PointTypes.FLOODFILL] = Microsoft.Maui.Graphics.Color.FromRgb(60, 101, 90);      // Ming green
        pointTypeColors[(int)PointTypes.OUTLINE] = Microsoft.Maui.Graphics.Color.FromRgb(11, 60, 255);        // Neon blue
        pointTypeColors[(int)PointTypes.COLUMNOUTLINE] = Microsoft.Maui.Graphics.Color.FromRgb(45, 156, 156);    // Smalt blue
        pointTypeColors[(int)PointTypes.NORMALOUTLINE] = Microsoft.Maui.Graphics.Color.FromRgb(255, 255, 70);    // Light yellow
        pointTypeColors[(int)PointTypes.CHAIN] = Microsoft.Maui.Graphics.Color.FromRgb(140, 11, 10);          // Diesel red

        pointTypeColors[(int)PointTypes.ARCCHAIN] = Microsoft.Maui.Graphics.Color.FromRgb(57, 80, 90);           // Blue zodiac
        pointTypeColors[(int)PointTypes.COLUMNCONTSIDE1] = Microsoft.Maui.Graphics.Color.FromRgb(11, 111, 200);   // Cobalt blue
        pointTypeColors[(int)PointTypes.COLUMNCONTSIDE2] = Microsoft.Maui.Graphics.Color.FromRgb(110, 111, 200);  // Gumbo
        pointTypeColors[(int)PointTypes.MAGICWAND] = Microsoft.Maui.Graphics.Color.FromRgb(256, 11, 256);        // Electric Magenta     
        pointTypeColors[(int)PointTypes.COLUMNCONTADVSIDE1] = Microsoft.Maui.Graphics.Color.FromRgb(111, 56, 0);   // dARK BROWN

        pointTypeColors[(int)PointTypes.COLUMNCONTADVSIDE2] = Microsoft.Maui.Graphics.Color.FromRgb(200, 86, 8);   // Cadmium orange 1  
        #endregion
    }

    /// <summary>
    /// Hiding points also drops the selection, so a later show starts with no highlighted point.
    /// </summary>
    public void ShowPoints(bool show)
    {
        showPoints = show;
        if (!show) selectedPointIndex = -1;
    }
    /// <summary>
    /// Copies both lists in, then rebuilds the sections by walking the lines and starting a new
    /// section each time the colour differs from the previous line. For lines coloured R, R, G, R
    /// this yields key 0 with two R lines, key 1 with one G line and key 2 with one R line, and
    /// SectionsColors becomes R, G, R. A colour that returns later gets a new key rather than
    /// rejoining its earlier section.
    /// </summary>
    public void DrawElements(List<PointProcessor> _pointsRender, List<Point2d> _pointsForInfo)
    {
        // If either list is empty nothing changes: the previous design, sections and DrawMode are
        // all kept.
        if (_pointsRender.Count == 0 || _pointsForInfo.Count == 0)
            return;
        
        pointsRender.Clear();
        pointsRender.AddRange(_pointsRender);
        pointsForInfo.Clear();
        pointsForInfo.AddRange(_pointsForInfo);
        SectionsDictionary.Clear();
        SectionsColors.Clear();

        // The first line's colour opens section 0, so the loop's first iteration never closes an
        // empty section.
        Microsoft.Maui.Graphics.Color currentSectionColor = pointsRender[0].mLine.color;
        var stichsSection = new List<StichLine>();
        int nTempCount = 0;

        for (int i = 0; i < pointsRender.Count; i++)
        {
            var mLineColor = pointsRender[i].mLine.color;
            // A colour change closes the section built so far under the current key and advances
            // nTempCount to the next key.
            if (mLineColor != currentSectionColor)
            {
                if (!SectionsDictionary.ContainsKey(nTempCount))
                {
                    // A copy of stichsSection is stored and the following lines go into a fresh
                    // list, so later additions cannot leak into the stored section.
                    SectionsDictionary.Add(nTempCount++, new List<StichLine>(stichsSection));
                    SectionsColors.Add(currentSectionColor);
                }
                else
                    SectionsDictionary[nTempCount].AddRange(stichsSection);

                stichsSection = new List<StichLine>();
                currentSectionColor = mLineColor;
            }

            var mStichLine = new StichLine()
            {
                X1 = pointsRender[i].mLine.p1.x,
                Y1 = pointsRender[i].mLine.p1.y,
                X2 = pointsRender[i].mLine.p2.x,
                Y2 = pointsRender[i].mLine.p2.y,
            };

            stichsSection.Add(mStichLine);
        }

        // The last run never meets a colour change inside the loop, so it is stored here; it
        // always holds at least the final line.
        if (stichsSection.Any())
        {
            if (SectionsDictionary.ContainsKey(nTempCount))
                SectionsDictionary[nTempCount].AddRange(stichsSection);
            else
            {
                SectionsDictionary.Add(nTempCount, stichsSection);
                SectionsColors.Add(currentSectionColor);
            }
        }

        // Enables section drawing in Draw.
        DrawMode = true;
    }

    /// <summary>
    /// Plain Euclidean distance between two points, narrowed to float for comparison with
    /// HitPointTest's running minimum.
    /// </summary>
    private float GetDistance(double point1X, double point1Y, double point2X, double point2Y)
    {
        return (float)Math.Sqrt(((point2X - point1X) * (point2X - point1X)) +
                   ((point2Y - point1Y) * (point2Y - point1Y)));
    }
    /// <summary>
    /// Distance from pt to the segment p1–p2 in float arithmetic, found by projecting pt onto the
    /// segment and clamping the projection to the endpoints. A zero-length segment returns the
    /// distance to p1, which also avoids dividing by zero when computing t.
    /// </summary>
    private double FindDistanceToSegment(PointF pt, PointF p1, PointF p2)
    {
        PointF closest;
        float dx = p2.X - p1.X;
        float dy = p2.Y - p1.Y;
        if ((dx == 0) && (dy == 0))
        {
            closest = p1;
            dx = pt.X - p1.X;
            dy = pt.Y - p1.Y;
            return Math.Sqrt(dx * dx + dy * dy);
        }
        // t is where pt's projection lands along p1→p2: 0 at p1, 1 at p2; outside that range the
        // nearest point is the nearer endpoint.
        var t = ((pt.X - p1.X) * dx + (pt.Y - p1.Y) * dy) / (dx * dx + dy * dy);
        if (t < 0)
        {
            closest = new PointF(p1.X, p1.Y);
            dx = pt.X - p1.X;
            dy = pt.Y - p1.Y;
        }
        else if (t > 1)
        {
            closest = new PointF(p2.X, p2.Y);
            dx = pt.X - p2.X;
            dy = pt.Y - p2.Y;
        }
        else
        {
            closest = new PointF(p1.X + t * dx, p1.Y + t * dy);
            dx = pt.X - closest.X;
            dy = pt.Y - closest.Y;
        }

        return Math.Sqrt(dx * dx + dy * dy);
    }

    /// <summary>
    /// Same projection method as FindDistanceToSegment but on double Points. Example with point1
    /// (0,0) and point2 (10,0): hitPoint (5,3) gives t = 0.5, projected point (5,0) and distance 3;
    /// hitPoint (-4,3) gives t = -0.4, so the distance to point1, 5, is returned.
    /// </summary>
    public double CalculateDistanceFromPointToSegment(Point hitPoint, Point point1, Point point2)
    {
        // Calculate the vector from point1 to point2
        double segmentVectorX = point2.X - point1.X;
        double segmentVectorY = point2.Y - point1.Y;

        // Calculate the squared length of the segment vector
        double segmentLengthSquared = Math.Pow(segmentVectorX, 2) + Math.Pow(segmentVectorY, 2);

        // If the segment has zero length (point1 == point2), 
        // the distance is simply the distance to point1
        if (segmentLengthSquared == 0)
        {
            return Math.Sqrt(Math.Pow(hitPoint.X - point1.X, 2) + Math.Pow(hitPoint.Y - point1.Y, 2));
        }

        // Project the hitpoint onto the segment using vector scalar projection:
        // t is a scalar that represents the position of the projected point
        // along the segment (0 ... 1).
        double projectedT = ((hitPoint.X - point1.X) * segmentVectorX +
                   (hitPoint.Y - point1.Y) * segmentVectorY) / segmentLengthSquared;

        // If t is less than 0, the closest point is point1
        if (projectedT < 0)
        {
            return Math.Sqrt(Math.Pow(hitPoint.X - point1.X, 2) + Math.Pow(hitPoint.Y - point1.Y, 2));
        }
        // If t is greater than 1, the closest point is point2
        if (projectedT > 1)
        {
            return Math.Sqrt(Math.Pow(hitPoint.X - point2.X, 2) + Math.Pow(hitPoint.Y - point2.Y, 2));
        }

        // Otherwise, the closest point is along the segment; calculate it
        var projectedX = point1.X + projectedT * segmentVectorX;
        var projectedY = point1.Y + projectedT * segmentVectorY;

        Point projectedPoint = new(projectedX, projectedY);

        // Calculate the distance from hitPoint to the projected point
        return Math.Sqrt(Math.Pow(hitPoint.X - projectedPoint.X, 2) + Math.Pow(hitPoint.Y - projectedPoint.Y, 2));
    }

    /// <summary>
    /// Finds the section whose lines come closest to hitPoint, checking both endpoints and the
    /// segment of every line in every section. It returns that section's key when the closest
    /// distance is under 12 units, otherwise -1. selectedSectionID is updated to the nearest
    /// section even when -1 is returned, as long as some line was nearer than the starting 1000.
    /// </summary>
    public int HitPointTest(Point hitPoint)
    {
        // Starting minimum: only lines nearer than 1000 units can change selectedSectionID.
        float minDistance = 1000;
        foreach (var stichSection in SectionsDictionary)
        {
            foreach (var stichSectionLine in stichSection.Value)
            {
                Point stichPoint1 = new(stichSectionLine.X1, stichSectionLine.Y1);
                Point stichPoint2 = new(stichSectionLine.X2, stichSectionLine.Y2);

                float distance = GetDistance(stichPoint1.X, stichPoint1.Y, hitPoint.X, hitPoint.Y);
                // Strict less-than keeps the earlier section on ties, so the lower key wins
                // between equally close sections.
                if (distance < minDistance)
                {
                    minDistance = distance;
                    selectedSectionID = stichSection.Key;
                }

                distance = GetDistance(stichPoint2.X, stichPoint2.Y, hitPoint.X, hitPoint.Y);
                if (distance < minDistance)
                {
                    minDistance = distance;
                    selectedSectionID = stichSection.Key;
                }

                distance = (float)CalculateDistanceFromPointToSegment(hitPoint, stichPoint1, stichPoint2);
                if (distance != -1 && distance < minDistance)
                {
                    minDistance = distance;
                    selectedSectionID = stichSection.Key;
                }
            }
        }

        // Threshold test: a tap 5 units from a line selects its section, one 20 units away returns
        // -1.
        if (minDistance < 12f)
            return selectedSectionID;
        return -1;
    }
    /// <summary>
    /// Draws dashed full-width and full-height lines through point across dirtyRect, then clears
    /// bDrawCrossHairs so the crosshair appears for one repaint only. It leaves the dash pattern
    /// and thin black stroke set on the canvas.
    /// </summary>
    public void DrawCrossHairs(ICanvas canvas, RectF dirtyRect, Point point)
    {

        /* Using properties of the Canvas object
         * to set StrokeSize and StrokeColor
         */
        float[] pattern = { 5, 5 }; // 5 is a dash the 5 the space, the numbers can be of any value
        canvas.StrokeDashPattern = pattern;
        canvas.StrokeColor = Colors.Black;
        canvas.StrokeSize = .5f;

        //horizontal line
        canvas.DrawLine(0, (float)point.Y, dirtyRect.Width, (float)point.Y);

        //vertical line
        canvas.DrawLine((float)point.X, 0, (float)point.X, dirtyRect.Height);
        bDrawCrossHairs = false;

    }
    /// <summary>
    /// Outlines the design's bounding box with dashed black lines, from the truncated minimum point
    /// across the width and height given by GetDesignBounds; for x from 10.9 to 50.2 the box runs
    /// from 10 to 50.
    /// </summary>
    private void DrawDottedBox(ICanvas canvas, RectF dirtyRect)
    {
        /* Using properties of the Canvas object
        * to set StrokeSize and StrokeColor
        */
        float[] pattern = { 5, 5 }; // 5 is a dash the 5 the space, the numbers can be of any value
        canvas.StrokeDashPattern = pattern;
        canvas.StrokeColor = Colors.Black;
        canvas.StrokeSize = 1;
        // Placeholders that GetDesignBounds overwrites whenever pointsForInfo has points.
        int _designwidth = -1;
        int _designheight = -1;
        GetDesignBounds(ref _designwidth, ref _designheight);

        CPoint minPoint = GetMinPoint();
        float x1 = minPoint.x;
        float y1 = minPoint.y;
        float x2 = minPoint.x + _designwidth;
        float y2 = minPoint.y + _designheight;

        //line1
        canvas.DrawLine(x1, y1, x2, y1);
        //line2
        canvas.DrawLine(x2, y1, x2, y2);
        //line3
        canvas.DrawLine(x2, y2, x1, y2);
        //line4
        canvas.DrawLine(x1, y2, x1, y1);

    }
    /// <summary>
    /// Reports whether Draw includes the dotted bounding box.
    /// </summary>
    public bool IsToggleBoxVisibile ()
    {
        return _showBox;
    }

    public void SetToggleBoxVisibile (bool value)
    {
        _showBox = value;
    }

    /// <summary>
    /// Flips the box flag; none of the three box methods requests a repaint, so the change shows on
    /// the next Draw.
    /// </summary>
    public void ToggleBoxVisibility ()
    {
        _showBox = !_showBox;
    }

    /// <summary>
    /// Smallest x and smallest y over all info points, taken independently so the result need not
    /// be an actual point, then truncated toward zero (12.7 becomes 12, -3.5 becomes -3). Returns
    /// (0,0) for an empty list.
    /// </summary>
    private BelvoFen.Classes.Drawing.CPoint GetMinPoint()
    {
        if (pointsForInfo.Count == 0) return new BelvoFen.Classes.Drawing.CPoint(0, 0);

        // Large starting values so any point with a smaller coordinate replaces them.
        float minX = 1e10f;
        float minY = 1e10f;
        for (int i = 0; i < pointsForInfo.Count; i++)
        {
            if (minX > pointsForInfo[i].x) minX = pointsForInfo[i].x;
            if (minY > pointsForInfo[i].y) minY = pointsForInfo[i].y;
        }
        return new BelvoFen.Classes.Drawing.CPoint((long)minX, (long)minY);
    }
    /// <summary>
    /// Mirror of GetMinPoint for the largest x and y, with the same truncation and the same (0,0)
    /// for an empty list.
    /// </summary>
    private BelvoFen.Classes.Drawing.CPoint GetMaxPoint()
    {
        if (pointsForInfo.Count() == 0) return new BelvoFen.Classes.Drawing.CPoint(0, 0);

        float maxX = -1e10f;
        float maxY = -1e10f;
        for (int i = 0; i < pointsForInfo.Count; i++)
        {
            if (maxX < pointsForInfo[i].x) maxX = pointsForInfo[i].x;
            if (maxY < pointsForInfo[i].y) maxY = pointsForInfo[i].y;
        }
        return new BelvoFen.Classes.Drawing.CPoint((long)maxX, (long)maxY);
    }

    /// <summary>
    /// Writes width and height as max minus min of the truncated extremes; for x between 10.9 and
    /// 50.2 the width is 50 - 10 = 40. With no points both ref arguments keep whatever the caller
    /// passed in.
    /// </summary>
    public void GetDesignBounds(ref int _designWidth, ref int _designHeight)
    {
        if (pointsForInfo.Count > 0)
        {

            BelvoFen.Classes.Drawing.CPoint minPoint = GetMinPoint();
            BelvoFen.Classes.Drawing.CPoint maxPoint = GetMaxPoint();
            _designWidth = (int)Math.Abs(maxPoint.x - minPoint.x);
            _designHeight = (int)Math.Abs(maxPoint.y - minPoint.y);
        }

    }
    /// <summary>
    /// Centre is the truncated minimum plus half the width and height with integer division: a
    /// width of 41 starting at x = 10 gives 10 + 20 = 30. An empty point list leaves the ref
    /// arguments unchanged.
    /// </summary>
    public void GetDesignCenter(ref int _pointX, ref int _pointY)
    {
        if (pointsForInfo.Count > 0)
        {

            CPoint minPoint = GetMinPoint();
            CPoint maxPoint = GetMaxPoint();
            int _designWidth = (int)Math.Abs(maxPoint.x - minPoint.x);
            int _designHeight = (int)Math.Abs(maxPoint.y - minPoint.y);
            _pointX = (int)(minPoint.x + _designWidth / 2);
            _pointY = (int)(minPoint.y + _designHeight / 2);
        }
    }

    /// <summary>
    /// Paints one frame in a fixed order: background, border, optional point markers, section
    /// lines, crosshair, bounding box, so later layers draw over earlier ones. Coordinates are used
    /// as given, with no scaling or offset.
    /// </summary>
    public void Draw(ICanvas canvas, RectF dirtyRect)

    {
        //用以记录视野区大小,保存以在后期扩展（如按比例显示）

        drawingRect = dirtyRect;
        
        // Clears any dash pattern so the border and stitch lines are solid even if the crosshair
        // or box set one on this canvas earlier.
        canvas.StrokeDashPattern = null;
        
        // Dark grey marks an empty viewer; white is the backdrop once render lines exist.
        if (pointsRender.Count == 0)
        {
            canvas.FillColor = Colors.DarkGray;
            canvas.FillRectangle(dirtyRect);            
        }
        else
        {
            
            canvas.FillColor = Colors.White;
            canvas.FillRectangle(dirtyRect);
            
        }

        canvas.StrokeColor = Colors.Gray;
        canvas.StrokeSize = 3;
        canvas.DrawRectangle(0, 0, dirtyRect.Width, dirtyRect.Height);

        // Until DrawElements has run, or with no sections, only background and border are shown;
        // crosshair and box are skipped too.
        if (!DrawMode || SectionsDictionary.Count == 0)
            return;

        // Markers are drawn before the lines, so lines pass over them.
        if (showPoints)

        {
            for (int i = 0; i < pointsForInfo.Count; i++)
            {
                Microsoft.Maui.Graphics.Color ColorPoints;
                if (pointTypeColors.ContainsKey(pointsForInfo[i].pointType))
                    ColorPoints = pointTypeColors[pointsForInfo[i].pointType];
                else
                    ColorPoints = Colors.Black;

                canvas.StrokeColor = ColorPoints;
                // NORMAL points get a 1-unit ring; every other type, including codes without a
                // colour entry, uses 1.5.
                canvas.StrokeSize = (pointsForInfo[i].pointType == (int)PointTypes.NORMAL) ? 1 : 1.5F;
                canvas.DrawCircle((float)pointsForInfo[i].x, (float)pointsForInfo[i].y, nRadius);
            }

            // The range check keeps a stale index from throwing after pointsForInfo was replaced
            // by a shorter list.
            if (selectedPointIndex > -1 && selectedPointIndex < pointsForInfo.Count)
            {
                canvas.StrokeColor = Colors.Yellow;
                canvas.FillColor = Colors.Yellow;
                canvas.FillCircle((float)pointsForInfo[selectedPointIndex].x, (float)pointsForInfo[selectedPointIndex].y, nRadius);
                canvas.DrawCircle((float)pointsForInfo[selectedPointIndex].x, (float)pointsForInfo[selectedPointIndex].y, nRadius);
            }
        }

        int ndrawnLineCount=0;
        canvas.StrokeSize = 1.5f;
        foreach (var Section in SectionsDictionary)
        {
            // Section keys double as indices into SectionsColors, which holds because DrawElements
            // appends a colour for every new key.
            canvas.StrokeColor = SectionsColors[Section.Key];

            foreach (var stichSectionLine in Section.Value)
            {
                // With culling on, lines whose endpoints both lie outside the inflated area are
                // counted instead of drawn; only the endpoints are tested.
                if (OptimizeEdgeDrawing && OnOptimizeEdgeDrawing(dirtyRect, stichSectionLine))
                    ndrawnLineCount++;
                else
                    canvas.DrawLine(stichSectionLine.X1, stichSectionLine.Y1, stichSectionLine.X2, stichSectionLine.Y2);

            }
        }

        // Crosshair and box are drawn last so they sit on top of the design.
        if (bDrawCrossHairs) DrawCrossHairs(canvas, dirtyRect, CrossHairPoint);          //0.0.7


        if (_showBox) DrawDottedBox(canvas, dirtyRect);

        ndrawnLineCount++;
    }

    /// <summary>
    /// Returns true when the line should be skipped: the rectangle is grown by 20 units on every
    /// side and neither endpoint falls inside. RectF is a struct, so Inflate changes only this copy
    /// and not the caller's dirtyRect. For a 0–100 square the test area becomes -20 to 120; a line
    /// from (130,50) to (200,50) is skipped, while one from (110,50) to (200,50) is drawn.
    /// </summary>
    private bool OnOptimizeEdgeDrawing(RectF DesignRect, StichLine mLine)
    {
        Point stichPoint1 = new(mLine.X1, mLine.Y1);
        Point stichPoint2 = new(mLine.X2, mLine.Y2);

        DesignRect.Inflate(20, 20); //20 px inflation

        if (!DesignRect.Contains(stichPoint1) && !DesignRect.Contains(stichPoint2))
            return true;
        return false;
    }
}


/// <summary>
/// Viewer for a single section, drawn either from StichPoint objects through StichPointsGDI or from
/// lines given to DrawElements, with a thicker dark blue border when selected.
/// </summary>
public class Viewer2DSections : IDrawable
{
    public List<PointProcessor> pointsRender { get; private set; } = new List<PointProcessor>();
    /// <summary>
    /// Helper that draws ListStichPoints while no lines have been supplied.
    /// </summary>
    private StichPointsGDI mStichPoints = new StichPointsGDI(null, null);
    /// <summary>
    /// Points of the section; their colour is rewritten whenever SectionColor changes.
    /// </summary>
    public List<StichPoint> ListStichPoints = new List<StichPoint>();
    /// <summary>
    /// Lines built by DrawElements; while empty, Draw takes the StichPoint path instead.
    /// </summary>
    private List<StichLine> mDrawStichLineList = new List<StichLine>();
    /// <summary>
    /// Current section colour, used as the stroke for every line; stays unset when the constructor
    /// gets no points and DrawElements has not run.
    /// </summary>
    private Microsoft.Maui.Graphics.Color _color;

    public int selectedPointIndex { get; set; } = -1;
    public bool DrawMode { get; set; } = false;//绘画设计标志

    //display section
    public bool showPoints { get; set; } = false;

    public RectF drawingRect;//绘图区域

    public GraphicsView mGUICtrl;       //用于触发重绘

    public bool bAntiAlias { get; set; } = true;

    /// <summary>
    /// Setting a different value stores it and requests a repaint; setting the same value does
    /// nothing.
    /// </summary>
    public bool bSelected { get 
            {
            return _bSelected;
            } 
        
        set
        {
            if (_bSelected != value)
            {
                _bSelected = value;
                if (mGUICtrl != null)
                    mGUICtrl.Invalidate();

            }
        } 
    }

    private bool _bSelected {get; set;}

    /// <summary>
    /// A new colour is written into every StichPoint and into the line colour of every
    /// PointProcessor in pointsRender, which are the objects passed to DrawElements, then a repaint
    /// is requested. Setting the current colour again does nothing.
    /// </summary>
    public Microsoft.Maui.Graphics.Color SectionColor
    {
        get { return _color; }
        set
        {
            if (_color != value)
            {
                _color = value;
                if (ListStichPoints.Count > 0)                                    //UPDATE1
                {
                    for (int i = 0; i < ListStichPoints.Count; i++)
                    {
                        ListStichPoints[i].pointColor = _color;
                    }
                }

                if (pointsRender.Count > 0)
                {
                    for (int i = 0; i < pointsRender.Count; i++)
                    {
                        pointsRender[i].mLine.color = _color;

                    }
                }
                if (mGUICtrl != null)
                    mGUICtrl.Invalidate();
            }
        }

    }

    /// <summary>
    /// Copies the given points and takes the first point's colour as the section colour; a null or
    /// empty list leaves the viewer with no points.
    /// </summary>
    public Viewer2DSections(List<StichPoint> _ListStichPoints)
    {
        if (_ListStichPoints != null && _ListStichPoints.Count > 0)
        {
            ListStichPoints.AddRange(_ListStichPoints);
            _color = _ListStichPoints[0].pointColor;
        }
    }
    public void ShowPoints(bool show)
    {
        showPoints = show;
        if (!show) selectedPointIndex = -1;
    }
    /// <summary>
    /// Copies the render lines, takes the first line's colour as the section colour and converts
    /// every line to a StichLine. _pointsForInfo is only checked for emptiness and is not stored.
    /// Either list being empty leaves everything unchanged.
    /// </summary>
    public void DrawElements(List<PointProcessor> _pointsRender, List<Point2d> _pointsForInfo)
    {
        if (_pointsRender.Count == 0 || _pointsForInfo.Count == 0)
            return;
        
        pointsRender.Clear();
        pointsRender.AddRange(_pointsRender);
        mDrawStichLineList.Clear();
        // Assigns the field directly, bypassing the SectionColor setter, so points are not
        // recoloured and no repaint is requested.
        _color = pointsRender[0].mLine.color;
        for (int i = 0; i < pointsRender.Count; i++)
        {
            var mStichLine = new StichLine()
            {
                X1 = pointsRender[i].mLine.p1.x,
                Y1 = pointsRender[i].mLine.p1.y,
                X2 = pointsRender[i].mLine.p2.x,
                Y2 = pointsRender[i].mLine.p2.y
            };

            mDrawStichLineList.Add(mStichLine);
        }
        DrawMode = true;
    }

    public class StichLine
    {
        public float X1 { get; set; }
        public float Y1 { get; set; }
        public float X2 { get; set; }
        public float Y2 { get; set; }
    }
    /// <summary>
    /// Paints background and border, then follows one of two paths: the StichPoint path while
    /// points exist and no lines have been built, otherwise the line path.
    /// </summary>
    public void Draw(ICanvas canvas, RectF dirtyRect)

    {
        //用以记录视野区大小,保存以在后期扩展（如按比例显示）
        drawingRect = dirtyRect;        

        if (pointsRender.Count == 0)
        {
            canvas.FillColor = Colors.DarkGray;
            canvas.FillRectangle(dirtyRect);         

        }
        else
        {
            
            canvas.FillColor = Colors.White;
            canvas.FillRectangle(dirtyRect);
            
        }
        // Selected viewers get an 8-unit dark blue border instead of the 3-unit grey one.
        if (!_bSelected)
        {
            canvas.StrokeColor = Colors.Gray;
            canvas.StrokeSize = 3;
        }
        else 
        {
            canvas.StrokeColor = Colors.DarkBlue;
            canvas.StrokeSize = 8;
        }
        canvas.DrawRectangle(0, 0, dirtyRect.Width, dirtyRect.Height);

        if (ListStichPoints.Count > 0 && mDrawStichLineList.Count == 0)       //UPDATE1
        {
            // A fixed zoom of 4 and origin (0,0) are handed to GenerateAndDrawStitchSectionPoints
            // along with the view and this viewer; the canvas itself is not passed.
            float zoom = 4f;
            int originX = 0, originY = 0;
            mStichPoints.GenerateAndDrawStitchSectionPoints(ListStichPoints, mGUICtrl, this, zoom, originX, originY);
        }
        else
        {
            // The line path needs DrawElements to have run and produced lines.
            if (!DrawMode ||  (mDrawStichLineList.Count==0))
                return;

            canvas.StrokeSize = 2;
            canvas.StrokeColor = _color;

            foreach (var stichSectionLine in mDrawStichLineList)
            {
                Point stichPoint1 = new(stichSectionLine.X1, stichSectionLine.Y1);
                Point stichPoint2 = new(stichSectionLine.X2, stichSectionLine.Y2);
                // Unlike Viewer2D, the visible area is not inflated: a line is drawn only if at
                // least one endpoint lies inside dirtyRect.
                if (dirtyRect.Contains(stichPoint1) || dirtyRect.Contains(stichPoint2))
                    canvas.DrawLine(stichSectionLine.X1, stichSectionLine.Y1, stichSectionLine.X2, stichSectionLine.Y2);

            }
        }

    }
}
