using System;
using Microsoft.Maui.Controls;

namespace BelvoFen.GUI.Controls;

/// <summary>
/// Class for creating a custom canvas with gesture recognition included
/// </summary>
public class CustomGraphicsView : GraphicsView
{
    // Event call for double tap
    public event EventHandler<DoubleTappedEventArgs> DoubleTapped = null!;

    public CustomGraphicsView() : base()
    {
        TapGestureRecognizer doubleTapGesture = new TapGestureRecognizer
        {
            NumberOfTapsRequired = 2
        };

        doubleTapGesture.Tapped += OnTapped;

        // Add double tap gesture recognition to the canvas
        this.GestureRecognizers.Add(doubleTapGesture);
    }

    /// <summary>
    /// This gets triggered when user is doing double tap on the canvas to work with it
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void OnTapped(object? sender, EventArgs e)
    {
        // Double tap event triggered emitting information about relative position of the cursor in canvas
        // and it's size with moveSpeed parameter
        OnDoubleTapped(new DoubleTappedEventArgs(
            ((TappedEventArgs)e).GetPosition(this)!.Value.X / Width,
            ((TappedEventArgs)e).GetPosition(this)!.Value.Y / Height,
            Width,
            Height,
            33));
    }

    /// <summary>
    /// Emitting event that canvas was double tapped
    /// </summary>
    /// <param name="e"></param>
    protected virtual void OnDoubleTapped(DoubleTappedEventArgs e)
    {
        DoubleTapped?.Invoke(this, e);
    }
}
