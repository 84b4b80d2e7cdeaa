/*
 * Loads a stitch file into caller-owned point and color lists, appending to both. After a fixed
 * 256-byte header, LoadU01File reads three-byte records of flag byte, Y byte and X byte. The flag
 * byte picks the point type and the sign of each move, and the move is added to a running
 * position. A color change opens a new section colored by MakeRandomColor, and flag bytes 248, 135
 * or 145 end reading.
 */
using Microsoft.Maui.Layouts;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using static System.Runtime.InteropServices.JavaScript.JSType;
using System.Runtime.ExceptionServices;
using Microsoft.Maui.HotReload;
using BelvoFen.Classes.Drawing;



namespace BelvoFen.Classes.Import
{
    public class U01Import
    {
        /// <summary>
        /// Codes stored in StichPoint.pointType: NORMAL 1, COLORCHANGE 2, NEEDLEUP 9; CMD shares
        /// the value 2 with COLORCHANGE.
        /// </summary>
        private const int CMD = 2;
        private const int COLORCHANGE = 2;
        private const int NEEDLEUP = 9;
        private const int NORMAL = 1;
        private const int YPOS = 0;
        private const int XPOS = 1;
        private const int TRIM = 10;

        /// <summary>
        /// Does nothing when the path does not exist. The lists are appended to and never cleared,
        /// so colorMapIndex matches a color's place in sections only when sections starts empty;
        /// failures reach the caller after finally disposes the reader and stream.
        /// </summary>
        public static void LoadU01File(string filePath, ref List<StichPoint> stichPoints, ref List<Color> sections)
        {
            float xPos = 0f;
            float yPos = 0f;
            // The first section takes table entry 1; colorIndex counts color changes from 0 and
            // tags each point.
            int colorCount = 1;
            int colorIndex = 0;
            if (File.Exists(filePath))
            {
                FileStream fileStream = null;
                BinaryReader binaryReader = null;
                try
                {
                    Color sectionColor = MakeRandomColor(colorCount);
                    sections.Add(sectionColor);
                    fileStream = File.OpenRead(filePath);
                    binaryReader = new BinaryReader(fileStream);
                    // The first 256 bytes are skipped unread, so no header field shapes the
                    // decoding.
                    fileStream.Seek(256L, SeekOrigin.Begin);
                    // Declared outside the loop but rewritten on every record, so nothing carries
                    // over from one record to the next.
                    int negateY = 0;
                    int pointType = NORMAL;
                    sbyte deltaX = 0;
                    sbyte deltaY = 0;
                    int stitchCount = 0;
                    // stitchCount counts every record read, and reading stops after 800000 of them
                    // even if bytes remain.
                    while (fileStream.Position < fileStream.Length)
                    {
                        stitchCount++;
                        if (stitchCount > 800000)
                        {
                            break;
                        }
                        byte[] stitchRecord = binaryReader.ReadBytes(3);
                        // These three flag values stop reading before a point is added; the check
                        // runs before any type bits are read.
                        if (stitchRecord[0] == 248 || stitchRecord[0] == 135 || stitchRecord[0] == 145)
                        {
                            break;
                        }
                        // The branch order matters: a zero low nibble gives NORMAL; otherwise low
                        // five bits equal to 1 give NEEDLEUP; any other nonzero low nibble is a
                        // color change. Flag 0x01 gives NEEDLEUP, while 0x11 and 0x02 give
                        // COLORCHANGE.
                        if ((stitchRecord[0] & 0xF) == 0)
                        {
                            pointType = NORMAL;
                        }
                        else if ((stitchRecord[0] & 0x1F) == 1)
                        {
                            pointType = NEEDLEUP;
                        }
                        else if ((stitchRecord[0] & 0xF) > 0)
                        {
                            // colorCount % 39 cycles the table entries 0 to 38.
                            pointType = COLORCHANGE;
                            colorCount++;
                            sectionColor = MakeRandomColor(colorCount % 39);
                            sections.Add(sectionColor);
                            colorIndex++;
                        }
                        // Bit 0x20 negates X and bit 0x40 negates Y, after the bytes are cast to
                        // sbyte: flag 0x20 with Y byte 10 and X byte 4 moves by -4, 10.
                        bool negateX = (stitchRecord[0] & 0x20) > 0;
                        negateY = (((stitchRecord[0] & 0x40) > 0) ? 1 : 0);
                        // X is read from byte 2 and Y from byte 1.
                        deltaX = (sbyte)stitchRecord[2];
                        deltaY = (sbyte)stitchRecord[1];
                        if (negateX)
                        {
                            deltaX = (sbyte)(-deltaX);
                        }
                        if (negateY != 0)
                        {
                            deltaY = (sbyte)(-deltaY);
                        }
                        // y is stored as the running sum without flipping.
                        xPos += deltaX;
                        yPos += deltaY;
                        StichPoint stitchPoint = new StichPoint
                        {
                            pointType = pointType,
                            x = (int)xPos,
                            y = (int)yPos,
                            pointColor = sectionColor,
                            colorMapIndex = colorIndex
                        };
                        stichPoints.Add(stitchPoint);
                    }
                    return;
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
        /// Returns one entry of a fixed 40-entry table built on each call; nothing here is random.
        /// An index outside 0 to 39 throws IndexOutOfRangeException; LoadU01File passes only 1 or
        /// colorCount % 39.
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
