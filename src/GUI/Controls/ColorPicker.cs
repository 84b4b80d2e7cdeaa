/*
 * Lets a user pick a color with three bars that hold hue, saturation and value as fractions from 0
 * to 1, plus r1, g1 and b1 text that mirrors those numbers. Each bar handler rebuilds
 * selectedColor from the bar values. It then repaints the preview rectangle through the shared
 * brush, updates its text and the 0–255 RGB label, and raises OnColorPickMoving. Only the pick
 * button raises OnColorPick. The manual flag is set while code writes the text, so the text-change
 * handler ignores those writes. SectionID is copied into every event payload.
 */
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Graphics;
using System;

namespace BelvoFen.GUI.Controls;

public partial class ColorPicker : ContentView
{
    public int SectionID { get; set; }

    public event EventHandler<ColorSections>? OnColorPick;

    public event EventHandler<ColorSections>? OnColorPickMoving;

    /// <summary>
    /// Starts as white until the setter runs or a bar moves.
    /// </summary>
    Color selectedColor = Colors.White;

    public Color SelectedColor
    {
        get
        {
            return selectedColor;
        }

        set
        {
            // Set before the text is written so the text-change handler returns early instead of
            // reparsing the rounded values and overwriting the bars.
            manual = true;
            selectedColor = value;

            ColorToHSV(selectedColor, out float h, out float s, out float v);

            // The bars take 0–1 fractions, so degrees are divided by 360; for pure green h is 120
            // and the hue bar gets 0.333.
            bar1.ColorValue = h / 360.0f;
            bar2.SetHue = h / 360.0f;
            bar2.ColorValue = s;
            bar3.SetHue = h / 360.0f;
            bar3.ColorValue = v;


            brush.Color = selectedColor;
            selectedColorRect.Fill = brush;

            // The text shows the same fractions rounded to two places, so pure green shows 0.33, 1
            // and 1.
            r1.Text = Math.Round(System.Math.Clamp(h / 360.0f, 0.0, 1.0), 2).ToString();
            g1.Text = Math.Round(System.Math.Clamp(s, 0.0, 1.0), 2).ToString();
            b1.Text = Math.Round(System.Math.Clamp(v, 0.0, 1.0), 2).ToString();
            // Each channel is truncated rather than rounded, so a channel of 0.5 shows 127.
            rgbLabel.Text = $"R={(int)(selectedColor.Red * 255)} G={(int)(selectedColor.Green * 255)} B={(int)(selectedColor.Blue * 255)}";


            manual = false;
        }
    }
    /// <summary>
    /// One brush is reused, and Fill is reassigned after each color change.
    /// </summary>
    SolidColorBrush brush = new SolidColorBrush();

    public ColorPicker()
    {
        InitializeComponent();
    }

    bool manual = false;

    private void bar1_OnColorChange(object sender, float e)
    {
        manual = true;

        bar2.SetHue = e;
        bar3.SetHue = e;

        // Hue comes from the event argument, while saturation and value come from the other two
        // bars.
        selectedColor = Color.FromHsv(e, bar2.ColorValue, bar3.ColorValue);

        brush.Color = selectedColor;
        selectedColorRect.Fill = brush;

        r1.Text = Math.Round(System.Math.Clamp(e, 0.0, 1.0), 2).ToString();
        rgbLabel.Text = $"R={(int)(selectedColor.Red * 255)} G={(int)(selectedColor.Green * 255)} B={(int)(selectedColor.Blue * 255)}";

        // The event color reads bar1.ColorValue rather than e.
        Color oColor = Color.FromHsv(bar1.ColorValue, bar2.ColorValue, bar3.ColorValue);
        OnColorPickMoving?.Invoke(this, new ColorSections
        {
            SectionId = SectionID,
            SectionColor = oColor
        });

        manual = false;
    }

    private void bar2_OnColorChange(object sender, float e)
    {
        manual = true;

        // All three components are read from the bars, and e is used only for the text.
        selectedColor = Color.FromHsv(bar1.ColorValue, bar2.ColorValue, bar3.ColorValue);
        brush.Color = selectedColor;
        selectedColorRect.Fill = brush;

        g1.Text = Math.Round(System.Math.Clamp(e, 0.0, 1.0), 2).ToString();
        rgbLabel.Text = $"R={(int)(selectedColor.Red * 255)} G={(int)(selectedColor.Green * 255)} B={(int)(selectedColor.Blue * 255)}";

        Color oColor = Color.FromHsv(bar1.ColorValue, bar2.ColorValue, bar3.ColorValue);
        OnColorPickMoving?.Invoke(this, new ColorSections
        {
            SectionId = SectionID,
            SectionColor = oColor
        });

        manual = false;
    }

    private void bar3_OnColorChange(object sender, float e)
    {
        manual = true;

        selectedColor = Color.FromHsv(bar1.ColorValue, bar2.ColorValue, bar3.ColorValue);
        brush.Color = selectedColor;
        selectedColorRect.Fill = brush;

        b1.Text = Math.Round(System.Math.Clamp(e, 0.0, 1.0), 2).ToString();
        rgbLabel.Text = $"R={(int)(selectedColor.Red * 255)} G={(int)(selectedColor.Green * 255)} B={(int)(selectedColor.Blue * 255)}";

        Color oColor = Color.FromHsv(bar1.ColorValue, bar2.ColorValue, bar3.ColorValue);
        OnColorPickMoving?.Invoke(this, new ColorSections
        {
            SectionId = SectionID,
            SectionColor = oColor
        });

        manual = false;
    }

    private void pickBtn_Clicked(object sender, EventArgs e)
    {
        // Builds the color from the current bar values and leaves selectedColor untouched.
        Color oColor = Color.FromHsv(bar1.ColorValue, bar2.ColorValue, bar3.ColorValue);
        OnColorPick?.Invoke(this, new ColorSections
        {
            SectionId = SectionID,
            SectionColor = oColor
        });
    }

    /// <summary>
    /// Gives hue in degrees from 0 to 360, with saturation and value from 0 to 1. For r=1, g=0.5,
    /// b=0: max is 1 and delta is 1, hue is 0.5 × 60 = 30, and saturation and value are both 1.
    /// </summary>
    void ColorToHSV(Color color, out float hue, out float saturation, out float value)
    {
        // Convert Color to HSV
        float r = color.Red;
        float g = color.Green;
        float b = color.Blue;

        float max = Math.Max(r, Math.Max(g, b));
        float min = Math.Min(r, Math.Min(g, b));
        float delta = max - min;

        hue = 0.0f;
        saturation = 0.0f;
        value = max;

        // A gray has a delta of 0 and keeps hue 0, which avoids a division by zero.
        if (delta != 0)
        {
            if (max == r)
            {
                hue = (g - b) / delta;
            }
            else if (max == g)
            {
                hue = ((b - r) / delta) + 2.0f;
            }
            else if (max == b)
            {
                hue = ((r - g) / delta) + 4.0f;
            }

            hue *= 60.0f; // Convert to degrees
            // A red-dominant color with b > g gives a negative result; r=1, g=0, b=0.5 gives -30,
            // which wraps to 330.
            if (hue < 0)
                hue += 360.0f;
        }

        // Black keeps saturation 0 rather than dividing by zero.
        if (max != 0)
        {
            saturation = delta / max;
        }
    }


    private void r1_TextChanged(object sender, TextChangedEventArgs e)
    {
        if (manual)
        {
            return;
        }

        // Skips the update while any of the three text fields is still null.
        if (r1 == null || g1 == null || b1 == null)
        {
            return;
        }
        // A hue that parses resets the saturation and value bars to 1 before the other two texts
        // are parsed, so a text that no longer parses leaves its bar at 1.
        if (float.TryParse(r1.Text, out float hue))
        {
            bar1.ColorValue = System.Math.Clamp(hue, 0f, 1.0f);
            bar2.SetHue = System.Math.Clamp(hue, 0f, 1.0f);
            bar3.SetHue = System.Math.Clamp(hue, 0f, 1.0f);

            bar3.ColorValue = 1.0f;
            bar2.ColorValue = 1.0f;
        }

        if (float.TryParse(g1.Text, out float saturation))
        {
            bar2.ColorValue = System.Math.Clamp(saturation, 0f, 1.0f);
        }
        if (float.TryParse(b1.Text, out float brightness))
        {
            bar3.ColorValue = System.Math.Clamp(brightness, 0f, 1.0f);
        }

        // Typed edits raise no event and only refresh the preview and the RGB label.
        selectedColor = Color.FromHsv(bar1.ColorValue, bar2.ColorValue, bar3.ColorValue);
        brush.Color = selectedColor;
        selectedColorRect.Fill = brush;
        rgbLabel.Text = $"R={(int)(selectedColor.Red * 255)} G={(int)(selectedColor.Green * 255)} B={(int)(selectedColor.Blue * 255)}";
    }
}
