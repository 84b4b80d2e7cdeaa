/*
 * Reads a stitch file whose header gives the start of the stitch data and a stitch count. From
 * that start it decodes two-byte records as signed x and y offsets, summed into a running
 * position. A record whose first byte is 0x80 is a command. If bit 0 of its second byte is set, it
 * starts a new color section; 0x02 or 0x04 marks a needle-up, and in both cases the next two bytes
 * hold the offset, while 0x10 ends the data. Each color change appends one palette color from
 * MakeRandomColor to the caller's sections list. Every point carries that color and the zero-based
 * count of changes so far.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Maui.Graphics;
using Color = Microsoft.Maui.Graphics.Color;
using BelvoFen.Classes.Drawing;

namespace BelvoFen.Classes.Import
{
    public class JEFImport
    {
        /// <summary>
        /// Point type codes stored on each StichPoint: NORMAL 1, COLORCHANGE 2, NEEDLEUP 9.
        /// </summary>
        private const int CMD = 2;
        private const int COLORCHANGE = 2;
        private const int NEEDLEUP = 9;
        private const int NORMAL = 1;

        private const int YPOS = 0;
        private const int XPOS = 1;

        /// <summary>
        /// Appends to the caller's lists and adds nothing for a missing path. Reading past the end
        /// of the file throws EndOfStreamException. The catch rethrows it, and it reaches the
        /// caller after the finally block disposes the reader and stream; points already appended
        /// stay.
        /// </summary>
        public static void LoadJEFFile(string filePath, ref List<StichPoint> stichPoints, ref List<Color> sections)
        {
            int stitchType = 0;
            float x = 0;
            float y = 0;

            int currentIndex = 1;
            int sectionIndex = 0;

            if (File.Exists(filePath))
            {
                FileStream fs = null;
                BinaryReader sr = null;

                try
                {
                    Color section = MakeRandomColor(currentIndex);
                    sections.Add(section);

                    fs = File.OpenRead(filePath);
                    FileInfo fi = new FileInfo(filePath);
                    sr = new BinaryReader(fs);
                    // offset is where the stitch records begin, and the reader seeks there once
                    // the header is read. The values in between are read in order so the reader
                    // reaches stitch_length, which bounds the loop.
                    int offset = sr.ReadInt32();
                    int sach1 = sr.ReadInt32();

                    byte[] sgaA1 = sr.ReadBytes(8);
                    sbyte[] sga1 = new sbyte[sgaA1.Length];
                    for (int i = 0; i < sgaA1.Length; i++)
                    {
                        sga1[i] = (sbyte)sgaA1[i];
                    }

                    byte[] sgaA2 = sr.ReadBytes(8);
                    sbyte[] sga2 = new sbyte[sgaA2.Length];
                    for (int i = 0; i < sgaA2.Length; i++)
                    {
                        sga2[i] = (sbyte)sgaA2[i];
                    }

                    int n_jumps = sr.ReadInt32();

                    int stitch_length = sr.ReadInt32();
                    int n_colors = sr.ReadInt32();

                    fs.Seek((long)offset, SeekOrigin.Begin);

                    sbyte b1 = 0x00;
                    sbyte b2 = 0x00;
                    // Runs for at most stitch_length + 100 records, for example 500 for a count of
                    // 400, unless the 0x80 0x10 end record comes first. A command record and its
                    // offset pair count as one iteration.
                    for (int k = 0; k < stitch_length + 100; k++)
                    {
                        stitchType = NORMAL;

                        byte c1 = sr.ReadByte();
                        byte c2 = sr.ReadByte();

                        if (c1 == 0x80)
                        {
                            // Bit 0 marks a color change. The section is added before the point,
                            // which takes its offset from the next pair.
                            if ((c2 & 0x01) != 0)
                            {
                                c1 = sr.ReadByte();
                                c2 = sr.ReadByte();
                                stitchType = COLORCHANGE;
                                currentIndex++;

                                //makes sure that if currentIndex gets too big it doesn't error
                                section = MakeRandomColor(currentIndex % 39);
                                sections.Add(section);
                                sectionIndex++;
                            }
                            else if (c2 == 0x02 || c2 == 0x04)
                            {
                                c1 = sr.ReadByte();
                                c2 = sr.ReadByte();
                                stitchType = NEEDLEUP;
                            }
                            else if (c2 == 0x10)
                            {
                                // The end record stops the loop without adding a point.
                                break;
                            }
                        }

                        // Any other pair starting with 0x80 falls through and is used as an
                        // offset, with 0x80 giving -128. The sbyte cast gives two's complement:
                        // 0x0A is 10 and 0xF6 is -10.
                        b1 = (sbyte)c1;
                        b2 = (sbyte)c2;

                        x = x + b1;
                        y = y + b2;

                        StichPoint stchPoint = new StichPoint();
                        stchPoint.pointType = stitchType;
                        stchPoint.x = (int)x;
                        stchPoint.y = (int)y;
                        stchPoint.pointColor = section;
                        stchPoint.colorMapIndex = sectionIndex;
                        stichPoints.Add(stchPoint);
                    }
                }
                catch (Exception e)
                {
                    throw;
                }
                finally
                {
                    if (sr != null)
                    {
                        sr.Dispose();
                    }
                    if (fs != null)
                    {
                        fs.Dispose();
                    }
                }
            }
        }
        /// <summary>
        /// Returns the entry at index from a fixed 40-color table that is rebuilt on every call. An
        /// index outside 0 to 39 throws IndexOutOfRangeException; callers pass 1 or currentIndex %
        /// 39.
        /// </summary>
        public static Color MakeRandomColor(int index)
        {
            Color[] colorArray = new Color[40]
            {
                 Color.FromRgb(255, 0, 0),   // Bright Red
                 Color.FromRgb(0, 255, 0),   // Bright Green
                 Color.FromRgb(0, 0, 255),   // Bright Blue
                 Color.FromRgb(255, 255, 0), // Bright Yellow
                 Color.FromRgb(255, 0, 255), // Bright Magenta
                 Color.FromRgb(0, 255, 255), // Bright Cyan
                 Color.FromRgb(255, 128, 0), // Bright Orange
                 Color.FromRgb(128, 0, 255), // Bright Violet
                 Color.FromRgb(255, 204, 0), // Bright Gold
                 Color.FromRgb(204, 0, 255), // Bright Purple
                 Color.FromRgb(255, 0, 204), // Bright Pink
                 Color.FromRgb(0, 255, 128), // Bright Spring Green
                 Color.FromRgb(0, 128, 255), // Bright Azure
                 Color.FromRgb(255, 76, 0),  // Bright Vermilion
                 Color.FromRgb(255, 0, 76),  // Bright Crimson
                 Color.FromRgb(0, 179, 255), // Bright Cerulean
                 Color.FromRgb(179, 255, 0), // Bright Chartreuse
                 Color.FromRgb(255, 153, 153), // Light Red
                 Color.FromRgb(153, 255, 153), // Light Green
                 Color.FromRgb(153, 153, 255), // Light Blue
                 Color.FromRgb(255, 102, 204), // Light Pink
                 Color.FromRgb(204, 255, 102), // Light Yellow
                 Color.FromRgb(102, 204, 255), // Light Sky Blue
                 Color.FromRgb(255, 51, 127), // Vivid Pink
                 Color.FromRgb(127, 255, 51), // Vivid Lime
                 Color.FromRgb(51, 127, 255), // Vivid Blue
                 Color.FromRgb(255, 25, 179), // Electric Pink
                 Color.FromRgb(179, 255, 25), // Electric Lime
                 Color.FromRgb(25, 179, 255), // Electric Blue
                 Color.FromRgb(230, 230, 0), // Medium Yellow
                 Color.FromRgb(0, 230, 230), // Medium Cyan
                 Color.FromRgb(230, 0, 230), // Medium Magenta
                 Color.FromRgb(230, 153, 0), // Medium Gold
                 Color.FromRgb(0, 153, 230), // Medium Azure
                 Color.FromRgb(230, 0, 153), // Medium Hot Pink
                 Color.FromRgb(153, 230, 0), // Medium Spring Green
                 Color.FromRgb(0, 230, 153), // Medium Teal
                 Color.FromRgb(230, 102, 102), // Deep Red
                 Color.FromRgb(102, 230, 102), // Deep Green
                 Color.FromRgb(102, 102, 230), // Deep Blue
            };

            return colorArray[index];
        }
    }
}
