using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Graphics;

namespace BelvoFen.GUI.Controls;

/// <summary>
/// Class to construct side tool bar items from string array
/// </summary>
public partial class SideToolBar : ContentView
{
    public static readonly BindableProperty TabsProperty =
        BindableProperty.Create(nameof(Tabs), typeof(List<ToolBarItemT>), typeof(SideToolBar), null, propertyChanged: OnToolBarItemsChanged);

    // One icon per entry, built as on the top tool bar.
    private static void OnToolBarItemsChanged(BindableObject bindable, object oldValue, object newValue)
    {
        TToolBar.BuildItems(((SideToolBar)bindable).mainContainer, (List<ToolBarItemT>)newValue);
    }

    // Array for setting buttons from
    public List<ToolBarItemT> Tabs {
        get => (List<ToolBarItemT>)GetValue(TabsProperty);
        set => SetValue(TabsProperty, value);
    }

    public SideToolBar()
	{
        InitializeComponent();
	}
}
