using Microsoft.Maui.Controls;

namespace BelvoFen.GUI.Controls;

/// <summary>
/// Class for creating a custom picker with icons and text
/// </summary>
public partial class CustomPiker : ContentView
{
    public CustomPiker()
	{
        InitializeComponent();
    }
}
