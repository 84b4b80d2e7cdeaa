/*
 * Decodes a SEW file's stitch stream into StichPoint records and section colors appended to the
 * caller's lists. After reading two header bytes, LoadSEWFile jumps to the fixed offset 7544 and
 * reads byte pairs. sewDecode turns each pair into a signed delta, which is added to a running
 * position stored without negation. A first byte of 128 can introduce a control code: 1 opens a
 * new color section, 2 or 4 (like any delta of magnitude 127) sets a needleUp flag that marks the
 * next point NEEDLEUP, and 16 ends reading.
 */
using BelvoFen.Classes.Drawing;

namespace BelvoFen.Classes.Import;

using System;
using System.Collections.Generic;
using Microsoft.Maui.Graphics;
using System.IO;

public class SEWImport
{
    const int CMD = 2;
    const int COLORCHANGE = 2;
    const int NEEDLEUP = 9;
    const int NORMAL = 1;
    const int YPOS = 0;
    const int XPOS = 1;

    /// <summary>
    /// Does nothing when the file is missing. Reading stops at the stream end, a 128 16 code or
    /// after 800000 records; if the stream ends inside a pair or escape, EndOfStreamException is
    /// rethrown after disposal, keeping points already added.
    /// </summary>
    public static void LoadSEWFile(string filePath, ref List<StichPoint> stichPoints, ref List<Color> sections)
    {
        int pointType = 0;
        float Xpos = 0;
        float Ypos = 0;
        int colorIdx = 1;
        int colorMapIndex = 0;
        int i = 0;
        sbyte x = 0;
        sbyte y = 0;
        byte ColorCount = 0;

        // needleUp carries a flag from one record to the next: set by a 128 2/4 escape or a
        // 127-sized delta, then consumed and cleared at the start of the following record.
        sbyte needleUp = 0;
        if (File.Exists(filePath))
        {
            FileStream fstream = null;
            BinaryReader binaryFileReader = null;
            try
            {
                Color color = MakeRandomColor(colorIdx);
                sections.Add(color);
                fstream = File.OpenRead(filePath);
                FileInfo fileInfo = new FileInfo(filePath);
                binaryFileReader = new BinaryReader(fstream);
                ushort colorunknown;
                fstream.Seek(0, SeekOrigin.Begin);
                // Only the first two header bytes are read here; the stitch stream then starts at
                // 7544 whatever the header holds.
                ColorCount = binaryFileReader.ReadByte();
                colorunknown = binaryFileReader.ReadByte();
                fstream.Seek(7544, SeekOrigin.Begin);
                int count = 0;
                i = 0;
                while(binaryFileReader.BaseStream.Position < binaryFileReader.BaseStream.Length)
                {
                    count++;
                    if (count > 800000)
                    {
                        break;
                    }
                    byte xb = binaryFileReader.ReadByte();
                    byte yb = binaryFileReader.ReadByte();
                    pointType = NORMAL;
                    // A pending flag makes this point NEEDLEUP, but a color-change escape below
                    // replaces the type with COLORCHANGE; the flag is cleared either way.
                    if (needleUp is 1)
                    {
                        pointType = NEEDLEUP;
                        needleUp = 0;
                    }

                    // After an escape the next pair is the actual move. If yb is none of 1, 2, 4
                    // or 16, the pair itself is decoded as a move with x = -128, e.g. 128, 5 gives
                    // delta (-128, 5); since |-128| is 128, not 127, no flag is set.
                    if (xb is 128)
                    {
                        // Color change: the following pair is the move to the section's first
                        // point, which carries the new color and colorMapIndex.
                        if (yb is 1)
                        {
                            xb = binaryFileReader.ReadByte();
                            yb = binaryFileReader.ReadByte();
                            pointType = COLORCHANGE;
                            colorIdx++;
                            color = MakeRandomColor((colorIdx) % (39));
                            sections.Add(color);
                            colorMapIndex++;
                        }
                        else if (yb is 2 || yb is 4)
                        {
                            // The point built from the next pair keeps its type; the flag only
                            // affects the point after it.
                            needleUp = 1;
                            xb = binaryFileReader.ReadByte();
                            yb = binaryFileReader.ReadByte();
                        }
                        else if (yb is 16)
                        {
                            break;
                        }
                    }
                    x = sewDecode(xb);
                    y = sewDecode(yb);
                    // Magnitude 127 comes from 0x7F (+127) or 0x81 (-127); such a record still
                    // adds its point and flags the next one NEEDLEUP.
                    if (Math.Abs((int)x) == 127 || Math.Abs((int)y) == 127)
                    {
                        needleUp = 1;
                    }
                    // Deltas accumulate, and points store the total truncated to int with Y not
                    // negated, unlike the PES and PHB readers.
                    Xpos += x;
                    Ypos += y;

                    StichPoint stichPoint = new StichPoint();
                    stichPoint.pointType = pointType;
                    stichPoint.x = (int)Xpos;
                    stichPoint.y = (int)Ypos;
                    stichPoint.pointColor = color;
                    stichPoint.colorMapIndex =  colorMapIndex;
                    stichPoints.Add(stichPoint);
                    i++;
                    
        }
            }
            catch (Exception ex)
            {
                throw;
            }
            finally
            {
                if (binaryFileReader is not null)
                {
                    binaryFileReader.Dispose();
                }
                if (fstream is not null)
                {
                    fstream.Dispose();
                }
            }
        }
    }
    /// <summary>
    /// Returns the byte read as a signed byte. For 128 and above, ~(b - 1) equals -b, so -~(b - 1)
    /// is b and the cast yields b - 256: 200 gives -56, 255 gives -1, 128 gives -128. Values below
    /// 128 pass through, so deltas span -128..127.
    /// </summary>
    public static sbyte sewDecode(byte inputByte)
    {
        //Basically if >= 128 a negative number else a positive
        if (inputByte < 128)
        {
            //So just read as a signed byte if less than 128
            return (sbyte)inputByte;
        }
        return (sbyte)(-~(inputByte - 1));

    }
    /// <summary>
    /// Fixed 40-entry color table: the same index always returns the same color, and indexes
    /// outside 0..39 throw IndexOutOfRangeException.
    /// </summary>
    public static Color MakeRandomColor(int index)
    {
        Color[] vColorRandom = {
              Color.FromRgb(255,    0,    0),
              Color.FromRgb(  0,  255,    0),
              Color.FromRgb(  0,    0,  255),
              Color.FromRgb(255,  255,    0),
              Color.FromRgb(255,    0,  255),
              Color.FromRgb(  0,  255,  255),
              Color.FromRgb(255,  128,    0),
              Color.FromRgb(128,    0,  255),
              Color.FromRgb(255,  204,    0),
              Color.FromRgb(204,    0,  255),
              Color.FromRgb(255,    0,  204),
              Color.FromRgb(  0,  255,  128),
              Color.FromRgb(  0,  128,  255),
              Color.FromRgb(255,   76,    0),
              Color.FromRgb(255,    0,   76),
              Color.FromRgb( 0,   179,  255),
              Color.FromRgb( 179,  255,    0),
              Color.FromRgb( 255,  153,  153),
              Color.FromRgb( 153,  255,  153),
              Color.FromRgb( 153,  153,  255),
              Color.FromRgb( 255,  102,  204),
              Color.FromRgb( 204,  255,  102),
              Color.FromRgb( 102,  204,  255),
              Color.FromRgb( 255,   51,  127),
              Color.FromRgb( 127,  255,   51),
              Color.FromRgb(  51,  127,  255),
              Color.FromRgb( 255,   25,  179),
              Color.FromRgb( 179,  255,   25),
              Color.FromRgb(  25,  179,  255),
              Color.FromRgb( 230,  230,   0),
              Color.FromRgb(  0,    230,  230),
              Color.FromRgb( 230,   0,    230),
              Color.FromRgb( 230,  153,   0),
              Color.FromRgb( 0,    153,  230),
              Color.FromRgb( 230,   0,    153),
              Color.FromRgb( 153,  230,   0),
              Color.FromRgb(  0,   230,  153),
              Color.FromRgb(  230, 102,  102),
              Color.FromRgb(  102, 230,  102),
              Color.FromRgb(  102,  102, 230)
        };
        return vColorRandom[index];
    }
}
