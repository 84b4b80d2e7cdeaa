/*
 * Keeps four display settings in memory and mirrors them in platform Preferences. The constructor
 * sets per-device defaults and then overlays any stored values through LoadSettings; SaveSettings
 * writes all four values and reloads them, and ResetSettings deletes the stored keys and copies
 * defaults from a fresh instance. After each of these calls the properties equal the stored
 * values, or the defaults where nothing is stored.
 */
using System.Collections.Generic;

namespace BelvoFen.Classes
{
    public class SettingsManager
    {
        /// <summary>
        /// Preferences key names; renaming one leaves previously stored values unread, so the
        /// defaults would return.
        /// </summary>
        private const string OptimizeEdgeDrawingKey = "OptimizeEdgeDrawing";
        private const string SectionColorChangeDuringPickerKey = "SectionColorChangeDuringPicker";
        private const string ShowCrossHairsKey = "ShowCrossHairs";
        private const string ShowDesignBoxKey = "ShowDesignBox";

        public bool OptimizeEdgeDrawing { get; set; }
        public bool SectionColorChangeDuringPicker { get; set; }
        public bool ShowCrossHairs { get; set; }
        public bool ShowDesignBox { get; set; }

        public SettingsManager()
        {
            OptimizeEdgeDrawing = false;
            SectionColorChangeDuringPicker = true;
            ShowCrossHairs = true;
            ShowDesignBox = true;

            // Phones and tablets both turn on OptimizeEdgeDrawing; phones also turn off
            // SectionColorChangeDuringPicker, and other idioms keep the values above.
            if (DeviceInfo.Current.Idiom == DeviceIdiom.Phone)
            {
                SectionColorChangeDuringPicker = false;
                OptimizeEdgeDrawing = true;
            } else if (DeviceInfo.Current.Idiom == DeviceIdiom.Tablet)
            {
                SectionColorChangeDuringPicker = true;
                OptimizeEdgeDrawing = true;
            }
            LoadSettings();
        }

        public void LoadSettings()
        {
            // A stored value always wins; the current property value is only the fallback, which
            // is why the defaults must be set before this runs.
            OptimizeEdgeDrawing = Preferences.Get(OptimizeEdgeDrawingKey, OptimizeEdgeDrawing);
            SectionColorChangeDuringPicker = Preferences.Get(SectionColorChangeDuringPickerKey, SectionColorChangeDuringPicker);
            ShowCrossHairs = Preferences.Get(ShowCrossHairsKey, ShowCrossHairs);
            ShowDesignBox = Preferences.Get(ShowDesignBoxKey, ShowDesignBox);
        }

        public void SaveSettings(bool optimizeEdgeDrawing, bool sectionColorChangeDuringPicker, bool showCrossHairs, bool showDesignBox)
        {
            // The parameters go straight to storage; the closing LoadSettings copies them into the
            // properties.
            Preferences.Set(OptimizeEdgeDrawingKey, optimizeEdgeDrawing);
            Preferences.Set(SectionColorChangeDuringPickerKey, sectionColorChangeDuringPicker);
            Preferences.Set(ShowCrossHairsKey, showCrossHairs);
            Preferences.Set(ShowDesignBoxKey, showDesignBox);
            LoadSettings();
        }

        /// <summary>
        /// Removes the keys and takes the per-device defaults from a new manager, which finds no
        /// stored value, so LoadSettings falls back to those defaults.
        /// </summary>
        public void ResetSettings()
        {
            Preferences.Remove(OptimizeEdgeDrawingKey);
            Preferences.Remove(SectionColorChangeDuringPickerKey);
            Preferences.Remove(ShowCrossHairsKey);
            Preferences.Remove(ShowDesignBoxKey);
            var defaults = new SettingsManager();
            OptimizeEdgeDrawing = defaults.OptimizeEdgeDrawing;
            SectionColorChangeDuringPicker = defaults.SectionColorChangeDuringPicker;
            ShowCrossHairs = defaults.ShowCrossHairs;
            ShowDesignBox = defaults.ShowDesignBox;
            LoadSettings();
        }
    }
}
