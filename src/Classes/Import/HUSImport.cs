using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Maui.Graphics;
using Color = Microsoft.Maui.Graphics.Color;
using BelvoFen.Classes.Drawing;

namespace BelvoFen.Classes.Import
{
    public class HUSImport
    {
        private const int CMD = 2;
        private const int COLORCHANGE = 2;
        private const int NEEDLEUP = 9;
        private const int NORMAL = 1;

        private const int YPOS = 0;
        private const int XPOS = 1;
        private const int TRIM = 10;

        static int mStatus = 0; // 0 OK, -1 ERROR, -2 END OF BORDER
        private static ushort[] bitLengthMasks = new ushort[17]
        {
          (ushort) 3,
          (ushort) 3,
          (ushort) 7,
          (ushort) 7,
          (ushort) 7,
          (ushort) 7,
          (ushort) 7,
          (ushort) 7,
          (ushort) 7,
          (ushort) 7,
          byte.MaxValue,
          byte.MaxValue,
          byte.MaxValue,
          byte.MaxValue,
          byte.MaxValue,
          byte.MaxValue,
          byte.MaxValue
        };
        private static ushort[] symbolIndices = new ushort[17]
        {
          (ushort) 0,
          (ushort) 1,
          (ushort) 2,
          (ushort) 3,
          (ushort) 4,
          (ushort) 5,
          (ushort) 6,
          (ushort) 7,
          (ushort) 8,
          (ushort) 9,
          (ushort) 10,
          (ushort) 11,
          (ushort) 12,
          (ushort) 13,
          (ushort) 14,
          (ushort) 15,
          (ushort) 16
        };
        private static ushort[] decodeTable = new ushort[256];
        public static void LoadHUSFile(string filePath, ref List<StichPoint> stichPoints, ref List<Color> sections)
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
                    int filesize = 0;
                    int stitch_offset, palettes, stitch_count, palette_offset, thumbnail_offset;

                    filesize = (int)new FileInfo(filePath).Length;

                    sr.ReadInt32();
                    stitch_offset = sr.ReadInt32();
                    palettes = sr.ReadInt32();
                    sr.ReadInt16();
                    sr.ReadInt16();
                    sr.ReadInt16();
                    sr.ReadInt16();
                    palette_offset = sr.ReadInt32();
                    thumbnail_offset = sr.ReadInt32();                                
                    stitch_count = sr.ReadInt32();
                    sr.ReadBytes(8);
                    sr.ReadInt16();
                    for (int i = 0; i < palettes; i++)
                    { 
                        sr.ReadInt16();
                    }
                    sr.ReadBytes(thumbnail_offset - palette_offset);
                    sr.ReadBytes(stitch_count - thumbnail_offset);
                    sr.ReadBytes(filesize - stitch_count);
                }
                catch (Exception e)
                {
                    return;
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

        public static int husDecodeStitchType(byte b)
        {
            int COLORCHANGE = 2;
            int NEEDLEUP = 9;
            int NORMAL = 1;
            switch (b)
            {
                case 0x80: return NORMAL;
                case 0x81: return NEEDLEUP;
                case 0x84: return COLORCHANGE;
                default: return NORMAL;
            };
        }
        public static int husDecodeByte(byte b)
        {
            int nval = (sbyte)b;
            return nval;
        }

        public static void HusExpand_258(int _259, byte[] _260, int _261, ushort[] _262, ushort _263)
        {
            uint symbol;
            ushort[] numOfBits_266 = new ushort[17];
            ushort[] incrementedArray_267 = new ushort[17];
            ushort[] cumulativeTotalArray_268 = new ushort[18];

            cumulativeTotalArray_268[0] = 0;
            numOfBits_266[0] = 0;
            incrementedArray_267[0] = 0;

            uint local_uint = 1;

            /* zero cumulative on bits needed */
            while (local_uint <= 16)
            {
                numOfBits_266[local_uint] = 0;
                local_uint++;
            }

            local_uint = 0;
            /* count how many need how many bits */
            while ((uint)local_uint < _259)
            {
                numOfBits_266[_260[(uint)local_uint]] = (ushort)(numOfBits_266[_260[(uint)local_uint]] + 1);
                local_uint++;
            }

            /* generate cumulative totals and adjusted bits needed */
            cumulativeTotalArray_268[1] = 0;
            local_uint = 1;
            while (local_uint <= 16)
            {
                cumulativeTotalArray_268[(uint)local_uint + 1] = (ushort)(cumulativeTotalArray_268[(uint)local_uint] + ((uint)numOfBits_266[(uint)local_uint] << 16 - (int)local_uint));
                local_uint++;
            }

            if ((uint)cumulativeTotalArray_268[17] != 65536U)
            {
                mStatus = -1;
                return;
            }

            uint shift = (uint)(16 - _261);
            local_uint = 1;
            while ((long)local_uint <= _261)
            {
                cumulativeTotalArray_268[(uint)local_uint] = (ushort)((uint)cumulativeTotalArray_268[(uint)local_uint] >> (int)shift);
                incrementedArray_267[(uint)local_uint] = (ushort)(1 << _261 - (int)local_uint);
                local_uint++;
            }

            while (local_uint <= 16)
            {
                incrementedArray_267[(uint)local_uint] = (ushort)(1 << 16 - (int)local_uint);
                local_uint++;
            }

            local_uint = (uint)(cumulativeTotalArray_268[_261 + 1] >> (int)(shift));
            if (local_uint != 65536U)
            {
                uint num3 = 1U << _261;
                while (local_uint != num3)
                {
                    _262[(uint)local_uint] = (ushort)0;
                    local_uint++;
                }
            }

            symbol = 0;
            while ((long)symbol < _259)
            {
                uint local_uint1 = (uint)_260[(uint)symbol];
                if (local_uint1 != 0U)
                {
                    uint num3 = (uint)cumulativeTotalArray_268[(uint)local_uint1] + (uint)incrementedArray_267[(uint)local_uint1];
                    if ((long)local_uint1 <= _261)
                    {
                        if (num3 > (uint)_263)
                        {
                            mStatus = -1;
                            return;
                        }
                        local_uint = (uint)cumulativeTotalArray_268[(uint)local_uint1];
                        while ((long)local_uint < num3)
                        {
                            _262[(uint)local_uint] = (ushort)symbol;
                            local_uint++;
                        }
                    }
                    cumulativeTotalArray_268[(uint)local_uint1] = (ushort)num3;
                }
                symbol++;
            }
        }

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
