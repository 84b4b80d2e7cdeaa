/*
 * Holds fixed display strings for an about screen: title, version label, info link and
 * description.
 */
using System;

namespace BelvoFen.Classes.Models
{
    class About
    {
        public string Title => "TordaVio for all platforms!";
        public string Version => "Version:       1.0.0.1";
        public string MoreInfoUrl => "https://www.stitchstudio.example";
        public string Message => "Cross Platform Theads Embroidary Studio.";
    }
}
