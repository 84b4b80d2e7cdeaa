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
    private static void OnToolBarItemsChanged(BindableObject bindable, object oldValue, object newValue)
    {
        ((TToolBar)bindable).InitializeComponent();
    }

    // Array for setting buttons from
    public List<ToolBarItemT> Tabs {
        set
        {
            mainContainer.BindingContext = value;
        }
    }

    public TToolBar()
	{
        InitializeComponent();
	}
}
