/*
 * Holds one section's display state (text, color, rotation, StichMode flag, viewer reference) and
 * raises PropertyChanged only when a setter receives a different value, so bound views refresh.
 */
using Microsoft.Maui.Graphics;
using NViewer2D;
using System.ComponentModel;
namespace BelvoFen.GUI.Controls;

public class ColorSections : INotifyPropertyChanged
{
    private string text;
    private Color _color;
    private bool stichMode;
    private Viewer2DSections mViewer2DSections;
    private double rotate=0;
    /// <summary>
    /// A plain auto-property, so changing SectionId raises no notification.
    /// </summary>
    public int SectionId { get; set; }

	public event PropertyChangedEventHandler PropertyChanged;

    public double Rotate { get 
        {
            return rotate;
        }
     set 
        {
            // NaN never equals itself, so assigning NaN raises the event every time.
            if (rotate != value)
            {
                rotate = value;
                OnPropertyChanged(nameof(Rotate));
            }
        }
    }

    public string Text
    {
        get { return text; }
        set
        {
            if (text != value)
            {
                text = value;
                OnPropertyChanged(nameof(Text));
            }
        }
    }

	public Color SectionColor
    {
        get { return _color; }
        set
        {
            // Casting to object compares references, so a new Color with identical components
            // still counts as a change, while reassigning the same instance does not.
            if ((object)_color != (object)value)
            {
                _color = value;
                OnPropertyChanged(nameof(SectionColor));
            }
        }
    }

    public bool StichMode
    {
        get { return stichMode; }
        set
        {
            if (stichMode != value)
            {
                stichMode = value;
                OnPropertyChanged(nameof(StichMode));
            }
        }
    }

    public Viewer2DSections MViewer2DSections
    {
        get { return mViewer2DSections; }
        set
        {
            // Reference comparison, as in SectionColor.
            if ((object)mViewer2DSections != (object)value)
            {
                mViewer2DSections = value;
                OnPropertyChanged(nameof(MViewer2DSections));
            }
        }
    }

    protected virtual void OnPropertyChanged(string propertyName)
	{
		// With no subscribers the event is null and nothing is raised.
		if (this.PropertyChanged != null)
			this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
	}
}
