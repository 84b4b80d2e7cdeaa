using Microsoft.Maui.Controls;

namespace BelvoFen.GUI.Viwes;

/// <summary>
/// Class for using custom color picker
/// </summary>
public partial class PickerPageCustom : ContentPage
{
	public PickerPageCustom()
	{
		InitializeComponent();
	}
}
