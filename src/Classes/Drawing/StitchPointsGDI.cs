/*
 * Turns a list of stitch points into screen-space line segments and passes them to a Viewer2D for
 * drawing on a GraphicsView. DrawingData copies the input into the working list and flips Y. It
 * then computes a scale from the design's bounding box and the view size, moves the minimum corner
 * to zero, divides by the scale and centers the result. Finally it snapshots the result into
 * ListStichPointOriginal. RecalcPoints later rebuilds the working list from that snapshot and
 * reapplies padding and rotateDegree, while ChangePadding, PaddingPoints and RotatePoints edit the
 * working list in place. Each drawing path turns consecutive point pairs into PointProcessor
 * segments, skips jumps, trims and color changes, and then invalidates the view.
 */
using System;
using System.Linq;
using Microsoft.Maui.Controls;
using Microsoft.Maui;
using Microsoft.Maui.Graphics;
using System.Collections.Generic;
using System.IO;
using NViewer2D;
using Mopups.Pages;
using System.Collections.ObjectModel;
using BelvoFen.GUI.Controls;

namespace BelvoFen.Classes.Drawing
{
    /// <summary>
    /// One stitch coordinate with its point type, display color and index into the color section
    /// list. The coordinates are float, but the transforms below truncate them to whole numbers.
    /// </summary>
    public class StichPoint
    {
        public float x { get; set; }
        public float y { get; set; }
        public int pointType { get; set; }
        public Color pointColor { get; set; }
        public int colorMapIndex { get; set; }

        public StichPoint(float x, float y, int pointType, Color pointColor, int colorMapIndex)
        {
            this.x = x;
            this.y = y;
            this.pointType = pointType;
            this.pointColor = pointColor;
            this.colorMapIndex = colorMapIndex;
        }

        /// <summary>
        /// Leaves every property at its default, so pointColor is null until it is set.
        /// </summary>
        public StichPoint()
        {

        }
    }

    /// <summary>
    /// Value-type point with long coordinates, used for bounding-box corners, centers and segment
    /// endpoints; assigning it copies both coordinates.
    /// </summary>
    public struct CPoint
    {
        public long x;
        public long y;
        public CPoint(long x, long y)
        {
            this.x = x;
            this.y = y;
        }
        public CPoint(CPoint other)
        {
            this.x = other.x;
            this.y = other.y;
        }
    }

    /// <summary>
    /// Holds the working and snapshot point lists and the transform state (scale, offsets,
    /// rotation) that the drawing methods share. The transform methods return early when the
    /// working list is empty.
    /// </summary>
    class StichPointsGDI
    {
        public string m_sFileName = "";
        /// <summary>
        /// Extension of the loaded file; GetDesignInfo trims dots from both ends before the format
        /// lookup.
        /// </summary>
        public string m_sFileExt = "";
        public GraphicsView gdc;
        public Viewer2D m_Viewer2D;

        /// <summary>
        /// Copy of the working points as they stood after the last full layout in
        /// GenerateAndDrawStitchPoints. RecalcPoints starts from this copy each time, so repeated
        /// rescaling does not build on the results of earlier calls.
        /// </summary>
        private List<StichPoint> ListStichPointOriginal = new List<StichPoint>();
        /// <summary>
        /// Working points in their current screen coordinates; every transform and draw method
        /// reads this list or changes it in place.
        /// </summary>
        private List<StichPoint> ListStichPoint = new List<StichPoint>();
        /// <summary>
        /// Bounding-box size of the working points at the time of the last CalcScale call, which
        /// GetDesignInfo reports.
        /// </summary>
        public double designWidth;
        public double designHeight;
        /// <summary>
        /// Color sections that DrawStiches indexes by each point's colorMapIndex. It must be
        /// assigned before DrawStiches or GetDesignInfo runs, because both read its Count.
        /// </summary>
        public ObservableCollection<ColorSections> ColorSections;

        /// <summary>
        /// Fallback palette of 16 colors. When ColorSections is empty, the index has already been
        /// reset to 0, so DrawStiches reaches only the first entry.
        /// </summary>
        private Color[] mColors = new Color[] { 
            Color.FromRgb(255,0,0), Color.FromRgb(0,255,0), Color.FromRgb(0,0,255),
	        Color.FromRgb(255, 255, 0), Color.FromRgb(255, 0, 255), Color.FromRgb(0,255,123),
            Color.FromRgb(156, 255, 255), Color.FromRgb(0,255,131), Color.FromRgb(1,33,27), 
            Color.FromRgb(0,66,124), Color.FromRgb(7,19,255), Color.FromRgb(231,75,54), Color.FromRgb(0,56,255),
            Color.FromRgb(0,255,36),Color.FromRgb(123,255,255),Color.FromRgb(255, 255, 255)
        };
        public float paddingX;
        public float paddingY;
        /// <summary>
        /// Negated minimum X and Y found by the last ZerofyAndScalePoints call; these are the
        /// offsets that moved the design's minimum corner to zero.
        /// </summary>
        public int zerofyX;
        public int zerofyY;

        /// <summary>
        /// def_scale is the fit ratio set by CalcScale, and scale is that ratio plus the zoom;
        /// ZerofyAndScalePoints divides by scale.
        /// </summary>
        public float def_scale = 1.0f;
        public float scale = 1.0f;

        /// <summary>
        /// RotatePoints keeps this angle at 0, 90, 180 or 270, RecalcPoints reapplies it, and
        /// ResetRotation sets it back to 0.
        /// </summary>
        public int rotateDegree;

        public StichPointsGDI(GraphicsView _gdc, Viewer2D _m_Viewer2D)
        {
            gdc = _gdc;
            m_Viewer2D = _m_Viewer2D;
        }

        /// <summary>
        /// Rebuilds the working list from the snapshot, divides each coordinate by _def_scale and
        /// truncates it, shifts it by the padding, then reapplies rotateDegree about the new
        /// bounding-box center. Example: a snapshot x of 400 with _def_scale 2 and x_padd 30
        /// becomes 200, then 230. It does nothing while the working list is empty.
        /// </summary>
        public void RecalcPoints(float x_padd, float y_padd, float _def_scale, bool bDraw = true)
        {
            if (ListStichPoint.Count == 0)
            {
                return;
            }

            // Restore points to original
            ListStichPoint.Clear();
            StichPoint newPoint;
            // Fresh copies are made, not references, so the edits below leave the snapshot
            // untouched.
            for (int i = 0; i < ListStichPointOriginal.Count; i++)
            {
                newPoint = new StichPoint(ListStichPointOriginal[i].x, ListStichPointOriginal[i].y, ListStichPointOriginal[i].pointType, ListStichPointOriginal[i].pointColor, ListStichPointOriginal[i].colorMapIndex);
                ListStichPoint.Add(newPoint);
            }

            //---recalc points with new scale
            for (int i = 0; i < ListStichPoint.Count; i++)
            {
                StichPoint point = ListStichPoint[i];
                // The cast truncates toward zero, so 401 / 2 gives 200, not 200.5.
                point.x = (int)(point.x / _def_scale);
                point.y = (int)(point.y / _def_scale);
            }

            //---change paddings with new recalced points
            for (int i = 0; i < ListStichPoint.Count; i++)
            {
                StichPoint point = ListStichPoint[i];
                point.x = point.x + (int)x_padd;
                point.y = point.y + (int)y_padd;
            }

            // Rotate
            CPoint cp1 = GetMinPoint();
            CPoint cp2 = GetMaxPoint();
            // Integer midpoint of the bounding box; for example, min 100 and max 301 give 100 +
            // 201 / 2 = 200.
            long nx = cp1.x + (cp2.x - cp1.x) / 2;
            long ny = cp1.y + (cp2.y - cp1.y) / 2;
            CPoint minMaxCenter = new CPoint(nx, ny);
            // Each case turns the offset from the center. For example, the offset (50, 0) becomes
            // (0, 50) for 90, (-50, 0) for 180 and (0, -50) for 270; an angle of 0 skips the
            // block.
            if (rotateDegree > 0 && rotateDegree < 360)
            {
                for (int i = 0; i < ListStichPoint.Count; i++)
                {
                    float x2 = ListStichPoint[i].x - minMaxCenter.x;
                    float y2 = ListStichPoint[i].y - minMaxCenter.y;
                    StichPoint point = ListStichPoint[i];
                    if (rotateDegree == 90)
                    {
                        point.x = (int)-y2;
                        point.y = (int)x2;
                    }
                    if (rotateDegree == 180)
                    {
                        point.x = (int)-x2;
                        point.y = (int)-y2;
                    }
                    if (rotateDegree == 270)
                    {
                        point.x = (int)+y2;
                        point.y = (int)-x2;
                    }
                    // Adding the center back makes the design turn in place rather than around the
                    // origin.
                    point.x = point.x + (int)minMaxCenter.x;
                    point.y = point.y + (int)minMaxCenter.y;
                }
            }

            // Segments are rebuilt into new lists on each call; the viewer receives them, and
            // Invalidate asks the view to repaint.
            if (bDraw)
            {
                System.Collections.Generic.List<PointProcessor> pointsToRender = new System.Collections.Generic.List<PointProcessor>();
                System.Collections.Generic.List<Point2d> pointsForInfo = new System.Collections.Generic.List<Point2d>();
                DrawStiches(pointsToRender, pointsForInfo);
                m_Viewer2D.DrawElements(pointsToRender, pointsForInfo);

                gdc.Invalidate();
            }
        }

        /// <summary>
        /// Shifts every working point by the truncated padding and then optionally redraws. Shifts
        /// add up over calls, and x_padd 12.7 moves each point 12 units.
        /// </summary>
        public void ChangePadding(float x_padd, float y_padd, bool bDraw = true)
        {
            if (ListStichPoint.Count == 0)
            {
                return;
            }

            for (int i = 0; i < ListStichPoint.Count; i++)
            {
                StichPoint point = ListStichPoint[i];
                point.x = point.x + (int)x_padd;
                point.y = point.y + (int)y_padd;
            }

            if (bDraw)
            {
                System.Collections.Generic.List<PointProcessor> pointsToRender = new System.Collections.Generic.List<PointProcessor>();
                System.Collections.Generic.List<Point2d> pointsForInfo = new System.Collections.Generic.List<Point2d>();
                DrawStiches(pointsToRender, pointsForInfo);
                m_Viewer2D.DrawElements(pointsToRender, pointsForInfo);

                gdc.Invalidate();
            }
        }

        /// <summary>
        /// Returns the coordinates of the point at nIndex truncated to long, or (0, 0) when the
        /// list is empty. An index outside the list throws ArgumentOutOfRangeException from the
        /// List indexer.
        /// </summary>
        public CPoint GetPointIndexByIndex(int nIndex)
        {
            if (ListStichPoint.Count == 0)
            {
                return new CPoint(0, 0);
            }

            return new CPoint((long)ListStichPoint[nIndex].x, (long)ListStichPoint[nIndex].y);
        }

        /// <summary>
        /// Linear search for the first working point that lies less than one unit from the given
        /// coordinates on both axes; it returns that point's position or -1. Example: a point at
        /// (10, 20) matches (10.5, 20.9) but not (11, 20).
        /// </summary>
        public int GetPointIndex(float x_point, float y_point)
        {
            if (ListStichPoint.Count == 0)
            {
                return -1;
            }

            int i = 0;
            foreach (StichPoint singleP in ListStichPoint)
            {
                if (Math.Abs(singleP.x - x_point) < 1.0f && Math.Abs(singleP.y - y_point) < 1.0f)
                {
                    return i;
                }
                i++;
            }

            return -1;
        }

        /// <summary>
        /// Lays out a separate point list in a section view with the same steps as
        /// GenerateAndDrawStitchPoints, working through this object's working list. It fills that
        /// list with copies and clears it at the end. It also overwrites designWidth, designHeight,
        /// def_scale, scale and the zerofy offsets, so these shared fields then describe the
        /// section.
        /// </summary>
        public void GenerateAndDrawStitchSectionPoints(List<StichPoint> _ListStichPoint, GraphicsView gdcSection, Viewer2DSections m_SectionViewer2D, float zoom, int originX, int originY)
        {
            if (gdcSection != null && m_SectionViewer2D != null && _ListStichPoint.Count != 0)
            {
                int area = 1;
                float _def_scale = 1;

                ListStichPoint.Clear();
                ListStichPoint.AddRange(_ListStichPoint.Select(p => new StichPoint(p.x, p.y, p.pointType, p.pointColor, p.colorMapIndex)));

                // Y is flipped before the bounds are measured, so the scale is computed on the
                // flipped coordinates.
                InvertYpoints();
                var bounds = gdcSection.Bounds;
                // A view that has not been laid out has zero size, and dividing by it in CalcScale
                // would give an infinite scale, so nothing is drawn on this call.
                if (bounds.Width < 1 || bounds.Height < 1)
                {
                    // gdc has not yet been measured
                    return;
                }
                CalcScale((float)bounds.Width, (float)bounds.Height, zoom, out area, out _def_scale);
                ZerofyAndScalePoints();
                RecalcPointsByPadding((float)bounds.Width, (float)bounds.Height, originX, originY);

                System.Collections.Generic.List<PointProcessor> pointsToRender = new System.Collections.Generic.List<PointProcessor>();
                System.Collections.Generic.List<Point2d> pointsForInfo = new System.Collections.Generic.List<Point2d>();
                DrawStichesSection(pointsToRender, pointsForInfo);
                m_SectionViewer2D.DrawElements(pointsToRender, pointsForInfo);

                gdcSection.Invalidate();

                // After this the working list is empty, so later RecalcPoints, padding and
                // rotation calls return early until points are loaded again.
                ListStichPoint.Clear();
            }
        }

        /// <summary>
        /// Uses the same segment filtering as DrawStiches, but each segment takes the color stored
        /// on its first point instead of a ColorSections entry.
        /// </summary>
        public void DrawStichesSection(System.Collections.Generic.List<PointProcessor> pointsToRender, System.Collections.Generic.List<Point2d> pointsForInfo)
        {
            Color sectionColor;
            Color dontUseColor = Color.FromRgb(255, 255, 255); // dont_use_color
                    
            for (int i = 0; i < ListStichPoint.Count - 1; i++)
            {
                sectionColor = ListStichPoint[i].pointColor;
                if (dontUseColor.Equals(sectionColor))
                {
                    // hack to prevent white
                    sectionColor = Color.FromRgb(150, 0, 255); // was purple
                }

                Point2d inf = new Point2d();
                inf.color = sectionColor;
                inf.x = (long)ListStichPoint[i].x;
                inf.y = (long)ListStichPoint[i].y;
                inf.pointType = ListStichPoint[i].pointType;
                pointsForInfo.Add(inf);

                if (i < ListStichPoint.Count - 2
                    && ListStichPoint[i].pointType != (int)PointTypes.NEEDLEUP
                    && ListStichPoint[i + 1].pointType != (int)PointTypes.NEEDLEUP
                    && ListStichPoint[i + 2].pointType == (int)PointTypes.NEEDLEUP)
                    continue;

                if (ListStichPoint[i].pointType == (int)PointTypes.NEEDLEUP
                    && ListStichPoint[i + 1].pointType == (int)PointTypes.NEEDLEUP)
                    continue;

                if (ListStichPoint[i].pointType != (int)PointTypes.NEEDLEUP
                    && ListStichPoint[i + 1].pointType == (int)PointTypes.NEEDLEUP)
                    continue;

                if (ListStichPoint[i].pointType == (int)PointTypes.NEEDLEUP
                    && ListStichPoint[i + 1].pointType != (int)PointTypes.NEEDLEUP)
                    continue;

                if (ListStichPoint[i].pointType == (int)PointTypes.TRIM
                    || ListStichPoint[i + 1].pointType == (int)PointTypes.TRIM)
                    continue;

                if (ListStichPoint[i].pointType == (int)PointTypes.COLORCHANGE
                    || ListStichPoint[i + 1].pointType == (int)PointTypes.COLORCHANGE)
                    continue;

                CPoint point1 = new CPoint((int)ListStichPoint[i].x, (int)ListStichPoint[i].y);
                CPoint point2 = new CPoint((int)ListStichPoint[i + 1].x, (int)ListStichPoint[i + 1].y);
                PointProcessor pProcessor = new PointProcessor();
                pProcessor.mLine.p1.x = point1.x;
                pProcessor.mLine.p1.y = point1.y;
                pProcessor.mLine.p2.x = point2.x;
                pProcessor.mLine.p2.y = point2.y;
                pProcessor.mLine.p1.pointType = ListStichPoint[i].pointType;
                pProcessor.mLine.p2.pointType = ListStichPoint[i + 1].pointType;
                pProcessor.mLine.p1.color = sectionColor;
                pProcessor.mLine.p2.color = sectionColor;
                pProcessor.mLine.color = sectionColor;

                pointsToRender.Add(pProcessor);
            }
        }

        /// <summary>
        /// Entry point for a new design: copies pointList, then runs the full layout and draw, and
        /// returns the design area and fit ratio through the out parameters.
        /// </summary>
        public void DrawingData(List<StichPoint> pointList, float zoom, int originX, int originY, out int area, out float def_scale)
        {
            GenerateStichData(pointList);
            GenerateAndDrawStitchPoints(zoom, originX, originY, out area, out def_scale);
        }

        /// <summary>
        /// Replaces the working list with copies, so the in-place transforms that follow never
        /// change the caller's points.
        /// </summary>
        public void GenerateStichData(List<StichPoint> pointList)
        {
            ListStichPoint.Clear();
            for(int i = 0; i < pointList.Count; i++)
            {
                StichPoint newPoint = new StichPoint(pointList[i].x, pointList[i].y, pointList[i].pointType, pointList[i].pointColor, pointList[i].colorMapIndex);
                ListStichPoint.Add(newPoint);
            }
            
        }

        /// <summary>
        /// Negates every Y, which mirrors the design top to bottom before layout; a second call
        /// restores the original values.
        /// </summary>
        public void InvertYpoints()
        {
            for (int i = 0; i < ListStichPoint.Count; i++)
            {
                ListStichPoint[i].y *= -1;
            }
        }

        /// <summary>
        /// Measures the working list's bounding box, stores its size and sets def_scale to the
        /// larger design side divided by the smaller view side; scale is that value plus zoom.
        /// Example: a 2000 x 1000 design in an 800 x 600 view gives 2000 / 600 ≈ 3.33, and with
        /// zoom 0.5 scale ≈ 3.83. An empty list sets both outputs to 1 and leaves the fields
        /// unchanged.
        /// </summary>
        public void CalcScale(float DrawAreaWidth, float DrawAreaHeight, float zoom, out int area, out float _def_scale)
        {
            area = 1;
            _def_scale = 1;

            if (ListStichPoint.Count > 0)
            {
                CPoint ptMin = GetMinPoint();
                CPoint ptMax = GetMaxPoint();
                designWidth = Math.Abs((int)(ptMax.x - ptMin.x));
                designHeight = Math.Abs((int)(ptMax.y - ptMin.y));

                // The area is width times height truncated to int, so a single point or a straight
                // line gives 0.
                area = (int)(designWidth * designHeight);

                _def_scale = def_scale = Math.Max((float)designWidth, (float)designHeight) /
                        Math.Min(DrawAreaWidth, DrawAreaHeight);

                scale = def_scale + zoom;

                // A zero or negative sum, such as a one-point design (def_scale 0) with zoom 0,
                // would make ZerofyAndScalePoints divide by zero, so scale falls back to 0.1.
                if (scale < 0.0000000001)
                {
                    scale = 0.1f;
                }
            }
        }

        /// <summary>
        /// Writes the bounding-box size of the current working points into the ref arguments; with
        /// an empty list they keep the caller's values.
        /// </summary>
        public void GetDesignBounds(ref int _designWidth, ref int _designHeight)
        {
            if (ListStichPoint.Count > 0)
            {
                CPoint ptMin = GetMinPoint();
                CPoint ptMax = GetMaxPoint();
                _designWidth = Math.Abs((int)(ptMax.x - ptMin.x));
                _designHeight = Math.Abs((int)(ptMax.y - ptMin.y));
            }
        }

        /// <summary>
        /// Finds the smallest X and the smallest Y separately, so the result is a corner of the
        /// bounding box and need not be an actual point. The values are truncated to long, and an
        /// empty list yields (0, 0).
        /// </summary>
        private CPoint GetMinPoint()
        {
            if (ListStichPoint.Count == 0)
            {
                return new CPoint(0, 0);
            }

            // Sentinel start value; any coordinate below 1e10 replaces it.
            float minX = 10000000000.0f;
            float minY = 10000000000.0f;

            for (int i = 0; i < ListStichPoint.Count; i++)
            {
                StichPoint point = ListStichPoint[i];
                if (minX > point.x)
                {
                    minX = point.x;
                }
                if (minY > point.y)
                {
                    minY = point.y;
                }
            }

            return new CPoint((long)minX, (long)minY);
        }

        /// <summary>
        /// Mirrors GetMinPoint for the largest X and Y, with the same (0, 0) result for an empty
        /// list.
        /// </summary>
        private CPoint GetMaxPoint()
        {
            if (ListStichPoint.Count() == 0)
            {
                return new CPoint(0, 0);
            }

            float maxX = -10000000000.0f;
            float maxY = -10000000000.0f;

            for (int i = 0; i < ListStichPoint.Count; i++)
            {
                StichPoint point = ListStichPoint[i];
                if (maxX < point.x)
                {
                    maxX = point.x;
                }
                if (maxY < point.y)
                {
                    maxY = point.y;
                }
            }

            return new CPoint((long)maxX, (long)maxY);
        }

        /// <summary>
        /// Performs the same in-place shift and optional redraw as ChangePadding.
        /// </summary>
        public void PaddingPoints(float x_padd, float y_padd, bool bDraw = true)
        {
            if (ListStichPoint.Count == 0)
            {
                return;
            }

            for (int i = 0; i < ListStichPoint.Count; i++)
            {
                StichPoint point = ListStichPoint[i];
                point.x = point.x + (int)x_padd;
                point.y = point.y + (int)y_padd;
            }

            if (bDraw)
            {
                System.Collections.Generic.List<PointProcessor> pointsToRender = new System.Collections.Generic.List<PointProcessor>();
                System.Collections.Generic.List<Point2d> pointsForInfo = new System.Collections.Generic.List<Point2d>();
                DrawStiches(pointsToRender, pointsForInfo);
                m_Viewer2D.DrawElements(pointsToRender, pointsForInfo);

                gdc.Invalidate();
            }
        }

        /// <summary>
        /// Moves the bounding box's minimum corner to (0, 0), divides by scale and truncates.
        /// Example: with min X -500 and scale 4, a point at 1500 becomes (1500 + 500) / 4 = 500.
        /// CalcScale must run first, because it sets scale for the current points.
        /// </summary>
        public void ZerofyAndScalePoints()
        {
            if (ListStichPoint.Count == 0)
            {
                return;
            }

            CPoint ptMin = GetMinPoint();
            // The offsets are truncated to int and kept in fields.
            zerofyX = (int)ptMin.x * -1;
            zerofyY = (int)ptMin.y * -1;

            for (int i = 0; i < ListStichPoint.Count; i++)
            {
                StichPoint point = ListStichPoint[i];
                point.x = (int)((point.x + zerofyX) / scale);
                point.y = (int)((point.y + zerofyY) / scale);
            }
        }

        /// <summary>
        /// Centers the scaled design in the draw area and adds the caller's origin. Example: an
        /// 800-wide view, a 500-wide design and originX 10 give padx = (800 - 500) / 2 + 10 = 160.
        /// ZerofyAndScalePoints has already put the minimum at zero, so the design's left edge
        /// lands at padx.
        /// </summary>
        public void RecalcPointsByPadding(float DrawAreaWidth, float DrawAreaHeight, int originX, int originY)
        {
            if (ListStichPoint.Count == 0)
            {
                return;
            }

            CPoint ptMin = GetMinPoint();
            CPoint ptMax = GetMaxPoint();
            int width = (int)Math.Abs(ptMax.x - ptMin.x);
            int height = (int)Math.Abs(ptMax.y - ptMin.y);

            float padx = (DrawAreaWidth - width) / 2.0f;
            float pady = (DrawAreaHeight - height) / 2.0f;

            padx += originX;
            pady += originY;

            for (int i = 0; i < ListStichPoint.Count; i++)
            {
                StichPoint point = ListStichPoint[i];
                point.x = point.x + (int)(padx);
                point.y = point.y + (int)(pady);
            }
        }

        /// <summary>
        /// Adds one Point2d for each working point except the last to the info list, and one
        /// PointProcessor for each drawable pair of consecutive points. The color comes from
        /// ColorSections through the point's colorMapIndex.
        /// </summary>
        public void DrawStiches(System.Collections.Generic.List<PointProcessor> pointsToRender, System.Collections.Generic.List<Point2d> pointsForInfo)
        {
            int colorIndex = 0;
            Color sectionColor = mColors[0];
            Color dontUseColor = Color.FromRgb(255, 255, 255); // dont_use_color
            int numElements;
            
            for (int i = 0; i < ListStichPoint.Count - 1; i++)
            {
                numElements = ColorSections.Count;
                colorIndex = ListStichPoint[i].colorMapIndex;
                // Out-of-range indexes, including every index when ColorSections is empty, fall
                // back to 0.
                if (colorIndex >= numElements || colorIndex < 0)
                {
                    colorIndex = 0;
                }

                sectionColor = (numElements > 0) ? ColorSections[colorIndex].SectionColor : mColors[colorIndex];

                if (dontUseColor.Equals(sectionColor))
                {
                    // hack to prevent white
                    sectionColor = Color.FromRgb(150, 0, 255); // was purple
                }

                Point2d inf = new Point2d();
                inf.color = sectionColor;
                inf.x = (long)ListStichPoint[i].x;
                inf.y = (long)ListStichPoint[i].y;
                inf.pointType = ListStichPoint[i].pointType;
                pointsForInfo.Add(inf);

                // A pair is skipped when it leads straight into a jump: neither point is NEEDLEUP,
                // but the point after them is. The i < Count - 2 test keeps i + 2 inside the list.
                if (i < ListStichPoint.Count - 2
                    && ListStichPoint[i].pointType != (int)PointTypes.NEEDLEUP
                    && ListStichPoint[i + 1].pointType != (int)PointTypes.NEEDLEUP
                    && ListStichPoint[i + 2].pointType == (int)PointTypes.NEEDLEUP)
                    continue;
                
                // This check and the next two together drop every pair in which either point is
                // NEEDLEUP, so jump moves are never drawn as lines.
                if (ListStichPoint[i].pointType == (int)PointTypes.NEEDLEUP
                    && ListStichPoint[i + 1].pointType == (int)PointTypes.NEEDLEUP)
                    continue;

                if (ListStichPoint[i].pointType != (int)PointTypes.NEEDLEUP
                    && ListStichPoint[i + 1].pointType == (int)PointTypes.NEEDLEUP)
                    continue;

                if (ListStichPoint[i].pointType == (int)PointTypes.NEEDLEUP
                    && ListStichPoint[i + 1].pointType != (int)PointTypes.NEEDLEUP)
                    continue;

                // Pairs that touch a TRIM or COLORCHANGE point get no segment either.
                if (ListStichPoint[i].pointType == (int)PointTypes.TRIM
                    || ListStichPoint[i + 1].pointType == (int)PointTypes.TRIM)
                    continue;

                if (ListStichPoint[i].pointType == (int)PointTypes.COLORCHANGE
                    || ListStichPoint[i + 1].pointType == (int)PointTypes.COLORCHANGE)
                    continue;

                // Coordinates are truncated to int before they are stored as long endpoints; both
                // ends and the line share the color chosen for the first point.
                CPoint point1 = new CPoint((int)ListStichPoint[i].x, (int)ListStichPoint[i].y);
                CPoint point2 = new CPoint((int)ListStichPoint[i + 1].x, (int)ListStichPoint[i + 1].y);
                PointProcessor pProcessor = new PointProcessor();
                pProcessor.mLine.p1.x = point1.x;
                pProcessor.mLine.p1.y = point1.y;
                pProcessor.mLine.p2.x = point2.x;
                pProcessor.mLine.p2.y = point2.y;
                pProcessor.mLine.p1.pointType = ListStichPoint[i].pointType;
                pProcessor.mLine.p2.pointType = ListStichPoint[i + 1].pointType;
                pProcessor.mLine.p1.color = sectionColor;
                pProcessor.mLine.p2.color = sectionColor;
                pProcessor.mLine.color = sectionColor;

                pointsToRender.Add(pProcessor);
            }
        }

        /// <summary>
        /// Runs the full layout on the current working list: flip Y, fit the scale to gdc.Bounds,
        /// zero and scale, center with the origin, draw, then snapshot for RecalcPoints. The order
        /// matters: CalcScale must measure the flipped points, and centering must follow scaling
        /// because it uses the scaled size. An empty list returns area 0 and _def_scale 0 without
        /// touching the view.
        /// </summary>
        public void GenerateAndDrawStitchPoints(float zoom, int originX, int originY, out int area, out float _def_scale)
        {
            if (ListStichPoint.Count() == 0)
            {
                area = 0;
                _def_scale = 0;
                return;
            }
            InvertYpoints();
            var bounds = gdc.Bounds;
            CalcScale((float)bounds.Width, (float)bounds.Height, zoom, out area, out _def_scale);
            ZerofyAndScalePoints();
            RecalcPointsByPadding((float)bounds.Width, (float)bounds.Height, originX, originY);

            System.Collections.Generic.List<PointProcessor> pointsToRender = new System.Collections.Generic.List<PointProcessor>();
            System.Collections.Generic.List<Point2d> pointsForInfo = new System.Collections.Generic.List<Point2d>();
            DrawStiches(pointsToRender, pointsForInfo);
            m_Viewer2D.DrawElements(pointsToRender, pointsForInfo);

            gdc.Invalidate();

            // The snapshot holds points after scaling and centering but before any rotation or
            // later padding.
            ListStichPointOriginal.Clear();
            for (int i = 0; i < ListStichPoint.Count; i++)
            {
                StichPoint newPoint = new StichPoint(ListStichPoint[i].x, ListStichPoint[i].y, ListStichPoint[i].pointType, ListStichPoint[i].pointColor, ListStichPoint[i].colorMapIndex);
                ListStichPointOriginal.Add(newPoint);
            }

            // Default transform is zoom = 0.5f, translate by origin
            zoom = 0.5f;
            originX = 0;
            originY = 0;
        }

        /// <summary>
        /// Turns the working points a quarter turn about their bounding-box center and redraws.
        /// Forward maps the offset (x, y) to (-y, x) and backward maps it to (y, -x), so one of
        /// each cancels apart from truncation. rotateDegree wraps: 270 + 90 gives 0, and 0 - 90
        /// gives 270.
        /// </summary>
        public void RotatePoints(bool forward)
        {
            if (ListStichPoint.Count == 0)
            {
                return;
            }

            // The center is taken before rotating, so the design turns in place.
            CPoint cp1 = GetMinPoint();
            CPoint cp2 = GetMaxPoint();
            long x = cp1.x + (cp2.x - cp1.x) / 2;
            long y = cp1.y + (cp2.y - cp1.y) / 2;
            CPoint minMaxCenter = new CPoint(x, y);

            // Update angular degree
            rotateDegree += forward ? 90 : -90;
            if (rotateDegree >= 360)
            {
                rotateDegree = 0;
            }
            if (rotateDegree < 0)
            {
                rotateDegree = 360 + rotateDegree;
            }

            for (int i = 0; i < ListStichPoint.Count; i++)
            {
                float x2 = ListStichPoint[i].x - minMaxCenter.x;
                float y2 = ListStichPoint[i].y - minMaxCenter.y;
                StichPoint point = ListStichPoint[i];
                point.x = forward ? (int)-y2 : (int)y2;
                point.y = forward ? (int)x2 : (int)-x2;
                point.x = point.x + (int)minMaxCenter.x;
                point.y = point.y + (int)minMaxCenter.y;
            }

            System.Collections.Generic.List<PointProcessor> pointsToRender = new System.Collections.Generic.List<PointProcessor>();
            System.Collections.Generic.List<Point2d> pointsForInfo = new System.Collections.Generic.List<Point2d>();
            DrawStiches(pointsToRender, pointsForInfo);
            m_Viewer2D.DrawElements(pointsToRender, pointsForInfo);

            gdc.Invalidate();
        }

        /// <summary>
        /// Clears only the stored angle; the working points keep their orientation until
        /// RecalcPoints rebuilds them from the unrotated snapshot.
        /// </summary>
        public void ResetRotation()
        {
            rotateDegree = 0;
        }

        /// <summary>
        /// Copies the point count, the ColorSections count and the size from the last CalcScale
        /// into designInfo, then names the format from the extension; for example, ".dst" trims to
        /// "dst". It does nothing when designInfo is null or no points are loaded.
        /// </summary>
        public void GetDesignInfo(DesignInfo designInfo)
        {
            if(designInfo == null || ListStichPoint.Count == 0)
            {
                return;
            }

            string ext = m_sFileExt;
            ext = ext.Trim('.');
            designInfo.pointCount = ListStichPoint.Count;
            designInfo.colorCount = ColorSections.Count;
            designInfo.designWidth = designWidth;
            designInfo.designHeight = designHeight;

            if (designInfo.formatNames.ContainsKey(ext))
            {
                designInfo.designName = designInfo.formatNames[ext];
            }
            else
            {
                designInfo.designName = "Unknown DST Embroidery File";
            }
        }
    }
}
