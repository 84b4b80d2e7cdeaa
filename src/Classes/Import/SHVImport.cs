/*
 * Loads a stitch file from disk into a caller-owned list of points and a list of section colors,
 * appending to both. LoadSHVFile skips a header of variable size, an image block and a color-entry
 * table, then reads two-byte records, each a signed move added to a running position. A first byte
 * of 128 starts a 16-bit jump, ends trim mode or is skipped. A zero-zero record after the first
 * starts a new section colored by MakeRandomColor, and shvDecode and shvDecodeShort turn raw bytes
 * into signed deltas.
 */
using Microsoft.Maui.Layouts;
using static System.Runtime.InteropServices.JavaScript.JSType;
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using System.Runtime.ExceptionServices;
using Microsoft.Maui.HotReload;
using BelvoFen.Classes.Drawing;



namespace BelvoFen.Classes.Import
{
    public class SHVImport
    {
        /// <summary>
        /// Codes stored in StichPoint.pointType: NORMAL 1, COLORCHANGE 2, NEEDLEUP 9, TRIM 10; CMD
        /// shares the value 2 with COLORCHANGE.
        /// </summary>
        private const int CMD = 2;
        private const int COLORCHANGE = 2;
        private const int NEEDLEUP = 9;
        private const int NORMAL = 1;
        private const int YPOS = 0;
        private const int XPOS = 1;
        private const int TRIM = 10;

        /// <summary>
        /// Returns with neither list touched when the path does not exist. The lists are appended
        /// to and never cleared, so colorMapIndex matches a color's position in sections only when
        /// sections starts empty. An open or read failure reaches the caller after finally disposes
        /// the reader and stream, and points added before it stay in the list.
        /// </summary>
        public static void LoadSHVFile(string filePath, ref List<StichPoint> stichPoints, ref List<Color> sections)
        {
            float xPos = 0f;
            float yPos = 0f;
            // colorCount picks the table entry and starts at 1, so the first section takes entry
            // 1; colorIndex counts color changes from 0 and is stored on each point.
            int colorCount = 1;
            int colorIndex = 0;
            if (File.Exists(filePath))
            {
                FileStream fileStream = null;
                BinaryReader binaryReader = null;
                try
                {
                    // Added before the file is opened, so a failed open still leaves one color in
                    // sections.
                    Color sectionColor = MakeRandomColor(colorCount);
                    sections.Add(sectionColor);
                    fileStream = File.OpenRead(filePath);
                    binaryReader = new BinaryReader(fileStream);
                    int stitchCount = 0;
                    sbyte trimMode = 0;
                    // Only the length of this text is used, as the offset where the header fields
                    // start; the file's bytes are never compared with it.
                    string header = "Embroidery disk created using software licensed from Viking Sewing Machines AB, Sweden";
                    byte skipLength = 0;
                    byte imageWidth = 0;
                    byte imageHeight = 0;
                    sbyte colorEntryCount = 0;
                    fileStream.Seek(header.Length, SeekOrigin.Begin);
                    // A length byte read from the file gives the number of bytes to skip next, so
                    // the header can vary in size.
                    skipLength = binaryReader.ReadByte();
                    fileStream.Seek(skipLength, SeekOrigin.Current);
                    imageWidth = binaryReader.ReadByte();
                    imageHeight = binaryReader.ReadByte();
                    binaryReader.ReadByte();
                    binaryReader.ReadByte();
                    binaryReader.ReadByte();
                    binaryReader.ReadByte();
                    // The block is height times width halved, with an odd height rounded up first:
                    // width 20 and height 7 skip (8 × 20) / 2 = 80 bytes, the same as height 8.
                    if (imageHeight % 2 == 1)
                    {
                        fileStream.Seek((imageHeight + 1) * imageWidth / 2, SeekOrigin.Current);
                    }
                    else
                    {
                        fileStream.Seek(imageHeight * imageWidth / 2, SeekOrigin.Current);
                    }
                    // Read as sbyte, so a byte above 127 turns negative and the entry loop runs
                    // zero times.
                    colorEntryCount = (sbyte)binaryReader.ReadByte();
                    // Eighteen bytes of fixed fields (2 + 1 + 4 + 4 × 2 + 3) are read only to
                    // advance the stream.
                    binaryReader.ReadUInt16();
                    binaryReader.ReadByte();
                    binaryReader.ReadInt32();
                    binaryReader.ReadInt16();
                    binaryReader.ReadInt16();
                    binaryReader.ReadInt16();
                    binaryReader.ReadInt16();
                    binaryReader.ReadByte();
                    binaryReader.ReadByte();
                    binaryReader.ReadByte();
                    // Each entry spans 2 + 2 + 1 + 9 = 14 skipped bytes, so three entries advance
                    // 42 bytes; none of it feeds the section colors.
                    for (int i = 0; i < colorEntryCount; i++)
                    {
                        binaryReader.ReadUInt16();
                        binaryReader.ReadUInt16();
                        binaryReader.ReadByte();
                        fileStream.Seek(9L, SeekOrigin.Current);
                    }
                    // Stitch decoding starts two bytes before the position reached after the
                    // table, so the first record overlaps those bytes.
                    fileStream.Seek(-2L, SeekOrigin.Current);
                    // stitchCount counts every two-byte record, including control records that add
                    // no point, and reading stops after 800000 even if bytes remain.
                    while (fileStream.Position < fileStream.Length)
                    {
                        stitchCount++;
                        if (stitchCount > 800000)
                        {
                            break;
                        }
                        byte inputByte = binaryReader.ReadByte();
                        byte inputByte2 = binaryReader.ReadByte();
                        // trimMode is set by a jump and cleared by the 128, 2 record, so ordinary
                        // moves between the two are stored as TRIM.
                        int inPointType = ((trimMode != 0) ? TRIM : NORMAL);
                        // Not a section change when it is the very first record. The record still
                        // falls through and adds a zero-length point tagged COLORCHANGE.
                        // colorCount % 39 cycles entries 0 to 38: colorCount 39 gives entry 0, and
                        // 40 gives entry 1.
                        if (inputByte == 0 && inputByte2 == 0 && stitchCount > 1)
                        {
                            inPointType = COLORCHANGE;
                            colorCount++;
                            sectionColor = MakeRandomColor(colorCount % 39);
                            sections.Add(sectionColor);
                            colorIndex++;
                        }

                        // Only second bytes 1, 2 and 3 are control codes; any other second byte
                        // falls through and decodes as an ordinary move, with 128 read as -128.
                        if (inputByte == 128)
                        {
                            switch (inputByte2)
                            {
                                case 3:
                                    continue;
                                case 2:
                                    trimMode = 0;
                                    continue;
                                // Four more bytes form two big-endian 16-bit offsets, X then Y:
                                // bytes 0xFF and 0xF6 give 0xFFF6, which shvDecodeShort turns into
                                // -10. The jump point itself is tagged TRIM and turns trimMode on.
                                case 1:
                                    {
                                        ushort jumpX = binaryReader.ReadByte();
                                        ushort lowX = binaryReader.ReadByte();
                                        jumpX = (ushort)((jumpX << 8) | lowX);
                                        ushort jumpY = binaryReader.ReadByte();
                                        ushort lowY = binaryReader.ReadByte();
                                        jumpY = (ushort)((jumpY << 8) | lowY);
                                        inPointType = TRIM;
                                        trimMode = 1;
                                        xPos += shvDecodeShort(jumpX);
                                        yPos += shvDecodeShort(jumpY);
                                        // y is stored negated while yPos stays unflipped, so a
                                        // decoded move of +5 in Y lowers the stored y by 5.
                                        StichPoint jumpPoint = new StichPoint
                                        {
                                            pointType = inPointType,
                                            x = (int)xPos,
                                            y = (int)(-1f * yPos),
                                            pointColor = sectionColor,
                                            colorMapIndex = colorIndex
                                        };
                                        stichPoints.Add(jumpPoint);
                                        continue;
                                    }
                            }
                        }
                        // One ordinary record moves between -128 and 127 units per axis; larger
                        // moves go through the 16-bit jump above.
                        sbyte deltaX = shvDecode(inputByte);
                        sbyte deltaY = shvDecode(inputByte2);
                        xPos += deltaX;
                        yPos += deltaY;
                        StichPoint stitchPoint = new StichPoint
                        {
                            pointType = inPointType,
                            x = (int)xPos,
                            y = (int)(-1f * yPos),
                            pointColor = sectionColor,
                            colorMapIndex = colorIndex
                        };
                        stichPoints.Add(stitchPoint);
                    }
                }
                catch (Exception)
                {
                    throw;
                }
                finally
                {
                    if (binaryReader != null)
                    {
                        binaryReader.Dispose();
                    }
                    if (fileStream != null)
                    {
                        fileStream.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// Reads the value as two's complement: up to 32767 it is returned as is, while 65534 gives
        /// -(~65534 + 1) = 65534, which the cast to short reads as -2.
        /// </summary>
        public static short shvDecodeShort(ushort inputByte)
        {
            if (inputByte > 32768)
            {
                return (short)(-(~inputByte + 1));
            }
            return (short)inputByte;
        }

        /// <summary>
        /// Same reading for one byte: 5 stays 5, 254 gives -(~254 + 1) = 254, which the cast to
        /// sbyte reads as -2, and 128 becomes -128.
        /// </summary>
        public static sbyte shvDecode(byte inputByte)
        {
            if (inputByte >= 128)
            {
                return (sbyte)(-(~inputByte + 1));
            }
            return (sbyte)inputByte;
        }

        /// <summary>
        /// Returns one entry of a fixed 40-entry table rebuilt on every call; nothing here is
        /// random. An index outside 0 to 39 throws IndexOutOfRangeException; LoadSHVFile passes
        /// only 1 or colorCount % 39.
        /// </summary>
        public static Color MakeRandomColor(int index)
        {
            return new Color[]
            {
            Microsoft.Maui.Graphics.Color.FromRgb(255, 0, 0),     // SectionColor 0 (Red)
            Microsoft.Maui.Graphics.Color.FromRgb(0, 255, 0),     // SectionColor 1 (Green)
            Microsoft.Maui.Graphics.Color.FromRgb(0, 0, 255),     // SectionColor 2 (Blue)
            Microsoft.Maui.Graphics.Color.FromRgb(255, 255, 0),   // SectionColor 3 (Yellow)
            Microsoft.Maui.Graphics.Color.FromRgb(255, 0, 255),   // SectionColor 4 (Magenta)
            Microsoft.Maui.Graphics.Color.FromRgb(0, 255, 255),   // SectionColor 5 (Cyan)
            Microsoft.Maui.Graphics.Color.FromRgb(255, 128, 0),   // SectionColor 6 (Orange)
            Microsoft.Maui.Graphics.Color.FromRgb(128, 0, 255),   // SectionColor 7 (Purple)
            Microsoft.Maui.Graphics.Color.FromRgb(255, 204, 0),   // SectionColor 8 (Gold)
            Microsoft.Maui.Graphics.Color.FromRgb(204, 0, 255),   // SectionColor 9 (Fuchsia)
            Microsoft.Maui.Graphics.Color.FromRgb(255, 0, 204),   // SectionColor 10 (Rose)
            Microsoft.Maui.Graphics.Color.FromRgb(0, 255, 128),   // SectionColor 11 (Spring Green)
            Microsoft.Maui.Graphics.Color.FromRgb(0, 128, 255),   // SectionColor 12 (Azure)
            Microsoft.Maui.Graphics.Color.FromRgb(255, 76, 0),    // SectionColor 13 (Vermilion)
            Microsoft.Maui.Graphics.Color.FromRgb(255, 0, 76),    // SectionColor 14 (Crimson)
            Microsoft.Maui.Graphics.Color.FromRgb(0, 179, 255),   // SectionColor 15 (Sky Blue)
            Microsoft.Maui.Graphics.Color.FromRgb(179, 255, 0),   // SectionColor 16 (Chartreuse)
            Microsoft.Maui.Graphics.Color.FromRgb(255, 153, 153), // SectionColor 17 (Salmon)
            Microsoft.Maui.Graphics.Color.FromRgb(153, 255, 153), // SectionColor 18 (Light Green)
            Microsoft.Maui.Graphics.Color.FromRgb(153, 153, 255), // SectionColor 19 (Light Blue)
            Microsoft.Maui.Graphics.Color.FromRgb(255, 102, 204), // SectionColor 20 (Pink)
            Microsoft.Maui.Graphics.Color.FromRgb(204, 255, 102), // SectionColor 21 (Lime)
            Microsoft.Maui.Graphics.Color.FromRgb(102, 204, 255), // SectionColor 22 (Baby Blue)
            Microsoft.Maui.Graphics.Color.FromRgb(255, 51, 127),  // SectionColor 23 (Deep Pink)
            Microsoft.Maui.Graphics.Color.FromRgb(127, 255, 51),  // SectionColor 24 (Lawn Green)
            Microsoft.Maui.Graphics.Color.FromRgb(51, 127, 255),  // SectionColor 25 (Dodger Blue)
            Microsoft.Maui.Graphics.Color.FromRgb(255, 25, 179),  // SectionColor 26 (Hot Pink)
            Microsoft.Maui.Graphics.Color.FromRgb(179, 255, 25),  // SectionColor 27 (Yellow Green)
            Microsoft.Maui.Graphics.Color.FromRgb(25, 179, 255),  // SectionColor 28 (Sky Blue)
            Microsoft.Maui.Graphics.Color.FromRgb(230, 230, 0),   // SectionColor 29 (Yellow)
            Microsoft.Maui.Graphics.Color.FromRgb(0, 230, 230),   // SectionColor 30 (Aqua)
            Microsoft.Maui.Graphics.Color.FromRgb(230, 0, 230),   // SectionColor 31 (Magenta)
            Microsoft.Maui.Graphics.Color.FromRgb(230, 153, 0),   // SectionColor 32 (Orange)
            Microsoft.Maui.Graphics.Color.FromRgb(0, 153, 230),   // SectionColor 33 (Blue)
            Microsoft.Maui.Graphics.Color.FromRgb(230, 0, 153),   // SectionColor 34 (Deep Pink)
            Microsoft.Maui.Graphics.Color.FromRgb(153, 230, 0),   // SectionColor 35 (Yellow Green)
            Microsoft.Maui.Graphics.Color.FromRgb(0, 230, 153),   // SectionColor 36 (Medium Aquamarine)
            Microsoft.Maui.Graphics.Color.FromRgb(230, 102, 102), // SectionColor 37 (Light Coral)
            Microsoft.Maui.Graphics.Color.FromRgb(102, 230, 102), // SectionColor 38 (Pale Green)
            Microsoft.Maui.Graphics.Color.FromRgb(102, 102, 230)  // SectionColor 39 (Periwinkle)
            }[index];
        }
    }
}
