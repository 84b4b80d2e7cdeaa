/*
 * Fills mainContainer with one SectionTabItem per entry of the bound Sections collection, copying
 * each entry's Text and SectionColor. The rebuild runs only when a different collection is
 * assigned to Sections. Adding to or removing from the current collection does not rerun it,
 * because no collection-change handler is attached.
 */
using System.Collections.ObjectModel;
using Microsoft.Maui.Controls;
using NViewer2D;
using System.Timers;

namespace BelvoFen.GUI.Controls;

public partial class ColorSectionPanel : ContentView
{
    public static readonly BindableProperty SectionsProperty =
		BindableProperty.Create("Sections", typeof(ObservableCollection<ColorSections>), typeof(ColorSectionPanel),
			new ObservableCollection<ColorSections>(),
			BindingMode.OneWay,
			propertyChanged: OnToolBarItemsChanged);
	public ObservableCollection<ColorSections> Sections
	{
		get { return (ObservableCollection<ColorSections>)GetValue(SectionsProperty); }
		set { SetValue(SectionsProperty, value); }
	}

	/// <summary>
	/// This field is static, so every panel shares it, and each Sections change on any panel
	/// overwrites it with the newest collection.
	/// </summary>
	static ObservableCollection<ColorSections>	_items= new ObservableCollection<ColorSections>();

	public ColorSectionPanel()
	{
		InitializeComponent();
	}

	private static void OnToolBarItemsChanged(BindableObject bindable, object oldValue, object newValue)
	{
		ColorSectionPanel view = (ColorSectionPanel)bindable;

		_items = (ObservableCollection<ColorSections>)newValue;
		view.mainContainer.Children.Clear();

		int inc = 0;

		foreach (ColorSections section in _items)
		{
			SectionTabItem item = new SectionTabItem()
			{
				Text = section.Text,
				SectionColor= section.SectionColor

            };

			view.mainContainer.Children.Add(item);

			inc++;
		}
	}
}
