using System;
using System.Diagnostics.CodeAnalysis;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace BelvoFen.GUI.Controls;


/// <summary>
/// Class for creating a item selector similar to HTML radiobox
/// </summary>
public partial class RadioSelector : ContentView
{
    private string[]? options = ["Option 1", "Option 2", "Option 3"];
    public string Options 
    {
        set
        {
            options = value.Split(';');

            BuiltComponent();
        }
    }
    public int SelectedIndex
    {
        set
        {
            try
            {
                if (value < 0)
                    value = 0;
                if (value >= options!.Length)
                    value = options!.Length - 1;
                UpdateSelection(value);
            }
            catch {}
        }
    }
    public double RealWidth{ set; get;}

    // Function to trigger when user is selecting one of the options
    public event EventHandler<int> OnSelectIndex = null!;

    public RadioSelector()
	{
        InitializeComponent();
	}

    // The function to build the control manually to increase performance
    public void BuiltComponent()
    {
        mainContainer.Clear();

        int j = 0;
        foreach (var i in options!)
        {
            int outdatedI = j;

            Label lb = new Label()
            {
                TextColor = Colors.White,
                FontSize = 20,
                HorizontalTextAlignment = TextAlignment.Center,
                BackgroundColor = Colors.Transparent,
                Text = i,
                WidthRequest = (RealWidth - mainContainer.Spacing * 2) / options.Length,
                BindingContext = outdatedI
            };

            // Triggered when user is selecting one of the options and call update of its selected value
            TapGestureRecognizer tapGesture = new TapGestureRecognizer();
            tapGesture.Tapped += (s, ob) =>
            {
                OnSelectIndex?.Invoke(this, outdatedI);
                UpdateSelection(outdatedI);
            };
            lb.GestureRecognizers.Add(tapGesture);

            mainContainer.Add(lb);

            j++;
        }

        UpdateSelection(0);
    }

    // Update selection point on the selector
    public void UpdateSelection(int index)
    {
        try
        {
            for (int i = 0; i < mainContainer.Count; i++)
                ((Label)mainContainer[i]).BackgroundColor = i == index ? Colors.DimGray : Colors.Transparent;
        }
        catch { }
    }
}
