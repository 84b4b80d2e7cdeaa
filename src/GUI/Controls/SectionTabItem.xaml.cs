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
    private static void OnTextChanged(BindableObject bindable, object oldValue, object newValue)
    {
        ((SectionTabItem)bindable).l1.Text = $"{((string)newValue)}";
    }
    private static void OnColorChanged(BindableObject bindable, object oldValue, object newValue)
    {
        ((SectionTabItem)bindable).sectionGdc.BackgroundColor = (Color)newValue;
    }
    private static void OnStichModesChanged(BindableObject bindable, object oldValue, object newValue)
    {
        ((SectionTabItem)bindable).sectionGdc.BackgroundColor = (bool)newValue ? Colors.Black : Colors.Transparent;
    }

    private static void OnViewer2DSectionsForBindingChanged(BindableObject bindable, object oldValue, object newValue)
    {
        ((SectionTabItem)bindable).Viewer2DSectionsForBinding = ((Viewer2DSections)newValue);
    }

    public Viewer2DSections Viewer2DSectionsForBinding { get; private set; } = new Viewer2DSections();

    public bool Visible { set => mainBorder.IsVisible = (bool)value; }
    public int SectionID { set => this.BindingContext = value; }
    public string Text { set => this.BindingContext = value; }
    public Color SectionColor { set => this.BindingContext = value; }
    public bool StichModes { set => this.BindingContext = value; }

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
        OnSectionColorPick?.Invoke(this, new ColorSections((int)mainBorder.BindingContext, (Color)sectionGdc.BackgroundColor));
    }

    /// <summary>
    /// Triggered when user is changing/choosing color for section and allows selecting colors for section
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void TapGestureRecognizer_Tapped_1(object sender, TappedEventArgs e)
    {
        BindableProperty[] properties = Viewer2DSections.GetBindableProperties();
        BindableProperty currentProperty = properties[(int)this.BindingContext];
        Viewer2DSections parsedInstance = Viewer2DSectionsForBinding;
        if(currentProperty != null && currentProperty.ReturnType == typeof(bool)) 
        {

            if ((bool)parsedInstance[currentProperty]!)
            {
                sectionGdc.BackgroundColor = Colors.Transparent;
                parsedInstance[currentProperty] = false;
                Logger.Write($"Trying to set: {currentProperty.ReturnType} {currentProperty.PropertyName} = {parsedInstance[currentProperty]}");
                Viewer2DSectionsForBinding = parsedInstance;
            }
            else
            {
                sectionGdc.BackgroundColor = Colors.White;
                parsedInstance[currentProperty] = true;
                Logger.Write($"Trying to set: {currentProperty.ReturnType} {currentProperty.PropertyName} = {parsedInstance[currentProperty]}");
                Viewer2DSectionsForBinding = parsedInstance;
            }
        }
        else
        {
            OnSectionColorPick?.Invoke(this, new ColorSections(-255, Colors.Transparent));
            parsedInstance[currentProperty!] = null;
            Viewer2DSectionsForBinding = parsedInstance;
        }
    }
}
