/*
 * Reads a binary file of 3-byte records from offset 0x200, turning each into a stitch point at an
 * accumulated absolute position in stichPoints. sections gets a colour at the start and at each
 * colour change. Here the flag bits sit in each record's third byte, with the Y size first and the
 * X size second. Reading stops at 800000 records, at the stream's end, or at flag bit 0x10, and
 * any exception is swallowed so that what was read survives.
 */
using BelvoFen.Classes.Drawing;

namespace BelvoFen.Classes.Import
{
    public class DSZImport
    {
        const int CMD = 2;
        const int COLORCHANGE = 2;
        const int NEEDLEUP = 9;
        const int NORMAL = 1;
        const int YPOS = 0;
        const int XPOS = 1;
        public static void LoadDSZFile(string filePath, ref List<StichPoint> stichPoints, ref List<Color> sections)
        {
            // puts stitches out at resolution
            float xPos = 0.0f;
            float yPos = 0.0f;
            // Starting at 1 makes the first section colour table entry 1.
            int color_num = 1;
            int colormapIndex = 0;




            if (File.Exists(filePath))
            {
                FileStream readFileStream = null;
                BinaryReader readBinaryReader = null;
                try
                {
                    Color col = MakeRandomColor(color_num);
                    sections.Add(col);
                    readFileStream = File.OpenRead(filePath);
                    FileInfo info = new FileInfo(filePath);
                    readBinaryReader = new BinaryReader(readFileStream);
                    // Skips a 512-byte header. If the file is no longer than that, the first
                    // ReadByte throws, the catch absorbs it, and only the first colour is added.
                    readFileStream.Seek(0x200, SeekOrigin.Begin);
                    int stichnum = 0;
                    // Every read is followed by an end check, including the third byte. As a
                    // result, the final record of the file is read but never becomes a point, even
                    // when it is complete.
                    while (stichnum < 800000)
                    {
                        stichnum++;
                        int whatKind = NORMAL;
                                        int buffer0 = (int)readBinaryReader.ReadByte();
                        if (readBinaryReader.BaseStream.Position >= readBinaryReader.BaseStream.Length)
                            break;
                        int buffer1 = (int)readBinaryReader.ReadByte();
                        if (readBinaryReader.BaseStream.Position >= readBinaryReader.BaseStream.Length)
                            break;
                        byte byte2 = readBinaryReader.ReadByte();
                        if (readBinaryReader.BaseStream.Position >= readBinaryReader.BaseStream.Length)
                            break;
                        // Bit 0x01 marks a needle-up, and the colour-change test below overrides
                        // it.
                        if ((byte2 & 1) != 0)
                        {
                            whatKind = NEEDLEUP;
                        }
                        // Bit 0x20 negates the first byte (the Y step) and bit 0x40 negates the
                        // second (the X step). For example, bytes 4, 7, 0x40 give X -7 and Y +4.
                        if ((byte2 & 0x20) != 0)
                            buffer0 = -buffer0;
                        if ((byte2 & 0x40) != 0)
                            buffer1 = -buffer1;
                        if ((byte2 & 0x0E) != 0)
                        {
                            whatKind = COLORCHANGE;
                            color_num++;
                            // The first change takes color_num from 1 to 2 and picks entry 2. The
                            // modulo wraps 39 back to entry 0.
                            col = MakeRandomColor(color_num % 39);
                            sections.Add(col);
                            colormapIndex++;
                        }
                        // Tested after the colour change, so a stop record that also has colour
                        // bits still adds a colour to sections but no point.
                        if ((byte2 & 0x10) != 0)
                            break;

                        // The second byte moves X and the first moves Y.
                        xPos += buffer1;
                        yPos += buffer0;
                        var pt = new StichPoint();
                        pt.pointType = whatKind; pt.x = (int)xPos; pt.y = (int)yPos; pt.pointColor = col; pt.colorMapIndex = colormapIndex;

                        stichPoints.Add(pt);
                    }
                }
                catch (Exception e) { }
                finally
                {
                    if (readBinaryReader != null) readBinaryReader.Dispose();
                    if (readFileStream != null) readFileStream.Dispose();
                }
            }
        }
        /// <summary>
        /// Returns entry index of a fixed 40-colour table rebuilt per call. Any index outside 0..39
        /// throws IndexOutOfRangeException.
        /// </summary>
        public static Color MakeRandomColor(int index)
        {

            Color[] colors = {Color.FromRgb(255, 0, 0           ) ,// Red
Color.FromRgb(0, 255, 0           ) ,// Lime Green
Color.FromRgb(0, 0, 255           ) ,// Blue
Color.FromRgb(255, 255, 0         ) ,// Yellow
Color.FromRgb(255, 0, 255         ) ,// Magenta
Color.FromRgb(0, 255, 255         ) ,// Cyan
Color.FromRgb(255, 128, 0         ) ,// Orange
Color.FromRgb(128, 0, 255         ) ,// Purple
Color.FromRgb(255, 204, 0         ) ,// Amber
Color.FromRgb(204, 0, 255         ) ,// Violet
Color.FromRgb(255, 0, 204         ) ,// Rose
Color.FromRgb(0, 255, 128         ) ,// Spring Green
Color.FromRgb(0, 128, 255         ) ,// Sky Blue
Color.FromRgb(255, 76, 0          ) ,// Flame
Color.FromRgb(255, 0, 76          ) ,// Crimson
Color.FromRgb(0, 179, 255         ) ,// Azure
Color.FromRgb(179, 255, 0         ) ,// Chartreuse
Color.FromRgb(255, 153, 153       ) ,// Pastel Red
Color.FromRgb(153, 255, 153       ) ,// Pastel Green
Color.FromRgb(153, 153, 255       ) ,// Pastel Blue
Color.FromRgb(255, 102, 204       ) ,// Pastel Magenta
Color.FromRgb(204, 255, 102       ) ,// Pastel Chartreuse
Color.FromRgb(102, 204, 255       ) ,// Pastel Cyan
Color.FromRgb(255, 51, 127        ) ,// Pastel Crimson
Color.FromRgb(127, 255, 51        ) ,// Pastel Lime
Color.FromRgb(51, 127, 255        ) ,// Pastel Sky Blue
Color.FromRgb(255, 25, 179        ) ,// Pastel Rose
Color.FromRgb(179, 255, 25        ) ,// Pastel Spring Green
Color.FromRgb(25, 179, 255        ) ,// Pastel Azure
Color.FromRgb(230, 230, 0         ) ,// Dark Yellow
Color.FromRgb(0, 230, 230         ) ,// Teal
Color.FromRgb(230, 0, 230         ) ,// Dark Magenta
Color.FromRgb(230, 153, 0         ) ,// Dark Orange
Color.FromRgb(0, 153, 230         ) ,// Dark Sky Blue
Color.FromRgb(230, 0, 153         ) ,// Dark Rose
Color.FromRgb(153, 230, 0         ) ,// Dark Spring Green
Color.FromRgb(0, 230, 153         ) ,// Dark Azure
Color.FromRgb(230, 102, 102       ) ,// Dark Pastel Red
Color.FromRgb(102, 230, 102       ) ,// Dark Pastel Green
Color.FromRgb(102, 102, 230       ) // Dark Pastel Blue
};
            return colors[index];
        }
    }
}
