/*
 * Wraps one Line2d that the stitch drawing code fills with a single segment.
 */
namespace BelvoFen.Classes.Drawing
{
    public class PointProcessor
    {
        public Line2d mLine = new Line2d();
    }
}
