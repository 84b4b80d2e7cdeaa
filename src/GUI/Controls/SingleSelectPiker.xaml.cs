/*
 * A content view that does nothing beyond loading its XAML-defined layout.
 */
namespace BelvoFen.GUI.Controls;

public partial class CustomPiker : ContentView
{
	public CustomPiker()
	{
		InitializeComponent();
	}
}
