/*
 * Carries a summary of one loaded design: stitch point count, color count, width, height and a
 * format description, plus a table that maps file extensions to those descriptions.
 * StichPointsGDI.GetDesignInfo fills the numeric fields. It then picks designName by looking up
 * the trimmed file extension in formatNames.
 */
using System.Collections.Generic;

namespace BelvoFen.Classes.Drawing
{
    internal class DesignInfo
    {
        public int pointCount;
        public int colorCount;
        public double designWidth;
        public double designHeight;
        public string designName;
        /// <summary>
        /// Keys are lowercase extensions without a dot. The dictionary uses the default comparer,
        /// so lookups are case-sensitive and "DST" would not match. Several extensions share one
        /// description.
        /// </summary>
        public Dictionary<string, string> formatNames { get; private set; } = new Dictionary<string, string>();

        /// <summary>
        /// The numeric fields start at zero, and designName stays null until GetDesignInfo sets it.
        /// </summary>
        public DesignInfo()
        {
            pointCount = 0;
            colorCount = 0;
            designWidth = 0;
            designHeight = 0;
            formatNames["tef"] = "Threads Embroidery Software File";
            formatNames["dst"] = "Tajima DST Embroidery File";
            formatNames["xxx"] = "Singer Embroidery File";
            formatNames["exp"] = "Melco Expanded Embroidery File";
            formatNames["sew"] = "Janome Embroidery File";
            formatNames["pes"] = "Bernina/Babylock Embroidery File";
            formatNames["pcs"] = "Pfaff Embroidery File";
            formatNames["jef"] = "Janome Embroidery File";
            formatNames["hus"] = "Husqavarna Embroidery File";
            formatNames["csd"] = "Poem Embroidery File";
            formatNames["dsb"] = "Barudan Embroidery File";
            formatNames["dsz"] = "Barudan Embroidery File";
            formatNames["inb"] = "Inbro Embroidery File";
            formatNames["ksm"] = "Pfaff Embroidery File";
            formatNames["sst"] = "SWF/Sunstar Embroidery File";
            formatNames["pcm"] = "PCM Embroidery File";
            formatNames["pec"] = "Babylock Embroidery File";
            formatNames["phb"] = "Brother Embroidery File";
            formatNames["plt"] = "PLT Embroidery File";
            formatNames["shv"] = "SHV Embroidery File";
            formatNames["tap"] = "TAP Embroidery File";
            formatNames["u01"] = "U01 Embroidery File";
            formatNames["emd"] = "EMD Embroidery File";
        }
    }
}
