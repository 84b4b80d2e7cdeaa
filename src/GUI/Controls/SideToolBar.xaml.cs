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
    private static void OnToolBarItemsChanged(BindableObject bindable, object oldValue, object newValue)
    {
        ((SideToolBar)bindable).InitializeComponent();
    }

    // Array for setting buttons from
    public List<ToolBarItemT> Tabs {
        set
        {
            mainContainer.BindingContext = value;
        }
    }

    public SideToolBar()
	{
        InitializeComponent();
	}


    private void TToolBarItem_onItemClick0(object sender, int e)
    {
        fileOpenPanel.ShowFileSelector((TToolBarItem)sender);
    }
    private void TToolBarItem_onItemClick1(object sender, int e)
    {

    }
    private void TToolBarItem_onItemClick2(object sender, int e)
    {

    }
    private void TToolBarItem_onItemClick3(object sender, int e)
    {

    }
    private void TToolBarItem_onItemClick4(object sender, int e)
    {

    }
    private void TToolBarItem_onItemClick5(object sender, int e)
    {

    }
    private void TToolBarItem_onItemClick6(object sender, int e)
    {

    }
    private void TToolBarItem_onItemClick7(object sender, int e)
    {

    }
    private void TToolBarItem_onItemClick8(object sender, int e)
    {

    }
    private void TToolBarItem_onItemClick9(object sender, int e)
    {

    }
    private void TToolBarItem_onItemClick10(object sender, int e)
    {
        aboutBtn.Opacity = 0;
        gridBtn.Opacity = 0;
        showPointsBtn.Opacity = 0;
        centralBtn.Opacity = 0;
        this.TranslationY = -10;
        Functions.CentralObj();
    }
    private void TToolBarItem_onItemClick11(object sender, int e)
    {
        aboutBtn.Opacity = 0;
        gridBtn.Opacity = 0;
        showPointsBtn.Opacity = 0;
        centralBtn.Opacity = 0;
        this.TranslationY = -10;
        Functions.ViewPointsFunc();
    }
}
