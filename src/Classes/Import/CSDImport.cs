/*
 * Reads an embroidery stitch file and turns its three-byte records into absolute stitch points,
 * starting a new colour section at each colour-change command. LoadCSDFile picks a decoding scheme
 * and seed from the signature bytes, skips 50 bytes after the 8-byte signature, decodes a 14-byte
 * header, then walks records from offset 72 to the end of the stream. Each byte goes through
 * DecodeCsdByte with its own file offset, so bytes must be read strictly in order. Section colours
 * are taken from MakeRandomColor's fixed palette by section count.
 */
using BelvoFen.Classes.Drawing;
using NViewer2D;

namespace BelvoFen.Classes.Import
{
    public class CSDImport
    {
        // Type-1 decryption table (256 entries): the format's published permutation of the low
        // byte of each file offset.
        private static readonly byte[] _decryptArray = new byte[256]
        {
            0x43, 0x6E, 0x72, 0x7A, 0x76, 0x6C, 0x61, 0x6F, 0x7C, 0x29, 0x5D, 0x62, 0x60, 0x6E, 0x61, 0x62,
            0x20, 0x41, 0x66, 0x6A, 0x3A, 0x35, 0x5A, 0x63, 0x7C, 0x37, 0x3A, 0x2A, 0x25, 0x24, 0x2A, 0x33,
            0x00, 0x10, 0x14, 0x03, 0x72, 0x4C, 0x48, 0x42, 0x08, 0x7A, 0x5E, 0x0B, 0x6F, 0x45, 0x47, 0x5F,
            0x40, 0x54, 0x5C, 0x57, 0x55, 0x59, 0x53, 0x3A, 0x32, 0x6F, 0x53, 0x54, 0x50, 0x5C, 0x4A, 0x56,
            0x2F, 0x2F, 0x62, 0x2C, 0x22, 0x65, 0x25, 0x28, 0x38, 0x30, 0x38, 0x22, 0x2B, 0x25, 0x3A, 0x6F,
            0x27, 0x38, 0x3E, 0x3F, 0x74, 0x37, 0x33, 0x77, 0x2E, 0x30, 0x3D, 0x34, 0x2E, 0x32, 0x2B, 0x2C,
            0x0C, 0x18, 0x42, 0x13, 0x16, 0x0A, 0x15, 0x02, 0x0B, 0x1C, 0x1E, 0x0E, 0x08, 0x60, 0x64, 0x0D,
            0x09, 0x51, 0x25, 0x1A, 0x18, 0x16, 0x19, 0x1A, 0x58, 0x10, 0x14, 0x5B, 0x08, 0x15, 0x1B, 0x5F,
            0xD5, 0xD2, 0xAE, 0xA3, 0xC1, 0xF0, 0xF4, 0xE8, 0xF8, 0xEC, 0xA6, 0xAB, 0xCD, 0xF8, 0xFD, 0xFB,
            0xE2, 0xF0, 0xFE, 0xFA, 0xF5, 0xB5, 0xF7, 0xF9, 0xFC, 0xB9, 0xF5, 0xEF, 0xF4, 0xF8, 0xEC, 0xBF,
            0xC3, 0xCE, 0xD7, 0xCD, 0xD0, 0xD7, 0xCF, 0xC2, 0xDB, 0xA4, 0xA0, 0xB0, 0xAF, 0xBE, 0x98, 0xE2,
            0xC2, 0x91, 0xE5, 0xDC, 0xDA, 0xD2, 0x96, 0xC4, 0x98, 0xF8, 0xC9, 0xD2, 0xDD, 0xD3, 0x9E, 0xDE,
            0xAE, 0xA5, 0xE2, 0x8C, 0xB6, 0xAC, 0xA3, 0xA9, 0xBC, 0xA8, 0xA6, 0xEB, 0x8B, 0xBF, 0xA1, 0xAC,
            0xB5, 0xA3, 0xBB, 0xB6, 0xA7, 0xD8, 0xDC, 0x9A, 0xAA, 0xF9, 0x82, 0xFB, 0x9D, 0xB9, 0xAB, 0xB3,
            0x94, 0xC1, 0xA0, 0x8C, 0x8B, 0x8E, 0x95, 0x8F, 0x87, 0x99, 0xE7, 0xE1, 0xA3, 0x83, 0x8B, 0xCF,
            0xA3, 0x85, 0x9D, 0x83, 0xD4, 0xB7, 0x83, 0x84, 0x91, 0x97, 0x9F, 0x88, 0x8F, 0xDD, 0xAD, 0x90
        };
        /// <summary>
        /// Command and point-type codes; LoadCSDFile writes NORMAL, COLORCHANGE or TRIM into each
        /// StichPoint.pointType.
        /// </summary>
        private const int CMD = 2;
        private const int COLORCHANGE = 2;
        private const int NEEDLEUP = 9;
        private const int NORMAL = 1;
        private const int YPOS = 0;
        private const int XPOS = 1;
        private const int TRIM = 10;
        /// <summary>
        /// Lengths of the subtraction and XOR mask tables that DecodeCsdByte builds; a mask index
        /// is reduced modulo each length, so the two tables repeat on different periods.
        /// </summary>
        private const int CsdSubMaskSize = 479;
        private const int CsdXorMaskSize = 501;

        /// <summary>
        /// Appends decoded stitches to stichPoints and one colour per section to sections. The
        /// first section colour is added before the file is opened. A read past the end throws, and
        /// the catch passes the exception on to the caller.
        /// </summary>
        public static void LoadCSDFile(string filePath, ref List<StichPoint> stichPoints, ref List<Color> sections)
        {
            // Running absolute position; each record adds a signed delta, and the sum is truncated
            // to int for each point.
            float posX = 0.0f;
            float posY = 0.0f;
            // colorCount drives the palette index and starts at 1, so the first section uses
            // palette entry 1; colorIndex is the section number stored on each point, starting at
            // 0 for the first colour added below.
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
                    // ReadBytes returns fewer than 8 bytes on a shorter file, and indexing past
                    // its end then throws.
                    byte[] signature = binaryReader.ReadBytes(8);
                    // Type 1 is chosen only when byte 0 differs from 124 and byte 2 differs from
                    // 195; if either matches, type 0 is used with seed 12, while type 1 seeds from
                    // byte 0.
                    if (signature[0] != 124 && signature[2] != 195)
                        encryptionType = 1;
                    if (encryptionType == 0)
                        seed = 12;
                    else
                        seed = signature[0];
                    // Positions the stream right after the signature so the header bytes below are
                    // decoded with the offsets they sit at.
                    fileStream.Seek(8L, SeekOrigin.Begin);
                    // Skips 48 bytes read in groups of three, then two more, leaving the stream at
                    // offset 58.
                    for (int i = 0; i < 16; ++i)
                    {
                        binaryReader.ReadByte();
                        binaryReader.ReadByte();
                        binaryReader.ReadByte();
                    }
                    binaryReader.ReadByte();
                    binaryReader.ReadByte();
                    // Decodes the bytes at offsets 58 to 71; Position is read after ReadByte, so
                    // it is one past the byte, which DecodeCsdByte corrects.
                    for (int i = 0; i < 14; ++i)
                    {
                        byte rawByte = binaryReader.ReadByte();
                        header[i] = DecodeCsdByte(fileStream.Position, rawByte, encryptionType, seed);
                    }
                    int stitchCount = 0;
                    // Each pass consumes one three-byte record; a trailing partial record makes
                    // ReadByte throw EndOfStreamException, which the catch rethrows.
                    while (binaryReader.BaseStream.Position < binaryReader.BaseStream.Length)
                    {
                        ++recordCount;
                        // Stops after 800000 records, so the lists never grow beyond that many
                        // points from one file.
                        if (recordCount > 800000)
                        {
                            break;
                        }
                        byte command = 0;
                        byte yByte = 0;
                        byte xByte = 0;
                        // Bytes are decoded in command, Y, X order, each keyed by its own offset;
                        // reordering the reads would change both the bytes and their keys.
                        byte rawCommand = binaryReader.ReadByte();
                        command = DecodeCsdByte(binaryReader.BaseStream.Position, rawCommand, encryptionType, seed);
                        byte rawY = binaryReader.ReadByte();
                        yByte = DecodeCsdByte(binaryReader.BaseStream.Position, rawY, encryptionType, seed);
                        byte rawX = binaryReader.ReadByte();
                        xByte = DecodeCsdByte(binaryReader.BaseStream.Position, rawX, encryptionType, seed);
                        // These decoded commands end the design; the terminating record adds no
                        // point.
                        if (command == 248 || command == 135 || command == 145)
                            break;
                        // Bit 0x20 negates the X delta and bit 0x40 the Y delta; the deltas
                        // themselves are the raw bytes read as signed values.
                        byte negateX = (byte)((command & 32) > 0 ? 1 : 0);
                        byte negateY = (byte)((command & 64) > 0 ? 1 : 0);
                        byte pointType;
                        // With none of the low five bits set the record is an ordinary stitch.
                        if ((command & 31) == 0)
                        {
                            pointType = NORMAL;
                        }
                        else
                        {
                            // Bits 0x04 or 0x08 mark a colour change only after at least one point
                            // exists; on the first record the same bits fall through to TRIM.
                            // Example: command 0x04 as record 1 gives TRIM, as record 5 gives
                            // COLORCHANGE and a new section.
                            if ((command & 12) > 0 && stitchCount > 0)
                            {
                                pointType = COLORCHANGE;
                                ++colorCount;
                                // colorCount % 39 cycles through palette entries 0 to 38: the
                                // second section uses entry 2, the 39th entry 0, the 40th entry 1.
                                // The colour-change point itself already carries the new colour.
                                color = MakeRandomColor(colorCount % 39);
                                sections.Add(color);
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
                        // The cast reads the byte as two's complement, so 0x85 becomes -123; with
                        // the negate bit, 0x05 becomes -5. Negating -128 wraps back to -128 in
                        // unchecked arithmetic.
                        deltaX = (sbyte)xByte;
                        deltaY = (sbyte)yByte;
                        if (negateX != 0)
                            deltaX = (sbyte)-deltaX;
                        if (negateY != 0)
                            deltaY = (sbyte)-deltaY;
                        posX += deltaX;
                        posY += deltaY;
                        // colorMapIndex counts colour changes from 0, so it matches the position
                        // among the sections this call added.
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
                    throw;
                }
                finally
                {
                    // Disposing the reader also closes the underlying stream, making the second
                    // Dispose a no-op.
                    binaryReader?.Dispose();
                    fileStream?.Dispose();
                }
            }
        }

        /// <summary>
        /// Maps one encoded byte to its plain value from its file offset: it builds two
        /// pseudo-random mask tables from the seed, derives a mask index from the offset (directly
        /// for type 0, through _decryptArray for type 1), then XORs and subtracts the masks at that
        /// index. fileOffset must be the stream position just after the byte was read. The masks
        /// are rebuilt on every call, so the result depends only on the four arguments.
        /// </summary>
        public static byte DecodeCsdByte(long fileOffset, byte encoded, int type, int seed)
        {
            sbyte[] subMask = new sbyte[CsdSubMaskSize];
            sbyte[] xorMask = new sbyte[CsdXorMaskSize];
            for (int index = 0; index < CsdSubMaskSize; ++index)
            {
                // One linear congruential step in wrapping int arithmetic; bits 16 to 23 of the
                // state become one mask value, stored as sbyte so values from 128 up read as
                // negative, which leaves the low 8 bits of the final result unchanged.
                seed *= 1103515245;
                seed += 12345;
                subMask[index] = (sbyte)(seed >> 16 & byte.MaxValue);
            }
            // The XOR masks continue the same sequence after the 479 subtraction masks, so both
            // tables depend on the order of these loops.
            for (int index = 0; index < CsdXorMaskSize; ++index)
            {
                seed *= 1103515245;
                seed += 12345;
                xorMask[index] = (sbyte)(seed >> 16 & byte.MaxValue);
            }
            int maskIndex = 0;
            // Turns the position after the byte into the byte's own offset: a byte at offset 72
            // arrives as 73.
            --fileOffset;
            if (type != 0)
            {
                // Splits the offset into its 256-byte block start (low eight bits cleared) and the
                // low byte; offset 0x201 gives blockBase 0x200 and low 1.
                int blockBase = (int)(fileOffset & 4294967040L);
                int low = (int)(fileOffset & byte.MaxValue);
                // Blocks starting 512 above a multiple of 768 move their first byte back one
                // block, and blocks starting 256 above move their first two; offset 0x200 uses
                // blockBase 256, offset 0x101 uses 0.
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
                // The table entry for the low byte supplies the low bits and blockBase the higher
                // ones.
                maskIndex = _decryptArray[low] | blockBase;
            }
            else
                maskIndex = (int)fileOffset;
            // The result keeps the low 8 bits of (encoded XOR x) minus s. For example, encoded 0x10, x
            // 0x05 and s 0x03 give 0x12.
            return (byte)((encoded ^ xorMask[maskIndex % CsdXorMaskSize]) - subMask[maskIndex % CsdSubMaskSize]);
        }

        /// <summary>
        /// Returns entry index of a fixed 40-colour list, so the same index always gives the same
        /// colour; indices outside 0 to 39 throw ArgumentOutOfRangeException. The list is rebuilt
        /// on every call.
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
