/*
 * Reads a stitch file of variable-length relative moves into the caller's point and color lists.
 * LoadPECFile seeks past a header, then decodes each x and y delta in one of two forms: a one-byte
 * 7-bit signed value, or a two-byte 12-bit signed value carrying trim and needle-up flags. The
 * deltas are summed into an absolute position. One fixed two-byte marker ends the data, and
 * another opens a new color section from MakeRandomColor. Unlike the other loaders, this one
 * rethrows exceptions once the reader and stream are disposed.
 */
using BelvoFen.Classes.Drawing;
using Microsoft.Maui.Graphics;

namespace BelvoFen.Classes.Import
{
    public class PECImport
    {
        #region Constants
        private const int XPOS = 1;
        private const int YPOS = 0;
        private const int NORMAL = 1;
        private const int CMD = 2;
        private const int COLORCHANGE = 0x2;
        private const int NEEDLEUP = 0x9;
        private const int TRIM = 0x0A;
        #endregion Constants
        /// <summary>
        /// Appends to both lists, and nothing is added if the file does not exist. A record cut off
        /// by the end of the file makes ReadByte throw EndOfStreamException. That exception reaches
        /// the caller after the earlier points have been added.
        /// </summary>
        public static void LoadPECFile(string filePath, ref List<StichPoint> stichPoints, ref List<Color> sections)
        {
            int pointType = PECImport.NORMAL;

            float xx = 0;
            float yy = 0;
            int index = 1;
            int colorIndex = 0;

            if (File.Exists(filePath))
            {
                FileStream fs = null;
                BinaryReader stream = null;

                try
                {
                    Color clr = MakeRandomColor(index);
                    sections.Add(clr);

                    fs = File.OpenRead(filePath);
                    FileInfo fi = new(filePath);
                    stream = new(fs);

                    // Seeks to 522 and then steps past 18 more header bytes, so stitch data starts
                    // at offset 540.
                    fs.Seek(522, SeekOrigin.Begin);
                    byte inputByte = stream.ReadByte();
                    int deltaX = inputByte;
                    inputByte = stream.ReadByte();
                    int y = deltaX | (inputByte << 8);
                    inputByte = stream.ReadByte();
                    stream.ReadByte();
                    stream.ReadByte();
                    stream.ReadByte();
                    for (int i = 0; i < 6; i++)
                    {
                        stream.ReadInt16();
                    }

                    int count = 0;
                    int deltaY = 0;
                    // The loop ends at end of stream, at the end marker, or after about 800000
                    // stitches.
                    while (fs.Position < fs.Length)
                    {
                        count++;
                        if (count > 800000)
                        {
                            break;
                        }
                        deltaX = 0;
                        deltaY = 0;
                        inputByte = 0;

                        int firstByte = stream.ReadByte();
                        inputByte = stream.ReadByte();
                        deltaX = firstByte;
                        deltaY = inputByte;
                        pointType = NORMAL;
                        // Bytes 255 then 0 end the stitch data.
                        if (deltaX == 255 && deltaY == 0)
                        {
                            break;
                        }
                        // Bytes 254 then 176 mark a color change. One more byte is skipped, and a
                        // point is added at the current position without moving, so the new
                        // section starts where the previous one stopped.
                        if (deltaX == 254 && deltaY == 176)
                        {
                            stream.ReadByte();
                            pointType = COLORCHANGE;
                            index++;
                            clr = MakeRandomColor(index % 39);
                            sections.Add(clr);
                            colorIndex++;
                            StichPoint point = new StichPoint();
                            point.pointType = pointType;
                            point.x = (int)xx;
                            point.y = (int)(-1 * yy);
                            point.pointColor = clr;
                            point.colorMapIndex = colorIndex;
                            stichPoints.Add(point);
                            continue;
                        }
                        // A set high bit means a long x value: the first byte's low four bits and
                        // the whole second byte form a 12-bit signed number. The y value then
                        // starts at a fresh byte. Example: 0x8F, 0xFF gives (15 << 8) + 255 =
                        // 4095; bit 2048 is set, so x = -1.
                        if ((deltaX & 128) != 0)
                        {
                            // Bit 32 marks a trim and bit 16 a needle-up; when both are set,
                            // needle-up wins because it is tested last.
                            if ((deltaX & 32) != 0)
                            {
                                pointType = PECImport.TRIM;
                            }
                            if ((deltaX & 16) != 0)
                            {
                                pointType = PECImport.NEEDLEUP;
                            }
                            deltaX = ((deltaX & 15) << 8) + deltaY;
                            if ((deltaX & 2048) != 0)
                            {
                                deltaX -= 4096;
                            }
                            inputByte = stream.ReadByte();
                            deltaY = inputByte;
                        }
                        else
                        {
                            // Short form is a 7-bit signed value: 0x05 is +5, and 0x7E (126)
                            // becomes -2. The second byte already read then serves as the y value.
                            if (deltaX >= 64)
                            {
                                deltaX -= 128;
                            }
                        }
                        // Y uses the same two forms. Its flag bits are tested after x's, so they
                        // override any type the x value set.
                        if ((deltaY & 128) != 0)
                        {
                            if ((deltaY & 32) != 0)
                            {
                                pointType = PECImport.TRIM;
                            }
                            if ((deltaY & 16) != 0)
                            {
                                pointType = PECImport.NEEDLEUP;
                            }
                            // A long y consumes one further byte for its low eight bits.
                            inputByte = stream.ReadByte();
                            deltaY = ((deltaY & 15) << 8) + inputByte;
                            if ((deltaY & 2048) != 0)
                            {
                                deltaY -= 4096;
                            }
                        }
                        else
                        {
                            if (deltaY >= 64)
                            {
                                deltaY -= 128;
                            }
                        }
                        // Deltas accumulate into xx and yy, and y is stored negated, so the stored
                        // y axis runs opposite to the file's.
                        xx += deltaX;
                        yy += deltaY;

                        StichPoint point2 = new StichPoint();
                        point2.pointType = pointType;
                        point2.x = (int)xx;
                        point2.y = (int)(-1 * yy);
                        point2.pointColor = clr;
                        point2.colorMapIndex = colorIndex;
                        stichPoints.Add(point2);
                    }
                }
                catch (Exception)
                {
                    // Rethrows so the caller sees the failure; the finally block still disposes
                    // the reader and stream as it propagates.
                    throw;
                }
                finally
                {
                    if (stream != null)
                    {
                        stream.Dispose();
                    }
                    if (fs != null)
                    {
                        fs.Dispose();
                    }
                }
            }
        }

        #region Color Utilites
        /// <summary>
        /// Returns a fixed entry from a 40-color palette; the index must be 0 to 39 or the lookup
        /// throws.
        /// </summary>
        public static Color MakeRandomColor(int index)
        {
            Color[] clrs = [
                Color.FromRgb(0xFF, 0x00,0x00),
                Color.FromRgb(0x00, 0xFF,0x00),
                Color.FromRgb(0x00, 0x00,0xFF),
                Color.FromRgb(0xFF, 0xFF,0x00),
                Color.FromRgb(0xFF, 0x00,0xFF),
                Color.FromRgb(0x00, 0xFF,0xFF),
                Color.FromRgb(0xFF, 0x80,0x00),
                Color.FromRgb(0x80, 0x00,0xFF),
                Color.FromRgb(0xFF, 0xCC,0x00),
                Color.FromRgb(0xCC, 0x00,0xFF),
                Color.FromRgb(0xFF, 0x00,0xCC),
                Color.FromRgb(0x00, 0xFF,0x80),
                Color.FromRgb(0x00, 0x80,0xFF),
                Color.FromRgb(0xFF, 0x4C,0x00),
                Color.FromRgb(0xFF, 0x00,0x4C),
                Color.FromRgb(0x00, 0xB3,0xFF),
                Color.FromRgb(0xB3, 0xFF,0x00),
                Color.FromRgb(0xFF, 0x99,0x99),
                Color.FromRgb(0x99, 0xFF,0x99),
                Color.FromRgb(0x99, 0x99,0xFF),
                Color.FromRgb(0xFF, 0x66,0xCC),
                Color.FromRgb(0xCC, 0xFF,0x66),
                Color.FromRgb(0x66, 0xCC,0xFF),
                Color.FromRgb(0xFF, 0x33,0x7F),
                Color.FromRgb(0x7F, 0xFF,0x33),
                Color.FromRgb(0x33, 0x7F,0xFF),
                Color.FromRgb(0xFF, 0x19,0xB3),
                Color.FromRgb(0xB3, 0xFF,0x19),
                Color.FromRgb(0x19, 0xB3,0xFF),
                Color.FromRgb(0xE6, 0xE6,0x00),
                Color.FromRgb(0x00, 0xE6,0xE6),
                Color.FromRgb(0xE6, 0x00,0xE6),
                Color.FromRgb(0xE6, 0x99,00),
                Color.FromRgb(0x00, 0x99,0xE6),
                Color.FromRgb(0xE6, 0x00,0x99),
                Color.FromRgb(0x99, 0xE6,00),
                Color.FromRgb(0x00, 0xE6,0x99),
                Color.FromRgb(0xE6, 0x66,0x66),
                Color.FromRgb(0x66, 0xE6,0x66),
                Color.FromRgb(0x66, 0x66,0xE6)];
            return clrs[index];
        }
        #endregion Color Utilites
    }
}
