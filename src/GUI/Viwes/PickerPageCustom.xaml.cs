/*
 * MAUI page code-behind whose constructor only loads its XAML-defined layout.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;


namespace BelvoFen.GUI.Viwes;

public partial class PickerPageCustom : ContentPage
{
	public PickerPageCustom()
	{
		this.InitializeComponent();
	}
}
