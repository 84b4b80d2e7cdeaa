/*
 * Reads a text file line by line into StichPoint records and section colors appended to the
 * caller's lists. A line starting with PD adds a NORMAL point for each complete x,y pair; a line
 * starting with PU with exactly one pair adds a COLORCHANGE point there and opens a new section
 * colored by MakeRandomColor. Coordinates are absolute, parsed with the invariant culture,
 * truncated to int and, unlike the binary readers, not negated. Other lines are ignored.
 */
using BelvoFen.Classes.Drawing;

namespace BelvoFen.Classes.Import;
using Microsoft.Maui.Graphics;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

public class PLTImport
{
    const int CMD = 2;
    const int COLORCHANGE = 2;
    const int NEEDLEUP = 9;
    const int NORMAL = 1;
    const int YPOS = 0;
    const int XPOS = 1;
    const int TRIM = 10;

    /// <summary>
    /// Does nothing when the file is missing. An IOException while reading leaves only the first
    /// section color added, while a FormatException from a malformed number or any other error
    /// propagates, keeping the points added before it.
    /// </summary>
    public static void LoadPLTFile(string filePath, ref List<StichPoint> stichPoints, ref List<Color> sections)
    {
        float Xpos = 0;
        float Ypos = 0;
        int colorIdx = 1;
        int colorMapIndex = 0;

        if (File.Exists(filePath))
        {
            try
            {
                Color color = MakeRandomColor(colorIdx);
                sections.Add(color);
                string[] file = null;
                // retried is true only when the whole file was read; on IOException the loop is
                // skipped, so no points are added.
                bool retried = true;
                try
                {
                    file = File.ReadAllLines(filePath);
                }
                catch (IOException e)
                {
                    retried = false;
                }
                int count = 0;
                if (retried)
                {
                    foreach (string inputSplit in file)
                    {
                        count++;
                        // The 800000 cap counts lines, not points, so one PD line with many pairs
                        // counts once.
                        if (count > 800000)
                        {
                            break;
                        }
                        double dX = 0.0;
                        if (inputSplit.StartsWith("PD"))
                        {
                            //PenDown: a stitch for each x,y pair (none when the pen only goes down)
                            string[] xySplit = inputSplit.Substring(2).TrimEnd(';').Split(',');
                            // PD12.7,20,-3.9,4; splits into 12.7, 20, -3.9 and 4 and gives points
                            // (12, 20) and (-3, 4), since the int cast truncates toward zero; a
                            // trailing lone value is ignored.
                            for (int pair = 0; pair + 1 < xySplit.Length; pair += 2)
                            {
                                dX = double.Parse(xySplit[pair], CultureInfo.InvariantCulture);
                                double dY = double.Parse(xySplit[pair + 1], CultureInfo.InvariantCulture);
                                Xpos = (float)dX;
                                Ypos = (float)dY;

                                StichPoint stichPointPlot = new StichPoint();
                                stichPointPlot.pointType = NORMAL;
                                stichPointPlot.x = (int)Xpos;
                                stichPointPlot.y = (int)Ypos;
                                stichPointPlot.pointColor = color;
                                stichPointPlot.colorMapIndex = colorMapIndex;
                                stichPoints.Add(stichPointPlot);
                            }
                        }
                        else if (inputSplit.StartsWith("PU"))
                        {
                            //Pen Up
                            string[] xySplit = inputSplit.Substring(2).Split(',');
                            // Only a PU line with exactly one pair counts: PU10,20; gives a point
                            // at (10, 20), while PU; (one part) or a line with two pairs is
                            // skipped with no color change. Only the y part has its semicolon
                            // trimmed.
                            if (xySplit.Length == 2)
                            {
                                string yPart = xySplit[1].TrimEnd(';');
                                dX = double.Parse(xySplit[0], CultureInfo.InvariantCulture);
                                double dY = double.Parse(yPart, CultureInfo.InvariantCulture);
                                Xpos = (float)dX;
                                Ypos = (float)dY;

                                // Each counted pen-up opens a new section, so a file alternating
                                // PU and PD lines gets a new color per PU, cycling through entries
                                // colorIdx % 39.
                                int pointType = COLORCHANGE;
                                colorIdx++;
                                color = MakeRandomColor((colorIdx) % (39));
                                sections.Add(color);
                                colorMapIndex++;
                                StichPoint stichPoint = new StichPoint();
                                stichPoint.pointType = pointType;
                                stichPoint.x = (int)Xpos;
                                stichPoint.y = (int)Ypos;
                                stichPoint.pointColor = color;
                                stichPoint.colorMapIndex = colorMapIndex;
                                stichPoints.Add(stichPoint);

                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Exceptions are rethrown unchanged; points and colors added before the failure
                // stay in the caller's lists.
                throw;
            }
        }
    }

    /// <summary>
    /// Fixed 40-entry lookup: equal indexes give equal colors, and indexes outside 0..39 throw.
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
