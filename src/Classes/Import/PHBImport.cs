/*
 * Decodes a PHB file into StichPoint records and per-section colors appended to the caller's
 * lists, using the same byte-pair delta scheme and Y negation as the PES reader. LoadPHBFile finds
 * the stitch block by chaining three little-endian size fields from fixed offset 84, then skipping
 * a counted color table and a 21-byte block after it. Unlike the PES reader there is no rotation
 * step, and long-form flag bit 0x20 yields TRIM rather than NEEDLEUP. Each color-change marker
 * opens a new section colored by MakeRandomColor.
 */
using BelvoFen.Classes.Drawing;

namespace BelvoFen.Classes.Import;

using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Maui.Graphics;

public class PHBImport
{
    const int CMD = 2;
    /// <summary>
    /// pointType codes written here: NORMAL, COLORCHANGE for the first point of a section, and TRIM
    /// and NEEDLEUP from long-form flag bits.
    /// </summary>
    const int COLORCHANGE = 2;
    const int NEEDLEUP = 9;
    const int NORMAL = 1;
    const int YPOS = 0;
    const int XPOS = 1;
    const int TRIM = 10;

    /// <summary>
    /// Does nothing when the file is missing. The first section's color (palette entry 1) is added
    /// before the file opens; read errors, such as EndOfStreamException when a header field points
    /// past the end or a record is cut short, are rethrown after disposal, leaving points already
    /// added in place.
    /// </summary>
    public static void LoadPHBFile(string filePath, ref List<StichPoint> stichPoints, ref List<Color> sections)
    {
        int pointType = 0;
        float xPos = 0;
        float yPos = 0;
        int colorIdx = 1;
        int colorMapIndex = 0;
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
                uint offset;
                uint size = 0;
                short cClor = 0;

                // Each uint32 read is a size that advances offset from a base of 82: with sizes
                // 100, 50 and 30, offset goes to 182, then 182 + 50 + 2 = 234, then 264, and the
                // color count byte is read at 264 + 14 = 278.
                fstream.Seek(84, SeekOrigin.Begin);
                offset = 82;
                size = binaryFileReader.ReadUInt32();
                offset += size;
                fstream.Seek(offset, SeekOrigin.Begin);
                size = binaryFileReader.ReadUInt32();
                offset += size + 2;
                fstream.Seek(offset, SeekOrigin.Begin);
                size = binaryFileReader.ReadUInt32();
                offset += size;
                fstream.Seek(offset + 14, SeekOrigin.Begin);
                cClor = binaryFileReader.ReadByte();
                // cClor holds one byte, 0..255; that many bytes are skipped, then 4 + 4 + 1 + 6 ×
                // 2 = 21 more, so in the example above a count of 3 puts the first stitch record
                // at 303.
                for (int i = 0; i < cClor; i++)
                {
                    binaryFileReader.ReadByte();
                }

                binaryFileReader.ReadInt32();
                binaryFileReader.ReadInt32();
                binaryFileReader.ReadByte();
                for (int i = 0; i < 6; i++)
                {
                    binaryFileReader.ReadInt16();
                }

                int count = 0;
                int stich_cnt = 0;
                // Stops at the end of the stream, at the 0xFF 0x00 end marker, or after 800000
                // records counting color changes.
                while (fstream.Position < fstream.Length)
                {
                    count++;
                    if (count > 800000)
                    {
                        break;
                    }
                    int nXValue = 0;
                    int nYValue = 0;
                    byte byteX_pos = binaryFileReader.ReadByte();
                    byte byteY_pos = binaryFileReader.ReadByte();
                    nXValue = byteX_pos;
                    nYValue = byteY_pos;
                    pointType = NORMAL;

                    if (nXValue == 255 && nYValue == 0)
                    {
                        break;
                    }
                    else if (nXValue == 0xFE && nYValue == 0xB0)
                    {    // color change - stop
                        // The byte after the 0xFE 0xB0 marker is skipped; the COLORCHANGE point
                        // repeats the current position with the new color and section index.
                        binaryFileReader.ReadByte();
                        pointType = COLORCHANGE;
                        colorIdx++;
                        color = MakeRandomColor((colorIdx) % (39));
                        sections.Add(color);
                        colorMapIndex++;
                        StichPoint stichPoint = new StichPoint();
                        stichPoint.pointType = pointType;
                        stichPoint.x = (int)xPos;
                        stichPoint.y = (int)(-1.0f * yPos);
                        stichPoint.pointColor = color;
                        stichPoint.colorMapIndex = colorMapIndex;
                        stichPoints.Add(stichPoint);
                        stich_cnt++;
                        continue;
                    }

                    // Long form: the low nibble of the first byte plus the next byte form a 12-bit
                    // signed delta, e.g. 0x8F 0xFE gives 4094 - 4096 = -2. Bit 0x10 is checked
                    // after 0x20, so NEEDLEUP wins when both are set, and Y's flag checks run
                    // later still, so a flag set on Y overrides one on X.
                    if ((nXValue & 0x80) != 0)
                    {    // long form
                        if ((nXValue & 0x20) != 0)
                        {
                            pointType = TRIM;
                        }
                        if ((nXValue & 0x10) != 0)
                        {
                            pointType = NEEDLEUP;
                        }
                        nXValue = ((nXValue & 0x0F) << 8) + nYValue;
                        if ((nXValue & 0x0800) != 0)
                        {// signed char?
                            nXValue -= 4096;
                        }
                        nYValue = binaryFileReader.ReadByte();
                    }
                    else if (nXValue >= 64)
                    {
                        // Short form is a 7-bit signed delta, -64..63: 0x50 (80) becomes -48.
                        nXValue -= 128;
                    }

                    // Y long form reads its low byte here, after any byte consumed for X, so one
                    // record spans two to four bytes.
                    if ((nYValue & 0x80) != 0)
                    {	// long form
                        byte lowByte = binaryFileReader.ReadByte();
                        if ((nYValue & 0x20) != 0)
                        {
                            pointType = TRIM;
                        }
                        if ((nYValue & 0x10) != 0)
                        {
                            pointType = NEEDLEUP;
                        }
                        nYValue = ((nYValue & 0x0F) << 8) + lowByte;
                        if ((nYValue & 0x0800) != 0)
                        {// signed char?
                            nYValue -= 4096;
                        }
                    }
                    else if (nYValue >= 64)
                    {
                        nYValue -= 128;
                    }

                    // Positions accumulate, and each point stores the total truncated to int with
                    // Y negated: a running Y of 40 is stored as -40.
                    xPos += nXValue;
                    yPos += nYValue;

                    StichPoint stichPointNormal = new StichPoint();
                    stichPointNormal.pointType = pointType;
                    stichPointNormal.x = (int)xPos;
                    stichPointNormal.y = (int)(-1.0f * yPos);
                    stichPointNormal.pointColor = color;
                    stichPointNormal.colorMapIndex = colorMapIndex;
                    stichPoints.Add(stichPointNormal);

                    stich_cnt++;
                }
            }
            catch (Exception ex)
            {
                // Rethrowing with throw; keeps the original stack trace, and the finally block
                // still disposes the reader and stream.
                throw;
            }
            finally
            {
                if (binaryFileReader != null)
                {
                    binaryFileReader.Dispose();
                }
                if (fstream != null)
                {
                    fstream.Dispose();
                }
            }
        }
    }
    /// <summary>
    /// Same fixed 40-entry table as the other readers; sections after the first use entry colorIdx
    /// % 39, and indexes outside 0..39 throw.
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
