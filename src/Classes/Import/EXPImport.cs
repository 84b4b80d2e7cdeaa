/*
 * Reads a stitch file as a stream of two-byte records and appends one StichPoint per record to the
 * caller's list. Each point's x and y are running sums of signed byte offsets. A record whose
 * first byte is 0x80 is a command, and its second byte decides the case: a new color section, a
 * needle-up or normal move, or a discarded move, each taking its offset from the following two
 * bytes. Each color change appends one palette color from MakeRandomColor to the caller's sections
 * list. Every point carries that color and the zero-based count of changes seen so far.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Maui.Graphics;
using Color = Microsoft.Maui.Graphics.Color;
using BelvoFen.Classes.Drawing;

namespace BelvoFen.Classes.Import
{
    public class EXPImport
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
        /// Appends to both lists rather than replacing them, and adds nothing when the path does
        /// not exist. A file that ends inside a record makes ReadByte throw EndOfStreamException.
        /// The catch rethrows it, and it reaches the caller once the finally block has disposed the
        /// reader and stream; points added before that stay in the list.
        /// </summary>
        public static void LoadEXPFile(string filePath, ref List<StichPoint> stichPoints, ref List<Color> sections)
        {
            int stitchType = 0;
            float x = 0;
            float y = 0;

            // currentIndex picks the palette entry and starts at entry 1. sectionIndex counts
            // color changes from 0 and is stored as colorMapIndex on each point.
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

                    int count = 0;
                    int n = 0;

                    byte b1 = 0x00;
                    byte b2 = 0x00;

                    sbyte sb1 = 0x00;
                    sbyte sb2 = 0x00;

                    n = 0;
                    while (sr.BaseStream.Position < sr.BaseStream.Length)
                    {
                        // Because the check comes before the increment, at most 800,001 records
                        // are read.
                        if (count > 800000) //just a backup in case we get a file that is missing the close tag
                        {
                            break;
                        }

                        count++;
                        // Every record starts as a normal stitch; only the command branches below
                        // change it.
                        stitchType = NORMAL;

                        b1 = sr.ReadByte();
                        b2 = sr.ReadByte();

                        if (b1 == 0x80)
                        {
                            // Bit 0 set means a color change. The section is added before the
                            // point is built, so the point already takes the new color; its offset
                            // comes from the next pair.
                            if ((b2 & 0x01) != 0)
                            {
                                b1 = sr.ReadByte();
                                b2 = sr.ReadByte();
                                stitchType = COLORCHANGE;
                                currentIndex++;

                                //makes sure that if currentIndex gets too big it doesn't error
                                section = MakeRandomColor(currentIndex % 39);
                                sections.Add(section);
                                sectionIndex++;
                            }
                            else if (b2 == 0x02 || b2 == 0x04 || b2 == 0x06)
                            {
                                stitchType = NEEDLEUP;

                                if (b2 == 0x02)
                                {
                                    stitchType = NORMAL;
                                }

                                b1 = sr.ReadByte();
                                b2 = sr.ReadByte();
                            }
                            else if (b2 == 0x80)
                            {
                                // The pair after 0x80 0x80 is consumed but zeroed, so the point
                                // repeats the current position as a needle-up.
                                b1 = sr.ReadByte();
                                b2 = sr.ReadByte();

                                b1 = 0x00;
                                b2 = 0x00;

                                stitchType = NEEDLEUP;
                            }
                        }

                        // Any other pair starting with 0x80 falls through here as a plain offset.
                        // The first byte moves x and the second y: 0x0A 0xF6 adds 10 to x and -10
                        // to y.
                        sb1 = expDecode(b1);
                        sb2 = expDecode(b2);

                        x = x + sb1;
                        y = y + sb2;

                        StichPoint stchPoint = new StichPoint();
                        stchPoint.pointType = stitchType;
                        stchPoint.x = (int)x;
                        stchPoint.y = (int)y;
                        stchPoint.pointColor = section;
                        stchPoint.colorMapIndex = sectionIndex;
                        stichPoints.Add(stchPoint);

                        n = n + 1;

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
        /// Gives a byte's two's-complement signed value. Bytes up to 0x80 are cast directly, so
        /// 0x05 gives 5 and 0x80 gives -128. Above that, ~ works on the int-promoted byte: for
        /// 0xFB, ~0xFB is -252, plus 1 is -251, negated is 251, and the unchecked sbyte cast makes
        /// that -5.
        /// </summary>
        public static sbyte expDecode(byte inputByte)
        {
            if (inputByte <= 0x80)
            {
                return (sbyte)inputByte;
            }

            return (sbyte)(-(~inputByte + 1));
        }

        /// <summary>
        /// Returns the entry at index from a fixed 40-color table that is rebuilt on every call, so
        /// the same index always yields the same color. An index outside 0 to 39 throws
        /// IndexOutOfRangeException; callers pass currentIndex % 39, which stays within 0 to 38.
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
