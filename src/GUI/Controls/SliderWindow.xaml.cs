/*
 * A sliding side panel that a button toggles in and out and that passes on its slider, selector
 * and reset button as OnSectionSizeChange, OnSectionOrientation and OnSectionReset.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Layouts;

namespace BelvoFen.GUI.Controls;

/// <summary>
/// Class for creating a window with animated swapped slider
/// </summary>
public partial class SliderWindow : ContentView
{
    public event EventHandler<double> OnSectionSizeChange = null!;
    public event EventHandler<int> OnSectionOrientation = null!;
    public event EventHandler OnSectionReset = null!;

    public SliderWindow()
	{
        InitializeComponent();
    }

    private void ImageButton_Clicked(object sender, EventArgs e)
    {
        // A non-zero button offset counts as open, so a click during an unfinished animation is
        // taken as a close; opening moves the button to -350 and the border to 0.
        if(swapBtn.TranslationX!=0)
        {
            swapBtn.TranslateTo(0, 0);
            mainBorder.TranslateTo(350, 0, 250, Easing.Linear);
        }
        else
        {
            swapBtn.TranslateTo(-swapBtn.TranslationX - 350, 0);
            mainBorder.TranslateTo((-swapBtn.TranslationX - 350)+350, 0, 250, Easing.Linear);
        }
    }

    public void ShowPanel()
    {
        // Only opens: a panel already open is left as it is.
        if (swapBtn.TranslationX == 0)
        {
            swapBtn.TranslateTo(-swapBtn.TranslationX - 350, 0);
            mainBorder.TranslateTo((-swapBtn.TranslationX - 350) + 350, 0, 250, Easing.Linear);
        }
    }

    private void Slider_ValueChanged(object sender, ValueChangedEventArgs e)
    {
        OnSectionSizeChange?.Invoke(this, e.NewValue);
    }

    /// <summary>
    /// The selector's index is passed on unchanged.
    /// </summary>
    private void RadioSelector_OnSelectIndex(object sender, int e)
    {
        OnSectionOrientation?.Invoke(this, e);
    }

    private void Button_Clicked(object sender, EventArgs e)
    {
        OnSectionReset?.Invoke(this, EventArgs.Empty);
    }
}
