/*
 * A tappable toolbar button made of a label and an image inside a container. Hovering swaps the
 * container background to a themed hover colour and leaving restores the normal toolbar colour,
 * each with a fixed fallback. A tap raises onItemClick with the index given at construction.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;

namespace BelvoFen.GUI.Controls;

public partial class TToolBarItem : ContentView
{
    /// <summary>
    /// Sent with onItemClick; stays 0 with the parameterless constructor, so such items all report
    /// index 0.
    /// </summary>
    private int index = 0;

    public event EventHandler<int>? onItemClick;

    public string Text
    {
        set => labelText.Text = value;
        get => labelText.Text;
    }

    public string ImageSource
    {
        // Write-only; the string converts implicitly to a file image source.
        set => img.Source = value;
    }

    public bool LabelVisbile
    {
        get => labelText.IsVisible;
        set => labelText.IsVisible = value;
    }

    public TToolBarItem()
	{
		InitializeComponent();
    }

    public TToolBarItem(int index) : this()
    {
        this.index = index;
    }

    private void PointerGestureRecognizer_PointerMoved(object sender, PointerEventArgs e)
    {
        if (Application.Current == null)
        {
            mainContainer.BackgroundColor = Colors.White;
        }
        else
        {
            // Falls back to white when there is no application, no such resource, or the resource
            // is not a Color.
            if (Application.Current.Resources.TryGetValue("ToolBarBackgroundColorHover", out var backgroundColor))
            {
                if (backgroundColor is Color color)
                {
                    mainContainer.BackgroundColor = color;
                }
                else
                {
                    mainContainer.BackgroundColor = Colors.White;
                }
            }
            else
            {
                mainContainer.BackgroundColor = Colors.White;
            }
        }
    }

    private void PointerGestureRecognizer_PointerExited(object sender, PointerEventArgs e)
    {
        if (Application.Current == null)
        {
            mainContainer.BackgroundColor = Colors.Black;
        }
        else
        {
            // Same lookup as the hover handler, with black as the fallback.
            if (Application.Current.Resources.TryGetValue("ToolBarBackgroundColor", out var backgroundColor))
            {
                if (backgroundColor is Color color)
                {
                    mainContainer.BackgroundColor = color;
                }
                else
                {
                    mainContainer.BackgroundColor = Colors.Black;
                }
            }
            else
            {
                mainContainer.BackgroundColor = Colors.Black;
            }
        }
    }

    private void TapGestureRecognizer_Tapped(object sender, TappedEventArgs e)
    {
        // Handlers get this control as sender and the index as argument; nothing is raised without
        // a handler.
        onItemClick?.Invoke(this, this.index);
    }
}
