/*
 * Defines the in-memory data for an editable stitch design. It holds a stitch point with position,
 * type, color number, flags and a per-point parameter table, plus small structs for point pairs
 * and bounds. PointList holds many separately named lists of points, colors, labels, anchors,
 * welds and lettering data, all created empty. Its only methods report whether CurrentPointList
 * has a point and add a point to it, either at a position or at the end. Nothing here links the
 * lists to each other.
 */
using Microsoft.Maui.Graphics;
using System.Collections.Generic;
using TordaVio.Classes;
using TordaVio.Classes.TefFormat;

namespace TordaVio.Classes.TefFormat
{
    /// <summary>
    /// A mutable point; a new instance is visible and condensed, unselected, with MarkNumber -1 and
    /// ColorNumber 0.
    /// </summary>
    public class StitchPoint
    {
        public float X { get; set; }
        public float Y { get; set; }
        public StitchType PointType { get; set; }
        public int ColorNumber { get; set; }
        public bool ShowPoint { get; set; } = true;
        public bool CondensedPoint { get; set; } = true;
        public bool Selected { get; set; } = false;
        public int MarkNumber { get; set; } = -1;

        /// <summary>
        /// The initializer runs per instance, so each point gets its own dictionary with these
        /// fifteen defaults, and changing one point's values doesn't touch another's. The public
        /// setter can still replace it with a dictionary lacking some keys, so readers shouldn't
        /// assume every key is present. Flag-like entries such as IsFill are stored as floats too.
        /// </summary>
        public Dictionary<string, float> StitchParams { get; set; } = new Dictionary<string, float>
        {
            { "Density", 0.42f },
            { "Width", 0 },
            { "Length", 4 },
            { "Angle", 0 },
            { "SsPercent", 100 },
            { "SsInc", 0 },
            { "SsType", 0 },
            { "UnderlayType", 0 },
            { "UnderlayOffset", 75 },
            { "IsFill", 0 },
            { "EStitch", 0 },
            { "SplitSide", 0 },
            { "SplitPercent", 25 },
            { "JaggedSide", 0 },
            { "JaggedPercent", 25 }
        };
    }

    /// <summary>
    /// A pair of ints; as a struct it is copied on assignment, so changing an element read from a
    /// List&lt;WeldPoint&gt; needs writing it back into the list.
    /// </summary>
    public struct WeldPoint
    {
        public int PointA { get; set; }
        public int PointB { get; set; }
    }

    /// <summary>
    /// Bounds as four floats, copied per element like WeldPoint; a default instance has all four at
    /// 0.
    /// </summary>
    public struct DesignLimits
    {
        public float MaxX { get; set; }
        public float MaxY { get; set; }
        public float MinX { get; set; }
        public float MinY { get; set; }
    }

    /// <summary>
    /// Every list is created empty when a PointList is built, and each has a public setter, so any
    /// list can be swapped out. Colors here are System.Drawing.Color, not the Maui Color type
    /// imported at the top.
    /// </summary>
    public class PointList
    {

        public List<StitchPoint> CurrentPointList { get; set; } = new List<StitchPoint>();
        public List<System.Drawing.Color> CurrentColorList { get; set; } = new List<System.Drawing.Color>();
        public List<string> CurrentLabelList { get; set; } = new List<string>();

        public List<StitchPoint> AllPointList { get; set; } = new List<StitchPoint>();
        public List<StitchPoint> TempPointList { get; set; } = new List<StitchPoint>();
        public List<StitchPoint> TempPointListCopy { get; set; } = new List<StitchPoint>();
        public List<StitchPoint> BackupTempPointList { get; set; } = new List<StitchPoint>();
        public List<StitchPoint> ExpandedPointList { get; set; } = new List<StitchPoint>();
        public List<StitchPoint> ViewPointList { get; set;} = new List<StitchPoint>();
        public List<StitchPoint> ClipboardPointList { get; set; } = new List<StitchPoint>();
        public List<StitchPoint> PointListCopy { get; set; } = new List<StitchPoint>();
        public List<StitchPoint> ShapePointList { get; set; } = new List<StitchPoint>();
        public List<StitchPoint> ImportPointList { get; set; } = new List<StitchPoint>();
        public List<StitchPoint> TempExpandedPointList { get; set; } = new List<StitchPoint>();

        public List<string> NeedleUpLabelList { get; set; } = new List<string>();
        public List<string> TrimLabelList { get; set; } = new List<string>();
        public List<string> ConnectorLabelList { get; set; } = new List<string>();
        public List<string> TempLabelList { get; set; } = new List<string>();
        public List<string> ClipboardLabelList { get; set; } = new List<string>();
        public List<System.Drawing.Point> ClipboardLabelAnchorList { get; set; } = new List<System.Drawing.Point>();
        public List<WeldPoint> ClipboardWeldList { get; set; } = new List<WeldPoint>();
        public List<System.Drawing.Color> ClipboardColorList { get; set; } = new List<System.Drawing.Color>();
        public List<WeldPoint> ShapeWeldList { get; set; } = new List<WeldPoint>();
        public List<System.Drawing.Color> ShapeColorList { get; set; } = new List<System.Drawing.Color>();
        public List<string> ShapeLabelList { get; set; } = new List<string>();
        public List<System.Drawing.Point> ShapeLabelAnchorList { get; set; } = new List<System.Drawing.Point>();
        public List<WeldPoint> ImportWeldList { get; set; } = new List<WeldPoint>();
        public List<System.Drawing.Color> ImportColorList { get; set; } = new List<System.Drawing.Color>();
        public List<string> ImportLabelList { get; set; } = new List<string>();
        public List<System.Drawing.Point> ImportLabelAnchorList { get; set; } = new List<System.Drawing.Point>();

        public List<System.Drawing.Color> TempColorList { get; set; } = new List<System.Drawing.Color>();
        public List<System.Drawing.Color> ColorList { get; set; } = new List<System.Drawing.Color>();
        public List<System.Drawing.Point> LabelAnchorList { get; set; } = new List<System.Drawing.Point>();
        public List<string> LabelList { get; set; } = new List<string>();
        public List<WeldPoint> WeldList { get; set; } = new List<WeldPoint>();
        public List<WeldPoint> TempWeldList { get; set; } = new List<WeldPoint>();
        public List<System.Drawing.Point> TempLabelAnchorList { get; set; } = new List<System.Drawing.Point>();

        public List<LetteringInfo> BackupLetteringData { get; set; } = new List<LetteringInfo>();
        public List<LetteringInfo> TempLetteringData { get; set; } = new List<LetteringInfo>();
        public List<LetteringInfo> LetteringData { get; set; } = new List<LetteringInfo>();

        public List<DesignLimits> DesignLimits { get; set; } = new List<DesignLimits>();

        // lists used while load image before creating tef
        public List<System.Drawing.Point> ImageEdgeList { get; set; } = new List<System.Drawing.Point>();
        public List<System.Drawing.Point> ImageCornerList { get; set; } = new List<System.Drawing.Point>();
        public List<System.Drawing.Point> ObjectPointList { get; set; } = new List<System.Drawing.Point>();

        // lasso lists
        public List<GLPoint> LassoPoints { get; set; } = new List<GLPoint>();

        public List<int> ContinuousColumnPoints { get; set; } = new List<int>();

        // check if there are points in the current points list
        public bool ThereArePoints()
        {
            // True only when CurrentPointList holds at least one point; the other lists are not
            // looked at.
            if (CurrentPointList.Count > 0)
                return true;
            else return false;
        }

        // function to add points into the current list (nudging or importing)
        public void AddPoint(float x, float y, StitchType stitchType, int index = -1)
        {
            // Only an index from 0 to Count-1 inserts, shifting later points back. The default -1,
            // any other negative and any index at or past Count append instead, so passing Count
            // gives the same list as passing nothing. The new point keeps every other property at
            // its default.
            if (index >= 0 && index < CurrentPointList.Count)
            {
                // Insert the point at the specified index
                CurrentPointList.Insert(index, new StitchPoint { X = x, Y = y, PointType = stitchType });
            }
            else
            {
                // Add the point at the end of the list
                CurrentPointList.Add(new StitchPoint { X = x, Y = y, PointType = stitchType });
            }
        }
    }

    /// <summary>
    /// Has no members, so the lettering lists carry nothing beyond the objects themselves.
    /// </summary>
    public class LetteringInfo
    {

    }

    /// <summary>
    /// Also has no members; LassoPoints holds instances only.
    /// </summary>
    public class GLPoint
    {

    }
}
