using BelvoFen.Classes.Drawing;

namespace BelvoFen.Classes.Import;

using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Maui.Graphics;

public class PHBImport
{
    const int CMD = 2;
    const int COLORCHANGE = 2;
    const int NEEDLEUP = 9;
    const int NORMAL = 1;
    const int YPOS = 0;
    const int XPOS = 1;
    const int TRIM = 10;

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
                while (fstream.Position < fstream.Length)
                {
                    count++;
                    if (count > 800000)
                    {
                        break;
                    }
                    int unsigned_x = 0;
                    int unsigned_y = 0;
                    byte byteX_pos = binaryFileReader.ReadByte();
                    byte byteY_pos = binaryFileReader.ReadByte();
                    unsigned_x = byteX_pos;
                    unsigned_y = byteY_pos;
                    pointType = NORMAL;

                    if (unsigned_x == 255 && unsigned_y == 0)
                    {
                        break;
                    }
                    else if (unsigned_x == 0xFE && unsigned_y == 0xB0)
                    {    // color change - stop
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

                    if ((unsigned_x & 0x80) != 0)
                    {    // long form
                        if ((unsigned_x & 0x20) != 0)
                        {
                            pointType = TRIM;
                        }
                        if ((unsigned_x & 0x10) != 0)
                        {
                            pointType = NEEDLEUP;
                        }
                        unsigned_x = ((unsigned_x & 0x0F) << 8) + unsigned_y;
                        if ((unsigned_x & 0x0800) != 0)
                        {// signed char?
                            unsigned_x -= 4096;
                        }
                        unsigned_y = binaryFileReader.ReadByte();
                    }
                    else if (unsigned_x >= 64)
                    {
                        unsigned_x -= 128;
                    }

                    if ((unsigned_y & 0x80) != 0)
                    {	// long form
                        byte lowByte = binaryFileReader.ReadByte();
                        if ((unsigned_y & 0x20) != 0)
                        {
                            pointType = TRIM;
                        }
                        if ((unsigned_y & 0x10) != 0)
                        {
                            pointType = NEEDLEUP;
                        }
                        unsigned_y = ((unsigned_y & 0x0F) << 8) + lowByte;
                        if ((unsigned_y & 0x0800) != 0)
                        {// signed char?
                            unsigned_y -= 4096;
                        }
                    }
                    else if (unsigned_y >= 64)
                    {
                        unsigned_y -= 128;
                    }

                    xPos += unsigned_x;
                    yPos += unsigned_y;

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
