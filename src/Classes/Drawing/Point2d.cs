/*
 * A colored point with long coordinates, a numeric point type and a visibility flag.
 */
using Microsoft.Maui.Graphics;

namespace BelvoFen.Classes.Drawing
{
    public class Point2d
    {
        public Color color = new Color();
        public long x;
        public long y;
        public int pointType;
        public bool show;
    }
}
