/*
 * A slider that maps a thumb's x position between 5 and 205 to a value from 0 to 1 and reports it
 * through OnColorChange. Pressing on the bar jumps the thumb to the pointer. Panning moves it
 * relative to initialImageX, the resting spot recorded at the last press, pan end or ColorValue
 * assignment. Setting ColorValue moves the thumb without raising the event. Typer and SetHue pass
 * settings to the HsvDrawer behind drawGdc, and SetHue also redraws it.
 */
using NViewer2D;
using System.Timers;

namespace BelvoFen.GUI.Controls;

public partial class HsvBar : ContentView
{
    private float colorValue;
    public event EventHandler<float> OnColorChange;
    HsvDrawer hsvDrawer;

    public byte Typer
    {
        set
        {
            hsvDrawer.type = value;
        }
    }

    public float ColorValue
    {
        get { return colorValue; }
        set
        { 

            colorValue = value;

            double moveRange = (float)lastPosX - (float)startPosX;

            // For a value of 0.25 this gives 0.25 × 200 + 5 = 55. The thumb is placed at this
            // unclamped position, while initialImageX gets the clamped one.
            float locationThumb = colorValue * (float)moveRange + (float)startPosX;

            initialImageX = Math.Clamp(locationThumb, startPosX, lastPosX);

            AbsoluteLayout.SetLayoutBounds(thumb, new Rect
                (locationThumb,
                                   -10,
                                   30,
                                   30));


        }
    }

    private double totalTranslationX = 5;
    private double initialImageX = 5;

    private double startPosX = 5;
    private double lastPosX = 205;
    float setHue = 360;

    public float SetHue
    {
        set
        {
            setHue = value;
            hsvDrawer.inputHue = setHue;
            drawGdc.Invalidate();
        }
    }
    public HsvBar()
	{
        InitializeComponent();
        // Typer and SetHue dereference hsvDrawer, so drawGdc's Drawable has to be an HsvDrawer.
        hsvDrawer = drawGdc?.Drawable as HsvDrawer;
    }

    void PanGestureRecognizer_PanUpdated(object sender, PanUpdatedEventArgs e)
    {
        // Handle the pan
        switch (e.StatusType)
        {
            case GestureStatus.Running :

                // TotalX is measured from where the gesture began, so it is added to the saved
                // resting position rather than to the thumb's current spot.
                totalTranslationX = initialImageX + e.TotalX;

                totalTranslationX = Math.Clamp(totalTranslationX, startPosX, lastPosX);

                AbsoluteLayout.SetLayoutBounds(thumb, new Rect(totalTranslationX,
                                                    -10,
                                                    30,
                                                    30));

                // For example, x = 105 gives (105 − 5) / 200 = 0.5.
                colorValue = Math.Clamp(((float)totalTranslationX - (float)startPosX) / ((float)lastPosX - (float)startPosX), 0, 1);

                // Hitting an end stop re-anchors the start point there, so the rest of this pan is
                // computed from that edge.
                if (totalTranslationX == lastPosX || totalTranslationX == startPosX)
                {
                    initialImageX = Math.Clamp(totalTranslationX, startPosX, lastPosX);
                }

                break;

            case GestureStatus.Completed:
            case GestureStatus.Canceled :

                initialImageX = Math.Clamp(totalTranslationX, startPosX, lastPosX);

                AbsoluteLayout.SetLayoutBounds(thumb, new Rect(initialImageX,
                                                    -10,
                                                    30,
                                                    30));

                colorValue = Math.Clamp(((float)totalTranslationX - (float)startPosX) / ((float)lastPosX - (float)startPosX), 0, 1);

                break;


        }

        // This fires for every pan status, including Started, which leaves colorValue unchanged.
        OnColorChange?.Invoke(this, colorValue);


    }

    void PointerGestureRecognizer_PointerPressed(object sender, PointerEventArgs e)
    {
        // The position is relative to the whole HsvBar. Value throws if GetPosition returns null.
        double locX = e.GetPosition(this).Value.X;

        totalTranslationX = Math.Clamp(locX, startPosX, lastPosX);

        AbsoluteLayout.SetLayoutBounds(thumb, new Rect(totalTranslationX,
                                           -10,
                                           30,
                                           30));

        initialImageX= Math.Clamp(totalTranslationX, startPosX, lastPosX);


        colorValue = Math.Clamp(((float)totalTranslationX - (float)startPosX) / ((float)lastPosX - (float)startPosX), 0, 1);

        OnColorChange?.Invoke(this, colorValue);
    }

    void TapGestureRecognizer_Tapped(object sender, TappedEventArgs e)
    {

    }

}
