/*
 * Reads a binary embroidery file into absolute stitch points and a list of section colors.
 * LoadXXXFile seeks past a fixed header, then decodes records of two bytes, or five for long
 * moves, into signed X and Y deltas. It adds the deltas to running totals and appends one
 * StichPoint per record. A color-change command starts a new section with a color from
 * MakeRandomColor and raises colorMapIndex, so each point's colorMapIndex selects its own entry in
 * sections.
 */
using BelvoFen.Classes.Drawing;
using System;
using System.Collections.Generic;
using System.IO;
using static System.Collections.Specialized.BitVector32;
using Microsoft.Maui.Graphics;

namespace BelvoFen.Classes.Import
{
    public class XXXImport
    {
        /// <summary>
        /// Point type codes stored on each StichPoint; the loader assigns NORMAL, NEEDLEUP and
        /// COLORCHANGE.
        /// </summary>
        const int CMD = 2;
        const int COLORCHANGE = 2;
        const int NEEDLEUP = 9;
        const int NORMAL = 1;
        const int YPOS = 0;
        const int XPOS = 1;
        const int TRIM = 10;

        /// <summary>
        /// Appends to the caller's lists without clearing them; a missing file adds nothing and
        /// throws nothing. Reading stops at the end of the file, at the absolute position given by
        /// the Int32 at offset 252, or after 500000 records, whichever comes first. Coordinates are
        /// cumulative: deltas of (3, -2) and then (4, 1) give the points (3, -2) and (7, -1).
        /// </summary>
        public static void LoadXXXFile(string filePath, ref List<StichPoint> stichPoints, ref List<Color> sections)
        {
            int pointType = 0;
            float elapsedX = 0;
            float elapsedY = 0;
            int colorIndex = 1;
            int colorMapIndex = 0;
            if (File.Exists(filePath))
            {
                FileStream fs = null;
                BinaryReader br = null;
                try
                {
                    // The first section is added before any record, so points ahead of the first
                    // color change use colorMapIndex 0, and sections always has colorMapIndex + 1
                    // entries.
                    Color newSection = MakeRandomColor(colorIndex);
                    sections.Add(newSection);

                    fs = File.OpenRead(filePath);
                    FileInfo fi = new FileInfo(filePath);
                    br = new BinaryReader(fs);

                    byte byte1 = 0;
                    byte byte2 = 0;
                    int x = 0;
                    int y = 0;
                    Int32 DataLength = 0;
                    sbyte commandByte = 0;

                    fs.Seek(39, SeekOrigin.Begin);
                    Int32 NumberOfPoints = br.ReadInt16();
                    fs.Seek(252, SeekOrigin.Begin);
                    DataLength = br.ReadInt32();
                    fs.Seek(256, SeekOrigin.Begin);
                    int guard = 0;
                    for (int i = 0; fs.Position < fs.Length && fs.Position < DataLength; i++)
                    {
                        ++guard;
                        if (guard > 500000)
                        {
                            break;
                        }
                        
                        pointType = NORMAL;
                        // Only a color change sets commandByte, so the record right after one is
                        // marked NEEDLEUP.
                        if (commandByte != 0)
                        {
                            pointType = NEEDLEUP;
                        }
                        commandByte = 0;
                        byte1 = br.ReadByte();
                        byte2 = br.ReadByte();
                        // Long move: byte2 and the next byte form a little-endian 16-bit X, which
                        // is cast to short for its sign, and a 16-bit Y follows. Example: byte2
                        // 0x10 and a third byte of 0xFF give 0xFF10, which is -240 as a short.
                        if (byte1 == 126 || byte1 == 125)
                        {
                            // 3 byte jump
                            byte thirdByte = br.ReadByte();
                            x = byte2 + (thirdByte << 8);
                            x = (short)x;
                            y = br.ReadInt16();
                            pointType = NEEDLEUP;
                        }
                        else if (byte1 == 127)
                        {
                            // commands
                            bool colorChanged = false;
                            switch (byte2)
                            {
                                case 23: /* END */
                                case 70:
                                    break;

                                default:
                                    // Command values of 8 and above count as color changes. byte1
                                    // and byte2 are zeroed, so the record decodes to a zero move
                                    // and the COLORCHANGE point lands where the last stitch ended.
                                    if (byte2 >= 8)
                                    {
                                        byte1 = 0;
                                        byte2 = 0;
                                        commandByte = 1;
                                        pointType = COLORCHANGE;

                                        ++colorIndex;

                                        // The modulo keeps the index within 0 to 38 of
                                        // MakeRandomColor's 40-entry table, so colors repeat
                                        // instead of running past its end.
                                        newSection = MakeRandomColor(colorIndex % 39);
                                        sections.Add(newSection);
                                        ++colorMapIndex;

                                        colorChanged = true;
                                    }
                                    break;

                            }
                            // Every other command, including 23 and 70, is skipped and adds no
                            // point. The exception is 1, which reads the next two bytes as a
                            // needle-up move.
                            if (!colorChanged)
                            {
                                if (byte2 != 1)  /* NOOP */
                                {
                                    continue;
                                }
                                else
                                {
                                    pointType = NEEDLEUP;
                                    byte1 = br.ReadByte();
                                    byte2 = br.ReadByte();
                                }
                            }

                            x = xxxDecodeByte(byte1);
                            y = xxxDecodeByte(byte2);
                        }
                        else
                        {
                            x = xxxDecodeByte(byte1);
                            y = xxxDecodeByte(byte2);
                        }

                        // The running sums stay float, and each stored coordinate is truncated to
                        // int.
                        elapsedX += x;
                        elapsedY += y;
                        StichPoint newPoint = new StichPoint();

                        newPoint.pointType = pointType;
                        newPoint.x = (int)elapsedX;
                        newPoint.y = (int)elapsedY;
                        newPoint.pointColor = newSection;
                        newPoint.colorMapIndex = colorMapIndex;
                        stichPoints.Add(newPoint);
                    }
                }
                catch (Exception)
                {
                    throw;
                }
                finally
                {
                    // Disposal runs whether reading succeeds or throws, and the reader is closed
                    // before the stream.
                    if (br != null)
                    {
                        br.Dispose();
                    }

                    if (fs != null)
                    {
                        fs.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// Returns the byte reinterpreted as a signed value in -128..127. For 128 and above, ~b
        /// equals -b - 1, so -~b - 1 equals b, and the sbyte cast wraps it. Example: 255 gives -1
        /// and 200 gives -56.
        /// </summary>
        public static sbyte xxxDecodeByte(byte inputByte)
        {
            if (inputByte >= 128)
            {
                return (sbyte)(-~inputByte - 1);
            }
            else
            {
                return (sbyte)inputByte;
            }
        }

        /// <summary>
        /// Picks deterministically: the same index always yields the same color from a fixed
        /// 40-entry table, and an index outside 0 to 39 throws IndexOutOfRangeException.
        /// </summary>
        public static Color MakeRandomColor(int index)
        {
            // Define a list of predefined colors
            Color[] predefinedColors = new Color[]
            {
                Color.FromRgb(255, 0, 0), Color.FromRgb(0, 255, 0), Color.FromRgb(0, 0, 255), Color.FromRgb(255, 255, 0), Color.FromRgb(255, 0, 255), Color.FromRgb(0, 255, 255), Color.FromRgb(255, 128, 0), Color.FromRgb(128, 0, 255), Color.FromRgb(255, 204, 0), Color.FromRgb(204, 0, 255), Color.FromRgb(255, 0, 204), Color.FromRgb(0, 255, 128), Color.FromRgb(0, 128, 255), Color.FromRgb(255, 76, 0), Color.FromRgb(255, 0, 76), Color.FromRgb(0, 179, 255), Color.FromRgb(179, 255, 0), Color.FromRgb(255, 153, 153), Color.FromRgb(153, 255, 153), Color.FromRgb(153, 153, 255), Color.FromRgb(255, 102, 204), Color.FromRgb(204, 255, 102), Color.FromRgb(102, 204, 255), Color.FromRgb(255, 51, 127), Color.FromRgb(127, 255, 51), Color.FromRgb(51, 127, 255), Color.FromRgb(255, 25, 179), Color.FromRgb(179, 255, 25), Color.FromRgb(25, 179, 255), Color.FromRgb(230, 230, 0), Color.FromRgb(0, 230, 230), Color.FromRgb(230, 0, 230), Color.FromRgb(230, 153, 0), Color.FromRgb(0, 153, 230), Color.FromRgb(230, 0, 153), Color.FromRgb(153, 230, 0), Color.FromRgb(0, 230, 153), Color.FromRgb(230, 102, 102), Color.FromRgb(102, 230, 102), Color.FromRgb(102, 102, 230)
            };

            // Return the color at the specified index
            return predefinedColors[index];
        }
    }
}
