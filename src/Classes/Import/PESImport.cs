/*
 * Decodes a PES file's stitch block into StichPoint records appended to the caller's list, plus
 * one palette color per section in a second list. LoadPESFile first asks GetPESFileRotation for a
 * 0/1 rotation flag, whose header position depends on the 4-character version tag. It then jumps
 * by absolute seeks to the stitch data and turns each record of two to four bytes into a delta
 * added to a running position, storing Y negated. A color-change marker opens a new section
 * colored by MakeRandomColor, and after the last record a flag of 1 turns every point in the list
 * a quarter turn.
 */
using BelvoFen.Classes.Drawing;

namespace BelvoFen.Classes.Import;

using Microsoft.Maui.Graphics;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;

public class PESImport
{
    /// <summary>
    /// pointType codes written by this reader: NORMAL for plain moves, COLORCHANGE for the point
    /// opening a new section, NEEDLEUP for long-form moves with a flag bit set.
    /// </summary>
    const int CMD = 2;
    const int COLORCHANGE = 2;
    const int NEEDLEUP = 9;
    const int NORMAL = 1;
    const int YPOS = 0;
    const int XPOS = 1;
    const int TRIM = 10;

    /// <summary>
    /// Does nothing when the file does not exist. Any read error, including EndOfStreamException
    /// when the stream ends inside a record, is rethrown after the reader and stream are disposed,
    /// leaving points already added in the lists.
    /// </summary>
    public static void LoadPESFile(string filePath, ref List<StichPoint> stichPoints, ref List<Color> sections )
    {
        float x_pos = 0;
        float y_pos = 0;
        // colorMapIndex numbers sections from 0, while colorIdx picks the palette entry: the first
        // section uses entry 1, later ones entry colorIdx % 39, so sections 2 to 38 use entries 2
        // to 38, the 39th wraps to 0 and the 40th to 1.
        int colorIdx = 1;
        int colorMapIndex = 0;
        if (File.Exists(filePath))
        {
            FileStream fstream = null;
            BinaryReader binaryFileReader = null;
            try
            {
                // The first color is added before the file is opened, so this call adds one more
                // color than the color-change markers it reads, even when a later read throws.
                Color color = MakeRandomColor(colorIdx);
                sections.Add(color);
                fstream = File.OpenRead(filePath);
                FileInfo fileInfo = new FileInfo(filePath);
                binaryFileReader = new BinaryReader(fstream);
                int pesRotate = 0;
                // The rotation lookup moves the stream position; the absolute seeks below make its
                // final position irrelevant.
                GetPESFileRotation(fstream, binaryFileReader, ref pesRotate);
                int uStringLength = 0;

                byte nGroupNumber = 0;
                // BinaryReader reads little-endian, so the int32 at byte 8 gives a base: the group
                // count byte sits 48 bytes past it and the stitch block 532 bytes past it, e.g. a
                // value of 1000 puts them at 1048 and 1532.
                fstream.Seek(8, SeekOrigin.Begin);
                uStringLength = binaryFileReader.ReadInt32();
                fstream.Seek(uStringLength + 48, SeekOrigin.Begin);
                nGroupNumber = binaryFileReader.ReadByte();
                nGroupNumber++; //Ensure counting of loops correct

                for (int nGroup = 0; (nGroup < nGroupNumber - 1); nGroup++)
                {
                }

                fstream.Seek(uStringLength + 532, SeekOrigin.Begin);
                int ymax = 0;
                int count = 0;
                // Reading stops at the end of the stream, at the 0xFF 0x00 end marker, or after
                // 800000 records (color changes included), keeping whatever was read so far.
                while (fstream.Position < fstream.Length)
                {
                    count++;
                    if (count > 800000)
                    {
                        break;
                    }

                    int nXValue;
                    int nYValue;
                    byte byteX_pos = binaryFileReader.ReadByte();
                    byte byteY_pos = binaryFileReader.ReadByte();
                    nXValue = byteX_pos;
                    nYValue = byteY_pos;
                    int nCode = NORMAL;
                    if (nXValue == 255 && nYValue == 0)
                    {
                        break;
                    }
                    else if (nXValue == 0xFE && nYValue == 0xB0)
                    {    // color change - stop
                        // The byte after the 0xFE 0xB0 marker is skipped; the recorded point
                        // repeats the current position with the new color and section index, so
                        // each section after the first opens with its COLORCHANGE point.
                        binaryFileReader.ReadByte();
                        nCode = COLORCHANGE;
                        colorIdx++;
                        color = MakeRandomColor((colorIdx) % (39));
                        sections.Add(color);
                        colorMapIndex++;
                        StichPoint stichPoint = new StichPoint();
                        stichPoint.pointType = nCode;
                        stichPoint.x = (int)x_pos;
                        stichPoint.y = (int)(-1.0f * y_pos);
                        stichPoint.pointColor = color;
                        stichPoint.colorMapIndex = colorMapIndex;
                        stichPoints.Add(stichPoint);
                        continue;
                    }

                    // A first byte with bit 0x80 set combines its low nibble with the second byte
                    // into a 12-bit two's-complement delta, and a fresh byte then becomes Y's
                    // first byte: 0x8F 0xFE gives 0xFFE = 4094, bit 0x800 is set, so X = 4094 -
                    // 4096 = -2. Bit 0x20 or 0x10 marks the point NEEDLEUP.
                    if ((nXValue & 0x80) != 0)
                    {    // long form
                        if ((nXValue & 0x20) != 0)
                        {
                            nCode = NEEDLEUP;
                        }
                        if ((nXValue & 0x10) != 0)
                        {
                            nCode = NEEDLEUP;
                        }
                        nXValue = ((nXValue & 0x0F) << 8) + nYValue;
                        if ((nXValue & 0x0800) != 0)
                        {// signed char?
                            nXValue -= 4096;
                        }
                        byteY_pos = binaryFileReader.ReadByte();
                        nYValue = byteY_pos;
                    }
                    else if (nXValue >= 64)
                    {
                        // Short form is 7-bit two's complement, range -64..63: 0x3F stays 63, 0x7E
                        // (126) becomes -2.
                        nXValue -= 128;
                    }

                    // Y follows the same scheme but in long form reads its low byte here; a flag
                    // bit on Y also gives NEEDLEUP, so either axis can raise it.
                    if ((nYValue & 0x80) != 0)
                    {    // long form
                        byte lowByte = binaryFileReader.ReadByte();
                        if ((nYValue & 0x20) != 0)
                        {
                            nCode = NEEDLEUP;
                        }
                        if ((nYValue & 0x10) != 0)
                        {
                            nCode = NEEDLEUP;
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
                    // Deltas accumulate into an absolute position, and each point stores the
                    // running total truncated to int, e.g. X deltas 10, -2, 5 give stored X values
                    // 10, 8, 13.
                    x_pos += nXValue;
                    y_pos += nYValue;

                    if (y_pos > ymax)
                    {
                        ymax = (int)y_pos;
                    }

                    StichPoint stichPointNormal = new StichPoint();
                    stichPointNormal.pointType = nCode;
                    stichPointNormal.x = (int)x_pos;
                    // Y is stored negated, so a running Y of 25 becomes -25, matching the
                    // color-change points above.
                    stichPointNormal.y = (int)(-1.0f * y_pos);
                    stichPointNormal.pointColor = color;
                    stichPointNormal.colorMapIndex = colorMapIndex;
                    stichPoints.Add(stichPointNormal);
                }
                // The rotation runs over every point in the list, including any the caller added
                // before this call, mapping (x, y) to (-y, x): (3, -5) becomes (5, 3).
                for (int i = 0; i < stichPoints.Count; i++)
                {
                    if (pesRotate == 1)
                    {
                        float x = stichPoints[i].x;
                        float y = stichPoints[i].y;
                        stichPoints[i].x = -y;
                        stichPoints[i].y = x;
                    }
                }
            }
            catch (Exception ex)
            {
                throw;
            }
            finally
            {
                // Disposing the BinaryReader also closes the stream it wraps, so the FileStream
                // Dispose that follows is a repeat call it tolerates; both run whether decoding
                // succeeded or threw.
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
    /// Reads the 4-byte ASCII version tag at offset 4 and, for known tags, an unsigned 16-bit
    /// rotation value from a tag-specific position; unknown tags and values other than 0 or 1 leave
    /// pesRotate at 0. The stream is left after whatever was last read.
    /// </summary>
    public static void GetPESFileRotation(FileStream fileStream, BinaryReader binaryReader, ref int pesRotate)
    {
        // Walks nDecsLength length-prefixed fields from nSeek: each step reads one length byte and
        // skips that many bytes, so two fields with lengths 3 and 0 starting at 16 end at 21.
        void PESFileReadDescription(int nSeek, int nDecsLength)
        {
            byte lenByte = 0;
            fileStream.Seek(nSeek, SeekOrigin.Begin);
            for (int i = 0; i < nDecsLength; i++)
            {
                lenByte = binaryReader.ReadByte();
                fileStream.Seek(lenByte, SeekOrigin.Current);
            }
        }

        // Bytes pass through sbyte and back unchanged before ASCII decoding; the tag is matched as
        // exact text, so any other byte sequence matches no branch.
        fileStream.Seek(4, SeekOrigin.Begin);
        int nLength = 4;    // version length
        int nDecsLength = 5;
        sbyte[] chVersion = new sbyte[nLength];
        pesRotate = 0;
        chVersion[0] = 0;
        chVersion[1] = 0;
        chVersion[2] = 0;
        chVersion[3] = 0;

        for (int i = 0; i < nLength; i++)
        {
            sbyte versionChar = (sbyte)binaryReader.ReadByte();
            chVersion[i] = versionChar;
        }

        byte[] chVersionByte = Array.ConvertAll(chVersion, b => (byte)b);
        string strPesVersion = Encoding.ASCII.GetString(chVersionByte);
        if (strPesVersion == "0001")
        {                                                               // version 1
            pesRotate = 0;
        }
        else if (strPesVersion == "0025")
        {                                                         // version 2
            // Tags 0025 and 0030 keep the rotation word at fixed offset 20.
            fileStream.Seek(20, SeekOrigin.Begin);
            pesRotate = binaryReader.ReadUInt16();
        }
        else if (strPesVersion == "0030")
        {
            fileStream.Seek(20, SeekOrigin.Begin);
            pesRotate = binaryReader.ReadUInt16();
        }
        else if ((strPesVersion == "0040") || (strPesVersion == "0050") || (strPesVersion == "0060"))
        {
            // Tags 0040, 0050 and 0060 put it after five length-prefixed fields starting at 16,
            // plus 6 more bytes (8 for 0060).
            PESFileReadDescription(16, nDecsLength);
            int jump = (strPesVersion == "0060") ? 8 : 6;
            fileStream.Seek(jump, SeekOrigin.Current);
            pesRotate = binaryReader.ReadUInt16();
        }
        // Any value above 1 counts as no rotation, so LoadPESFile only ever sees 0 or 1.
        if (pesRotate > 1)
        {
            pesRotate = 0;
        }
    }
    /// <summary>
    /// Looks up a fixed 40-entry color table, so the same index always yields the same color; the
    /// table is rebuilt on every call, and an index outside 0..39 throws IndexOutOfRangeException.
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
