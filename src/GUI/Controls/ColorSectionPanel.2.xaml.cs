using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Graphics;

namespace BelvoFen.GUI.Controls;

/// <summary>
/// Class for using custom Color Section list with all color controls
/// </summary>
public partial class ColorSectionPanel : ContentView
{
    private static void OnToolBarItemsChanged(BindableObject bindable, object oldValue, object newValue)
    {
        ((ColorSectionPanel)bindable).InitializeComponent();
    }

    // List of secrion object to visualize
    public ObservableCollection<ColorSections> Sections
    { 
        set
        {
            mainContainer.BindingContext = value;
        }
    }

    public ColorSectionPanel()
	{
        InitializeComponent();
    }
}
