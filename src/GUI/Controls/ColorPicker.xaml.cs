using System;
using System.Diagnostics.CodeAnalysis;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace BelvoFen.GUI.Controls
{
    /// <summary>
    /// Class for using custom color picker
    /// </summary>
    public partial class ColorPicker : ContentView
    {
        public int SectionID { set => pickBtn.BindingContext = value; }

        // This event is triggered when user is moving on the color bars and choosing some color but he didn't clicked "Choose" button yet
        public event EventHandler<ColorSections> OnColorPick = null!;
        public event EventHandler<ColorSections> OnColorPickMoving = null!;

        /// <summary>
        /// This function sets selected color from GUI control with its RGB values from the C# code
        /// </summary>
        public Color SelectedColor
        {
            set
            {
                selectedColorRect.BackgroundColor = value;

                ColorToHSV(value, out float hue, out float saturation, out float thrash);

                try
                {
                    b1.ColorValue = value.Red;
                    g1.ColorValue = value.Green;
                    bar3.ColorValue = value.Blue;
                }
                catch { }
                finally 
                {
                    // After setting RGB values it updates colors in the HsvBar control 
                    bar3.SetHue = hue;

                    // Update value of RGB text box 
                    rgbLabel.Text = $"R:{(int)(value.Red * 255)} G:{(int)(value.Green * 255)} B:{(int)(value.Blue * 255)}";
                }

                try
                {
                    if (saturation < 0.1)
                    {
                        saturation = 1;
                        hue = 180;
                    }

                    bar1.SetHue = (float)(saturation * 0.6);
                    bar2.SetHue = hue;

                    if (bar1.ColorValue < 0)
                        bar1.ColorValue = 0;
                    else if (bar1.ColorValue > (float)(saturation * 0.6))
                        bar1.ColorValue = (float)(saturation * 0.6);

                    if (bar2.ColorValue < 1)
                        bar2.ColorValue = 1;
                    else if (bar2.ColorValue > hue)
                        bar2.ColorValue = hue;
                }
                catch { }

                // Event for loading final color in Color Section object (in C#)
                OnColorPick?.Invoke(this, new ColorSections(pickBtn.BindingContext as int? ?? 0, value));
            }
        }

        public ColorPicker()
        {
            InitializeComponent();
        }

        // It's triggered when any of the bars on the control is changed
        private void bar1_OnColorChange(object sender, float e)
        {
            Color color = Color.FromHsla(bar1.ColorValue, bar2.ColorValue, bar3.ColorValue, 1);
            selectedColorRect.BackgroundColor = color;

            rgbLabel.Text = $"R:{(int)(color.Red * 255)} G:{(int)(color.Green * 255)} B:{(int)(color.Blue * 255)}";

            r1.Text = Math.Round((color.Red * 255), 2).ToString();
            g1.ColorValue = color.Green;
            bar3.ColorValue = color.Blue;

            // Event for loading final color in Color Section object (in C#)
            OnColorPickMoving?.Invoke(this, new ColorSections(pickBtn.BindingContext as int? ?? 0, color));
        }

        private void bar2_OnColorChange(object sender, float e)
        {
            Color color = Color.FromHsla(bar1.ColorValue, bar2.ColorValue, bar3.ColorValue, 1);
            selectedColorRect.BackgroundColor = color;

            rgbLabel.Text = $"R:{(int)(color.Red * 255)} G:{(int)(color.Green * 255)} B:{(int)(color.Blue * 255)}";

            r1.Text = Math.Round((color.Red * 255), 2).ToString();
            g1.ColorValue = color.Green;
            bar3.ColorValue = color.Blue;

            // Event for loading final color in Color Section object (in C#)
            OnColorPickMoving?.Invoke(this, new ColorSections(pickBtn.BindingContext as int? ?? 0, color));
        }

        private void bar3_OnColorChange(object sender, float e)
        {
            Color color = Color.FromHsla(bar1.ColorValue, bar2.ColorValue, bar3.ColorValue, 1);
            selectedColorRect.BackgroundColor = color;

            r1.Text = Math.Round((color.Red * 255), 2).ToString();
            g1.ColorValue = color.Green;

            bar2.SetHue = e;

            // Event for loading final color in Color Section object (in C#)
            OnColorPickMoving?.Invoke(this, new ColorSections(pickBtn.BindingContext as int? ?? 0, color));
        }

        // Triggered when user is using the color picker first time
        private void pickBtn_Clicked(object sender, EventArgs e)
        {
            Color color = selectedColorRect.BackgroundColor;

            ColorToHSV(color, out float hue, out float saturation, out float thr);

            bar1.SetHue = (float)(saturation * 0.6);
            bar2.SetHue = hue;
            bar3.SetHue = hue;

            try
            {
                bar1.ColorValue = saturation * 0.6f;
                bar2.ColorValue = hue;
                bar3.ColorValue = hue;
                rgbLabel.Text = $"R:{(int)(color.Red * 255)} G:{(int)(color.Green * 255)} B:{(int)(color.Blue * 255)}";
                r1.Text = Math.Round((color.Red * 255), 2).ToString();
                g1.ColorValue = color.Green;
                bar3.ColorValue = color.Blue;
            }
            catch { }

            // Event for loading final color in Color Section object (in C#)
            OnColorPick?.Invoke(this, new ColorSections(pickBtn.BindingContext as int? ?? 0, color));
        }

        /// <summary>
        /// Converts RGB colors to HSV (Hue, Saturation, Value)
        /// </summary>
        /// <param name="color"></param>
        /// <param name="hue"></param>
        /// <param name="saturation"></param>
        /// <param name="value"></param>
        private void ColorToHSV(Color color, out float hue, out float saturation, out float value)
        {
            color.ToRgba(out byte red, out byte green, out byte blue, out byte alpha);
            int max = Math.Max(red, Math.Max(green, blue));
            int min = Math.Min(red, Math.Min(green, blue));

            hue = color.GetHue() * 360f;
            saturation = (max == 0) ? 0 : 1f - (1f * min / max);
            value = max / 255f;
        }

        // Function triggered when exact RGB values are changed and overwrite the saved values. It will change selected color
        private void r1_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (((Entry)sender).IsFocused)
            {
                try
                {
                    Color color = Color.FromRgb((double.Parse(r1.Text) / 255), (g1.ColorValue), (bar3.ColorValue));

                    ColorToHSV(color, out float hue, out float saturation, out float thr);

                    bar1.SetHue = (float)(saturation * 0.6);
                    bar2.SetHue = hue;
                    bar3.SetHue = hue;

                    selectedColorRect.BackgroundColor = color;
                    bar1.ColorValue = saturation * 0.6f;
                    bar2.ColorValue = hue;
                    bar3.ColorValue = color.Blue;

                    rgbLabel.Text = $"R:{(int)(selectedColorRect.BackgroundColor.Red * 255)} G:{(int)(selectedColorRect.BackgroundColor.Green * 255)} B:{(int)(selectedColorRect.BackgroundColor.Blue * 255)}";
                }
                catch { }
            }
        }
    }
}
