/*
 * Raises DoubleTapped when two taps on the view arrive within 500 ms of each other. The event
 * carries whatever the public mPointerEventArgs field holds at that moment, because the tap
 * gesture itself supplies no pointer data.
 */
using NViewer2D;

namespace BelvoFen.GUI.Controls;

public class CustomGraphicsView : GraphicsView
{
    /// <summary>
    /// Starts at DateTime.MinValue, so the gap to the first tap is huge and never counts as a
    /// double tap.
    /// </summary>
    DateTime lastTapTime;
    const int doubleTapMillisecondThreshold = 500;


    public event EventHandler<DoubleTappedEventArgs> DoubleTapped;

    public PointerEventArgs mPointerEventArgs;

    public CustomGraphicsView()
    {
        TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer();
        tapGestureRecognizer.Tapped += OnTapped;
        GestureRecognizers.Add(tapGestureRecognizer);
    }

    void OnTapped(object sender, EventArgs e)
    {
        DateTime currentTime = DateTime.UtcNow;
        if ((currentTime - lastTapTime).TotalMilliseconds <= doubleTapMillisecondThreshold)
        {
            OnDoubleTapped(new DoubleTappedEventArgs(mPointerEventArgs));
            // Resetting here makes a third quick tap start a new pair rather than fire again. For
            // example, taps at 0, 300 and 600 ms fire once, at 300.
            lastTapTime = DateTime.MinValue;
        }
        else
        {
            lastTapTime = currentTime;
        }
    }

    protected virtual void OnDoubleTapped(DoubleTappedEventArgs e)
    {
        DoubleTapped?.Invoke(this, e);
    }
}

public class DoubleTappedEventArgs : EventArgs
{
    public PointerEventArgs PointerArgs;
    public DoubleTappedEventArgs( PointerEventArgs e) 
    {
        PointerArgs = e; 
    }

}
