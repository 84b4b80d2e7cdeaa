/*
 * Toolbar entry view: write-only properties feed a label and an image, and a tap raises
 * onItemClick with the index stored in the container's binding context. Hovering tints the
 * container only on iOS, and pointer exit resets it to transparent.
 */
namespace BelvoFen.GUI.Controls;

public partial class TToolBarItem : ContentView
{
    public string Text {
        set {
            labelText.Text = value;
        }
    }

    public string ImageSource
    {
        set
        {
            img.Source = value;
        }
    }

    public bool LabelVisbile
    {
        set
        {
            labelText.IsVisible = value;
        }
    }

    public event EventHandler<int>? onItemClick;
    public TToolBarItem()
    {
        InitializeComponent();
    }
    /// <summary>
    /// Storing the index as the container's BindingContext lets the tap handler read it back; the
    /// parameterless constructor leaves it unset, so taps then raise nothing.
    /// </summary>
    public TToolBarItem(int index)
    {
        InitializeComponent();
        mainContainer.BindingContext = index;
    }

    private void PointerGestureRecognizer_PointerMoved(object sender, PointerEventArgs e)
    {
        if (DeviceInfo.Current.Platform == DevicePlatform.iOS)
        {
            var DARK_BLUE = new Color(24, 30, 54);
            SolidColorBrush _hoverBrush = new SolidColorBrush(DARK_BLUE);
            mainContainer.Background = _hoverBrush;
        }
    }

    private void PointerGestureRecognizer_PointerExited(object sender, PointerEventArgs e)
    {
        mainContainer.Background = new SolidColorBrush(Colors.Transparent);
    }

    private void TapGestureRecognizer_Tapped(object sender, TappedEventArgs e)
    {
        if (mainContainer.BindingContext is not null && onItemClick is not null)
        {
            // The cast expects the binding context to hold an int.
            int mainMenuElementsCounter = (int)(mainContainer.BindingContext);
            onItemClick(this, mainMenuElementsCounter);
        } 
    }
}
