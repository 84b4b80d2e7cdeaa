/*
 * A colored line segment between two points, filled in as one drawable stitch.
 */
using Microsoft.Maui.Graphics;

namespace BelvoFen.Classes.Drawing
{
    public class Line2d
    {
        public Color color = new Color();
        public Point2d p1 = new Point2d();
        public Point2d p2 = new Point2d();
    }
}
