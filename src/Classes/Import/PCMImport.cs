/*
 * Reads a stitch file of fixed 9-byte records holding absolute coordinates into the caller's point
 * and color lists. LoadPCMFile skips a header and reads a stitch count. It then decodes each
 * record's two 24-bit signed coordinates, stored most significant byte first, through pcmDecode,
 * and classifies the record by its last byte. Color-change records open a new section colored by
 * MakeRandomColor. Exceptions end reading silently and keep earlier additions.
 */
using BelvoFen.Classes.Drawing;
using Microsoft.Maui.Graphics;

namespace BelvoFen.Classes.Import
{
    public class PCMImport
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
        /// Appends to both lists, and nothing is added if the file does not exist. Reading stops at
        /// end of file, on a short record, or after about 800000 records.
        /// </summary>
        public static void LoadPCMFile(string filePath, ref List<StichPoint> stichPoints, ref List<Color> sections)
        {
            int pointType = PCMImport.NORMAL;

            float xx = 0;
            float yy = 0;
            int index = 1;
            int colorIndex = 0;

            if (File.Exists(filePath))
            {
                FileStream fs = null;
                BinaryReader binReader = null;

                try
                {
                    Color clr = MakeRandomColor(index);
                    sections.Add(clr);

                    fs = File.OpenRead(filePath);
                    FileInfo fi = new(filePath);
                    binReader = new(fs);

                    // Seeking to 4 and then skipping 16 two-byte fields places the reader at
                    // offset 36, where the stitch count sits.
                    fs.Seek(4, SeekOrigin.Begin);

                    double x = 0;
                    double y = 0;
                    ushort numberOfStitches = 0;

                    for (int n = 0; n < 16; n++)
                    {
                        binReader.ReadByte();
                        binReader.ReadByte();
                    }

                    numberOfStitches = binReader.ReadUInt16();
                    // BinaryReader reads little-endian, so the swap yields the big-endian value.
                    // Bytes 0x01 0x2C read as 0x2C01 and become 0x012C, which is 300. The loop
                    // below runs to end of file rather than to this count.
                    if (BitConverter.IsLittleEndian)
                    {
                        numberOfStitches = (ushort)((numberOfStitches << 8) | (numberOfStitches >> 8));
                    }

                    int count = 0;
                    int i = 0;
                    while (binReader.BaseStream.Position < binReader.BaseStream.Length)
                    {
                        if (count > 800000)
                        {
                            break;
                        }
                        count++;
                        pointType = PCMImport.NORMAL;
                        byte[] bytes = new byte[9];
                        bytes = binReader.ReadBytes(9);
                        // A trailing partial record ends the loop after a console message.
                        if (bytes.Length < 9)
                        {
                            Console.WriteLine("pcm error");
                            break;
                        }
                        // Bit 0x01 of the last byte marks a color change and takes precedence;
                        // otherwise bit 0x04 marks a trim.
                        if (((bytes[8]) & 0x01) != 0)
                        {
                            pointType = COLORCHANGE;
                            index++;
                            // index % 39 keeps the palette lookup in range; once index reaches 39,
                            // colors cycle from entry 0.
                            clr = MakeRandomColor(index % 39);
                            sections.Add(clr);
                            colorIndex++;
                        }
                        else if ((bytes[8] & 0x04) != 0)
                        {
                            pointType = TRIM;
                        }

                        // Bytes 0 to 2 hold x and bytes 4 to 6 hold y, most significant byte
                        // first; bytes 3 and 7 are not read. Coordinates are absolute, so each one
                        // replaces the position instead of adding to it.
                        x = pcmDecode(bytes[2], bytes[1], bytes[0]);
                        y = pcmDecode(bytes[6], bytes[5], bytes[4]);
                        // A color change at the origin has already added its section, but it
                        // yields no point. The next stitch is then the first point with the new
                        // section number.
                        if ((pointType == COLORCHANGE) && (Math.Abs(x) < 0.0000000001) && (Math.Abs(y) < 0.0000000001))
                        {
                            i++;
                            continue;
                        }
                        xx = (float)x;
                        yy = (float)y;

                        StichPoint point = new StichPoint();
                        point.pointType = pointType;
                        point.x = (int)xx;
                        point.y = (int)yy;
                        point.pointColor = clr;
                        point.colorMapIndex = colorIndex;
                        stichPoints.Add(point);

                        i++;
                    }
                }
                catch (Exception)
                {
                }
                finally
                {
                    if (binReader != null)
                    {
                        binReader.Dispose();
                    }
                    if (fs != null)
                    {
                        fs.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// Interprets the three bytes as a 24-bit two's-complement number. Example: high 0xFF,
        /// middle 0xFF, low 0xFE gives 16777214, which exceeds 8388607, so the result is -(1 + 1) =
        /// -2. Bytes 0x00, 0x00, 0x64 give 100.
        /// </summary>
        public static double pcmDecode(byte low, byte middle, byte high)
        {
            int value = low + (middle << 8) + (high << 16);
            if (value > 8388607)
            {
                return -((~value & 8388607) + 1);
            }
            return value;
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
