using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Graphics;

namespace BelvoFen.GUI.Controls;

/// <summary>
/// Class to construct top tool bar items from string array
/// </summary>
public partial class TToolBar : ContentView
{
    public static readonly BindableProperty TabsProperty =
        BindableProperty.Create(nameof(Tabs), typeof(List<ToolBarItemT>), typeof(TToolBar), null, propertyChanged: OnToolBarItemsChanged);

    private static void OnToolBarItemsChanged(BindableObject bindable, object oldValue, object newValue)
    {
        BuildItems(((TToolBar)bindable).mainContainer, (List<ToolBarItemT>)newValue);
    }

    // One TToolBarItem per entry; a tap calls the entry's action with its index.
    internal static void BuildItems(Layout container, List<ToolBarItemT> tabs)
    {
        container.Children.Clear();
        int index = 0;
        foreach (ToolBarItemT tab in tabs ?? new List<ToolBarItemT>())
        {
            var item = new TToolBarItem(index++) { Text = tab.Text, ImageSource = tab.ImageSource };
            item.onItemClick += (sender, i) => tab.action?.Invoke(sender, i);
            container.Children.Add(item);
        }
    }

    // Array for setting buttons from
    public List<ToolBarItemT> Tabs {
        get => (List<ToolBarItemT>)GetValue(TabsProperty);
        set => SetValue(TabsProperty, value);
    }

    public TToolBar()
	{
        InitializeComponent();
	}
}
