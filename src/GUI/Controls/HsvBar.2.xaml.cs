/*
 * A draggable horizontal bar whose thumb position stands for one float value kept in
 * BindingContext. Code sets that value through ColorValue, which moves the thumb, and sets the
 * drawn gradient through Typer and SetHue, which are passed to HsvSlider and followed by a redraw.
 * User drags go through the pan handler, which keeps the thumb inside the bar, turns its centre
 * into a value and raises OnColorChange while the drag is starting or running.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Microsoft.Maui.Controls;

namespace BelvoFen.GUI.Controls;

/// <summary>
/// This class is used in Color Picker control to set and get HSV values
/// </summary>
public partial class HsvBar : ContentView
{
    /// <summary>
    /// Passed with every SetHue call, so Typer must be set before SetHue for the redraw to use it.
    /// </summary>
    private byte typer;

    public byte Typer { set => typer = value; }
    public float SetHue
    {
        set
        {
            HsvSlider.SetHue((float)value, typer);
            drawGdc.Invalidate();
        }
    }

    // Triggered when some of the bars are cahnged by user
    public event EventHandler<float> OnColorChange = null!;

    /// <summary>
    /// Reads back as 0 whenever BindingContext holds no float. The setter maps 1 to 180 onto thumb
    /// offsets 0 to Width minus thumb width, clamped: with Width 200 and a 20-wide thumb, 90.5
    /// gives 89.5 × 180 / 179 = 90.
    /// </summary>
    public float ColorValue
    {
        get => this.BindingContext as float? ?? 0;
        set
        {
            this.BindingContext = value;

            float valueC = (float)value - 1;
            double maxWidth = this.Width - thumb.Width;

            double newX = Math.Clamp(valueC * maxWidth / 179, 0, maxWidth);

            thumb.TranslationX = newX;
        }
    }

    public HsvBar()
	{
        InitializeComponent();
    }

    // Triggered when user clicks and then start dragging cursor on the HSV bar
    private void PanGestureRecognizer_PanUpdated(object sender, PanUpdatedEventArgs e)
    {
        switch (e.StatusType)
        {
            case GestureStatus.Started:
                try
                {
                    // TotalX is the offset since the pan began, not a step, so the thumb follows
                    // it only while inside the bar; otherwise it is snapped to the nearer edge.
                    if (thumb.TranslationX >= 0 && thumb.TranslationX + thumb.Width <= this.Width)
                    {
                        thumb.TranslationX = e.TotalX;
                        if (thumb.TranslationX < 0)
                            thumb.TranslationX = 0;
                        if (thumb.TranslationX + thumb.Width > this.Width)
                            thumb.TranslationX = this.Width - thumb.Width;
                        else
                            thumb.TranslationX = e.TotalX;
                    }
                    else
                    {
                        if (thumb.TranslationX < 0)
                            thumb.TranslationX = 0;
                        else
                            thumb.TranslationX = this.Width - thumb.Width;
                    }
                }
                catch { }
                break;
            case GestureStatus.Running:
                try
                {
                    if (thumb.TranslationX >= 0 && thumb.TranslationX + thumb.Width <= this.Width)
                        thumb.TranslationX = e.TotalX;
                    else
                    {
                        if (thumb.TranslationX < 0)
                            thumb.TranslationX = 0;
                        else
                            thumb.TranslationX = this.Width - thumb.Width;
                    }
                }
                catch { }
                break;
            case GestureStatus.Canceled:
                try
                {
                    if (thumb.TranslationX >= 0 && thumb.TranslationX + thumb.Width <= this.Width)
                        thumb.TranslationX = e.TotalX;
                    else
                    {
                        if (thumb.TranslationX < 0)
                            thumb.TranslationX = 0;
                        else
                            thumb.TranslationX = this.Width - thumb.Width;
                    }
                }
                catch { }
                break;
        }

        // Maps the thumb centre to 1 to 360 across the full width: Width 200 with a 20-wide thumb
        // at offset 90 gives 100 / 200 × 359 + 1 = 180.5.
        double x = (thumb.TranslationX + thumb.Width / 2) / this.Width * 359.0 + 1;
        this.BindingContext = (float)x;

        // Completed and Canceled still store the value above but raise no event.
        switch (e.StatusType)
        {
            case GestureStatus.Started:
                OnColorChange?.Invoke(this, (float)x);
                break;
            case GestureStatus.Running:
                OnColorChange?.Invoke(this, (float)x);
                break;
        }
    }

    // Triggered when pointer pressed
    private void PointerGestureRecognizer_PointerPressed(object sender, PointerEventArgs e)
    {
    }

    private void TapGestureRecognizer_Tapped(object sender, TappedEventArgs e)
    {
    }
}
