/*
 * Reads a stitch file made of 3-byte relative-move records into the caller's point and color
 * lists. LoadKSMFile skips a header and turns two signed bytes of each record into x and y deltas,
 * whose signs flag bits can flip. It sums these deltas into absolute positions. A flag bit seen in
 * two records in a row opens a new color section, colored by MakeRandomColor. Any exception ends
 * reading quietly, and whatever was already added stays in the lists.
 */
using BelvoFen.Classes.Drawing;
using Microsoft.Maui.Graphics;

namespace BelvoFen.Classes.Import
{
    public class KSMImport
    {
        #region Constants
        private const int XPOS = 1;
        private const int YPOS = 0;
        private const int NORMAL = 1;
        private const int CMD = 2;
        private const int COLORCHANGE = 0x2;
        private const int NEEDLEUP = 0x9;
        #endregion Constants
        /// <summary>
        /// Appends to both lists and never clears them. If the file does not exist, neither list is
        /// touched. colorIndex counts color changes from 0, so it matches positions in sections
        /// only when the caller passes an empty list.
        /// </summary>
        public static void LoadKSMFile(string filePath, ref List<StichPoint> stichPoints, ref List<Color> sections)
        {

            // Running absolute position: every record adds a delta, so each point depends on all
            // records before it.
            float xx = 0;
            float yy = 0;
            // Palette position for the next section; starting at 1 gives the first section the
            // palette's second entry.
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

                    // Records start after a 512-byte header, and the loop reads at most 600000 of
                    // them.
                    fs.Seek(512, SeekOrigin.Begin);
                    // This starting value lacks bit 0x08, so the first record can never be a color
                    // change.
                    int prevByte = 0x01;
                    for (int count = 0; count < 600000 && stream.BaseStream.Position < stream.BaseStream.Length; count++)
                    {
                        long curPos = stream.BaseStream.Position;
                        byte[] byteData = stream.ReadBytes(3);
                        // Reinterprets each byte as signed, so 0xFD becomes -3.
                        sbyte[] buffer = new sbyte[byteData.Length];
                        for (int i = 0; i < byteData.Length; i++)
                        {
                            buffer[i] = (sbyte)byteData[i];
                        }
                        if ((stream.BaseStream.Position - curPos) < buffer.Length)
                        {
                            break;
                        }

                        int pointType = KSMImport.NORMAL;
                        // Bit 0x08 in both the previous and the current flag byte marks a color
                        // change. Any other record with one of the low five flag bits set,
                        // including a lone 0x08, becomes needle-up. Example: flag bytes 0x08 then
                        // 0x08 give needle-up, then color change.
                        if (((prevByte & 0x08) == 0x08) && ((buffer[2] & 0x08) == 0x08))
                        {
                            pointType = KSMImport.COLORCHANGE;
                            index++;
                            // index % 39 keeps the lookup inside the palette; once index reaches
                            // 39, colors cycle from entry 0.
                            clr = KSMImport.MakeRandomColor(index % 39);
                            sections.Add(clr);
                            colorIndex++;
                        }
                        else if ((buffer[2] & 0x1F) != 0)
                        {
                            pointType = KSMImport.NEEDLEUP;
                        }
                        prevByte = buffer[2];

                        // Bit 0x40 negates the x delta and bit 0x20 negates the y delta. Example:
                        // {5, 3, 0x40} moves x by -3 and y by +5 as a normal point.
                        if ((buffer[2] & 0x40) != 0)
                        {
                            buffer[1] *= -1;
                        }
                        if ((buffer[2] & 0x20) != 0)
                        {
                            buffer[0] *= -1;
                        }
                        xx += buffer[1];
                        yy += buffer[0];

                        StichPoint point = new StichPoint();
                        point.pointType = pointType;
                        // Positions are truncated to int. A color-change point already carries the
                        // new section's color and number.
                        point.x = (int)xx;
                        point.y = (int)yy;
                        point.pointColor = clr;
                        point.colorMapIndex = colorIndex;

                        stichPoints.Add(point);
                    }
                }
                catch (Exception)
                {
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
        /// Returns a fixed entry from a 40-color palette, not a random one. The index must be 0 to
        /// 39 or the lookup throws, and the array is rebuilt on every call.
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
