using BelvoFen.Classes.Drawing;
using NViewer2D;

namespace BelvoFen.Classes.Import
{
    public class CSDImport
    {
        // Decryption table placeholder (256 entries)
        private static readonly byte[] _decryptArray = new byte[256];
        private const int CMD = 2;
        private const int COLORCHANGE = 2;
        private const int NEEDLEUP = 9;
        private const int NORMAL = 1;
        private const int YPOS = 0;
        private const int XPOS = 1;
        private const int TRIM = 10;
        private const int CsdSubMaskSize = 479;
        private const int CsdXorMaskSize = 501;

        /// <summary>
        /// Appends decoded stitches to stichPoints and one colour per section to sections. The
        /// first section colour is added before the file is opened. A read past the end throws, the
        /// empty catch ends loading, and any points already added stay in the list.
        /// </summary>
        public static void LoadCSDFile(string filePath, ref List<StichPoint> stichPoints, ref List<Color> sections)
        {
            float posX = 0.0f;
            float posY = 0.0f;
            int colorCount = 1;
            int colorIndex = 0;
            if (File.Exists(filePath))
            {
                FileStream? fileStream = null;
                BinaryReader? binaryReader = null;
                try
                {

                    var color = MakeRandomColor(colorCount);
                    sections.Add(color);
                    fileStream = File.OpenRead(filePath);
                    binaryReader = new BinaryReader(fileStream);
                    int recordCount = 0;
                    int encryptionType = 0;
                    byte[] header = new byte[14];
                    sbyte deltaX = 0;
                    sbyte deltaY = 0;
                    int seed = 0;
                    byte[] signature = binaryReader.ReadBytes(8);
                    // Type 1 is chosen only when byte 0 is not 124 and byte 2 is not 195. Either
                    // match keeps type 0 with seed 12. Type 1 seeds with byte 0.
                    if (signature[0] != 124 && signature[2] != 195)
                        encryptionType = 1;
                    if (encryptionType == 0)
                        seed = 12;
                    else
                        seed = signature[0];
                    fileStream.Seek(8L, SeekOrigin.Begin);
                    // Skips 50 bytes, so the 14 header bytes sit at offsets 58 to 71 and the
                    // records start at 72.
                    for (int i = 0; i < 16; ++i)
                    {
                        binaryReader.ReadByte();
                        binaryReader.ReadByte();
                        binaryReader.ReadByte();
                    }
                    binaryReader.ReadByte();
                    binaryReader.ReadByte();
                    for (int i = 0; i < 14; ++i)
                    {
                        byte rawByte = binaryReader.ReadByte();
                        // The decode key is the stream position, so all reads must stay strictly
                        // sequential and one byte at a time.
                        header[i] = DecodeCsdByte(fileStream.Position, rawByte, encryptionType, seed);
                    }
                    int stitchCount = 0;
                    while (binaryReader.BaseStream.Position < binaryReader.BaseStream.Length)
                    {
                        ++recordCount;
                        // Stops after 800000 records even if the file continues.
                        if (recordCount > 800000)
                        {
                            break;
                        }
                        byte command = 0;
                        byte yByte = 0;
                        byte xByte = 0;
                        // Each record is three bytes in this order: command, then Y, then X.
                        byte rawCommand = binaryReader.ReadByte();
                        command = DecodeCsdByte(binaryReader.BaseStream.Position, rawCommand, encryptionType, seed);
                        byte rawY = binaryReader.ReadByte();
                        yByte = DecodeCsdByte(binaryReader.BaseStream.Position, rawY, encryptionType, seed);
                        byte rawX = binaryReader.ReadByte();
                        xByte = DecodeCsdByte(binaryReader.BaseStream.Position, rawX, encryptionType, seed);
                        // Any of these three decoded command values ends the stitch data.
                        if (command == 248 || command == 135 || command == 145)
                            break;
                        byte negateX = (byte)((command & 32) > 0 ? 1 : 0);
                        byte negateY = (byte)((command & 64) > 0 ? 1 : 0);
                        byte pointType;
                        // Bit 32 negates X and bit 64 negates Y. When the low five bits are clear,
                        // the record is a normal stitch.
                        if ((command & 31) == 0)
                        {
                            pointType = NORMAL;
                        }
                        else
                        {
                            // Bits 4 or 8 mark a colour change, but only after the first stitch.
                            // On the first record the same bits produce a trim, so the first
                            // section is never empty.
                            if ((command & 12) > 0 && stitchCount > 0)
                            {
                                pointType = COLORCHANGE;
                                ++colorCount;
                                // The modulo keeps the palette index between 0 and 38. For
                                // example, colorCount 40 uses index 1.
                                color = MakeRandomColor(colorCount % 39);
                                sections.Add(color);
                                // colorMapIndex equals a position in sections only when the caller
                                // passes in an empty list.
                                ++colorIndex;
                            }
                            else if ((command & 31) > 0)
                            {
                                pointType = TRIM;
                            }
                            else
                            {
                                pointType = NORMAL;
                            }
                        }
                        // Bytes 128 to 255 are negative deltas. For example, 200 becomes -56, and
                        // with the negate bit it becomes 56. Negating -128 stays -128.
                        deltaX = (sbyte)xByte;
                        deltaY = (sbyte)yByte;
                        if (negateX != 0)
                            deltaX = (sbyte)-deltaX;
                        if (negateY != 0)
                            deltaY = (sbyte)-deltaY;
                        // Positions are running sums of deltas from (0,0). Trim and colour-change
                        // records also move the position and are stored as points.
                        posX += deltaX;
                        posY += deltaY;
                        stichPoints.Add(new StichPoint()
                        {
                            pointType = pointType,
                            x = (int)posX,
                            y = (int)posY,
                            pointColor = color,
                            colorMapIndex = colorIndex
                        });
                        ++stitchCount;
                    }
                }
                catch (Exception)
                {
                }
                finally
                {
                    binaryReader?.Dispose();
                    fileStream?.Dispose();
                }
            }
        }

        /// <summary>
        /// fileOffset is the stream position just after the byte was read. Decrementing it gives
        /// the byte's own offset.
        /// </summary>
        public static byte DecodeCsdByte(long fileOffset, byte val, int type, int seed)
        {
            sbyte[] subMask = new sbyte[CsdSubMaskSize];
            sbyte[] xorMask = new sbyte[CsdXorMaskSize];
            for (int index = 0; index < CsdSubMaskSize; ++index)
            {
                // Unchecked int overflow wraps. The masks depend only on the seed, so every call
                // with the same seed rebuilds identical masks.
                seed *= 1103515245;
                seed += 12345;
                // Takes bits 16 to 23 of the seed. Values from 128 upward are stored as negative
                // sbytes.
                subMask[index] = (sbyte)(seed >> 16 & byte.MaxValue);
            }
            for (int index = 0; index < CsdXorMaskSize; ++index)
            {
                seed *= 1103515245;
                seed += 12345;
                xorMask[index] = (sbyte)(seed >> 16 & byte.MaxValue);
            }
            int maskIndex = 0;
            --fileOffset;
            if (type != 0)
            {
                // Clears the low byte. For example, offset 513 gives blockBase 512 and low 1.
                int blockBase = (int)(fileOffset & 4294967040L);
                int low = (int)(fileOffset & byte.MaxValue);
                // blockPhase is always 0, 256 or 512. In phase 512, low byte 0 moves back one
                // block. In phase 256, low bytes 0 and 1 move back one block.
                int blockPhase = blockBase % 768;
                if (blockPhase == 512)
                {
                    if (low == 0)
                        blockBase -= 256;
                }
                else if (blockPhase == 256)
                {
                    if (low == 0 || low == 1)
                        blockBase -= 256;
                }
                maskIndex = _decryptArray[low] | blockBase;
            }
            else
                maskIndex = (int)fileOffset;
            // The result keeps the low 8 bits of (val XOR x) minus s. For example, val 0x10, x
            // 0x05 and s 0x03 give 0x12.
            return (byte)((val ^ xorMask[maskIndex % CsdXorMaskSize]) - subMask[maskIndex % CsdSubMaskSize]);
        }

        /// <summary>
        /// A fixed 40-colour palette with nothing random in it. The index must be between 0 and 39,
        /// otherwise the list indexer throws ArgumentOutOfRangeException.
        /// </summary>
        public static Color MakeRandomColor(int index)
        {
            List<Color> colors = new List<Color>
            {
            Color.FromRgb(255, 0, 0),Color.FromRgb(0, 255, 0),Color.FromRgb(0, 0, 255),Color.FromRgb(255, 255, 0),Color.FromRgb(255, 0, 255),Color.FromRgb(0, 255, 255),
            Color.FromRgb(255, 128, 0),Color.FromRgb(128, 0, 255),
            Color.FromRgb(255, 204, 0),Color.FromRgb(204, 0, 255),
            Color.FromRgb(255, 0, 204),Color.FromRgb(0, 255, 128),


            Color.FromRgb(0, 128, 255),Color.FromRgb(255, 76, 0),Color.FromRgb(255, 0, 76),
            Color.FromRgb(0, 179, 255),Color.FromRgb(179, 255, 0),Color.FromRgb(255, 153, 153),
            Color.FromRgb(153, 255, 153),Color.FromRgb(153, 153, 255),Color.FromRgb(255, 102, 204),
            Color.FromRgb(204, 255, 102),Color.FromRgb(102, 204, 255),
            Color.FromRgb(255, 51, 127),Color.FromRgb(127, 255, 51),Color.FromRgb(51, 127, 255),

            Color.FromRgb(255, 25, 179),Color.FromRgb(179, 255, 25),Color.FromRgb(25, 179, 255),
            Color.FromRgb(230, 230, 0),Color.FromRgb(0, 230, 230),Color.FromRgb(230, 0, 230),Color.FromRgb(230, 153, 0),Color.FromRgb(0, 153, 230),
            Color.FromRgb(230, 0, 153),Color.FromRgb(153, 230, 0),Color.FromRgb(0, 230, 153),Color.FromRgb(230, 102, 102),Color.FromRgb(102, 230, 102),
            Color.FromRgb(102, 102, 230)
        };
            return colors[index];
        }
    }
}
