/*
 * A section tab whose bindable properties push their values into child views through change
 * callbacks: the ID or text into the label l1, the colour or stitch flag into the background of
 * sectionGdc, and a Viewer2DSections object into that view as its drawable. A tap raises
 * OnSectionColorPick carrying the current SectionID and SectionColor.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using NViewer2D;

namespace BelvoFen.GUI.Controls;

/// <summary>
/// This class is custom visible item in Color Sections Panel control
/// </summary>
public partial class SectionTabItem : ContentView
{
    // Triggered when Section RGB color is changed by user
    public event EventHandler<ColorSections> OnSectionColorPick = null!;

    // Custom binding parameters
    private static void OnSectionIDChanged(BindableObject bindable, object oldValue, object newValue)
    {
        ((SectionTabItem)bindable).l1.Text = $"{((int)newValue)}";
    }
    /// <summary>
    /// Shares l1 with SectionID, so whichever of the two changed last is shown.
    /// </summary>
    private static void OnTextChanged(BindableObject bindable, object oldValue, object newValue)
    {
        ((SectionTabItem)bindable).l1.Text = $"{((string)newValue)}";
    }
    private static void OnColorChanged(BindableObject bindable, object oldValue, object newValue)
    {
        ((SectionTabItem)bindable).sectionGdc.BackgroundColor = (Color)newValue;
    }
    /// <summary>
    /// Writes the same background as SectionColor: true paints black and false clears it to
    /// transparent, dropping any section colour until SectionColor changes again.
    /// </summary>
    private static void OnStichModesChanged(BindableObject bindable, object oldValue, object newValue)
    {
        ((SectionTabItem)bindable).sectionGdc.BackgroundColor = (bool)newValue ? Colors.Black : Colors.Transparent;
    }

    // The section's own drawing is the tab's drawable; the section redraws through the view.
    private static void OnViewer2DSectionsForBindingChanged(BindableObject bindable, object oldValue, object newValue)
    {
        var tab = (SectionTabItem)bindable;
        tab.sectionGdc.Drawable = (Viewer2DSections)newValue;
        // A null value leaves the drawable null and skips the back-link.
        if (newValue is Viewer2DSections sections)
            sections.mGUICtrl = tab.sectionGdc;
    }

    /// <summary>
    /// Callbacks run only when a new value differs from the current one, so these defaults (0,
    /// empty text, transparent, false, null) never reach the child views on their own.
    /// </summary>
    public static readonly BindableProperty SectionIDProperty = BindableProperty.Create(nameof(SectionID), typeof(int), typeof(SectionTabItem), 0, propertyChanged: OnSectionIDChanged);
    public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(SectionTabItem), "", propertyChanged: OnTextChanged);
    public static readonly BindableProperty SectionColorProperty = BindableProperty.Create(nameof(SectionColor), typeof(Color), typeof(SectionTabItem), Colors.Transparent, propertyChanged: OnColorChanged);
    public static readonly BindableProperty StichModesProperty = BindableProperty.Create(nameof(StichModes), typeof(bool), typeof(SectionTabItem), false, propertyChanged: OnStichModesChanged);
    public static readonly BindableProperty Viewer2DSectionsForBindingProperty = BindableProperty.Create(nameof(Viewer2DSectionsForBinding), typeof(Viewer2DSections), typeof(SectionTabItem), null, propertyChanged: OnViewer2DSectionsForBindingChanged);

    public Viewer2DSections Viewer2DSectionsForBinding { get => (Viewer2DSections)GetValue(Viewer2DSectionsForBindingProperty); set => SetValue(Viewer2DSectionsForBindingProperty, value); }

    /// <summary>
    /// A plain setter rather than a bindable property, so it cannot be the target of a XAML binding
    /// and cannot be read back.
    /// </summary>
    public bool Visible { set => mainBorder.IsVisible = value; }
    public int SectionID { get => (int)GetValue(SectionIDProperty); set => SetValue(SectionIDProperty, value); }
    public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
    public Color SectionColor { get => (Color)GetValue(SectionColorProperty); set => SetValue(SectionColorProperty, value); }
    public bool StichModes { get => (bool)GetValue(StichModesProperty); set => SetValue(StichModesProperty, value); }

    public SectionTabItem()
	{
        InitializeComponent();
    }

    /// <summary>
    /// Trigger when color picker was clicked
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void TapGestureRecognizer_Tapped(object sender, TappedEventArgs e)
    {
        // Built from the bound property values at tap time; Text is not included.
        OnSectionColorPick?.Invoke(this, new ColorSections { SectionId = SectionID, SectionColor = SectionColor });
    }
}
