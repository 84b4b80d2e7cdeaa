/*
 * Holds a point index that starts at -1, with a type name and a color.
 */
using Microsoft.Maui.Graphics;

namespace BelvoFen.Classes.Drawing
{
    internal class PointInfo
    {
        public int pointIndex;
        string pointType;
        Color pointColor;

        public PointInfo()
        {
            pointIndex = -1;
        }
    }
}
