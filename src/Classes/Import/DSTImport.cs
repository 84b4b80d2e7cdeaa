/*
 * Decodes a binary file of 3-byte records into absolute stitch points appended to stichPoints. The
 * file is read whole, from offset 512 up to its last two bytes. TajimaX and TajimaY turn each
 * record's bits into signed steps by adding fixed weights, and bits 0x40 and 0x80 of the third
 * byte mark colour changes and needle-ups. Each colour change adds the next colour from
 * MakeRandomColor's table to sections. Exceptions are swallowed, so a failed read keeps whatever
 * was added before it.
 */
using BelvoFen.Classes.Drawing;

namespace BelvoFen.Classes.Import
{
    public class DSTImport
    {
        const int CMD = 2;
        const int COLORCHANGE = 2;
        const int NEEDLEUP = 9;
        const int NORMAL = 1;
        /// <summary>
        /// YPOS and XPOS index the record bytes that TajimaX and TajimaY read. CMD indexes the
        /// third byte, which carries both step bits and flag bits.
        /// </summary>
        const int YPOS = 0;
        const int XPOS = 1;
        public static void LoadDSTFile(string filePath, ref List<StichPoint> stichPoints, ref List<Color> sections)
        {
            int pointType = NORMAL;
            float x_pos = 0.0f;
            float y_pos = 0.0f;
            float deltaX = 0.0f;
            float deltaY = 0.0f;
            // Starting at 0 makes the first colour table entry 0, where the other importers here
            // start at entry 1.
            int color_num = 0;
            byte[] record = new byte[3];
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
                    long size = info.Length;
                    // Excludes the 512-byte header and the file's last two bytes. A file shorter
                    // than 514 bytes makes this negative, so ReadBytes throws and the catch
                    // swallows it, leaving only the first colour.
                    long dataLength = size - 512 - 2;
                    readBinaryReader = new BinaryReader(readFileStream);
                    readFileStream.Seek(512, SeekOrigin.Begin);
                    byte[] data = readBinaryReader.ReadBytes((int)dataLength);
                    // two zero bytes, so a last record cut short reads its missing bytes as 0
                    Array.Resize<byte>(ref data, data.Length + 2);
                    int nextArraypos = 0;
                    // Records start every 3 bytes. When dataLength is not a multiple of 3, the
                    // last record reads into the padding: dataLength 10 reads its final record
                    // from bytes 9, 10 and 11.
                    while (nextArraypos < dataLength)
                    {
                        // The first file byte goes to record[XPOS] and the second to record[YPOS],
                        // the order the two decoders read them in.
                        record[0] = data[nextArraypos + XPOS];
                        record[1] = data[nextArraypos + YPOS];
                        record[CMD] = data[nextArraypos + CMD];

                        nextArraypos += 3;
                        deltaX = TajimaX(record);
                        deltaY = TajimaY(record);

                        // The steps are applied before the flag test, so colour-change and
                        // needle-up records also move the position.
                        x_pos += deltaX;
                        y_pos += deltaY;

                        // A colour change counts only for a record lying wholly within dataLength.
                        // Because it is tested first, it wins over bit 0x80.
                        if ((record[CMD] & 0x40) != 0 && nextArraypos <= dataLength)
                        {
                            pointType = COLORCHANGE;
                            color_num++;
                            col = MakeRandomColor(color_num % 39);
                            sections.Add(col);
                            colormapIndex++;
                        }
                        else if ((record[CMD] & 0x80) != 0 || nextArraypos >= dataLength)
                        {
                            pointType = NEEDLEUP;
                        }
                        else
                        {
                            pointType = NORMAL;
                        }
                        var pt = new StichPoint();
                        pt.pointType = pointType; pt.x = (int)x_pos; pt.y = (int)y_pos; pt.pointColor = col; pt.colorMapIndex = colormapIndex;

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
        /// Adds a fixed weight for each set bit. Bits 0x01/0x02 of record[XPOS] give +1/-1 and
        /// 0x04/0x08 give +9/-9, the same bits of record[YPOS] give ±3 and ±27, and 0x04/0x08 of
        /// record[CMD] give ±81. For example, XPOS 0x05 with YPOS 0x02 gives 1 + 9 - 3 = 7, and the
        /// range is -121..121.
        /// </summary>
        private static float TajimaX(byte[] buffer)
        {
            return (float)((buffer[XPOS] & 0x01)
                    + (((buffer[XPOS] & 0x02) >> 1) * -1)
                    + (((buffer[XPOS] & 0x04) >> 2) * 9)
                    + (((buffer[XPOS] & 0x08) >> 3) * -9)
                    + ((buffer[YPOS] & 0x01) * 3)
                    + (((buffer[YPOS] & 0x02) >> 1) * -3)
                    + (((buffer[YPOS] & 0x04) >> 2) * 27)
                    + (((buffer[YPOS] & 0x08) >> 3) * -27)
                    + (((buffer[CMD] & 0x04) >> 2) * 81)
                    + (((buffer[CMD] & 0x08) >> 3) * -81));
        }
        /// <summary>
        /// Uses the same weights on the upper bits. In record[XPOS], 0x80/0x40 give +1/-1 and
        /// 0x20/0x10 give +9/-9; in record[YPOS], they give ±3 and ±27; in record[CMD], 0x20/0x10
        /// give ±81. For example, CMD 0x10 alone gives -81.
        /// </summary>
        private static float TajimaY(byte[] buffer)
        {
            return (float)((((buffer[XPOS] & 0x10) >> 4) * -9)
                    + (((buffer[XPOS] & 0x20) >> 5) * 9)
                    + (((buffer[XPOS] & 0x40) >> 6) * -1)
                    + (((buffer[XPOS] & 0x80) >> 7) * 1)
                    + (((buffer[YPOS] & 0x10) >> 4) * -27)
                    + (((buffer[YPOS] & 0x20) >> 5) * 27)
                    + (((buffer[YPOS] & 0x40) >> 6) * -3)
                    + (((buffer[YPOS] & 0x80) >> 7) * 3)
                    + (((buffer[CMD] & 0x10) >> 4) * -81)
                    + (((buffer[CMD] & 0x20) >> 5) * 81));
        }

        /// <summary>
        /// Looks up entry index in a fixed 40-colour table. The modulo 39 at the caller keeps
        /// colour changes within entries 0..38.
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
