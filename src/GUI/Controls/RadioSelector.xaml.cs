namespace BelvoFen.GUI.Controls;
/// <summary>
/// This is a XAML content view on a ContentPage.
/// Provides code behind for the RadioSelector class.
/// </summary>
public partial class RadioSelector : ContentView
{
    private int selectedIndex = 0;
    /// <summary>
    /// Raised when the user taps an option, passing the index of the tapped option.
    /// </summary>
    public event EventHandler<int>? OnSelectIndex;
    private string options = "";
    /// <summary>
    /// Property to assign the desired options in an array of strings as a comma delimited list. Ex: "Apple,Blueberry,Grape"
    /// </summary>
    public string Options
    {
        get => options; 
        set
        {
            options = value;
            BuiltComponent();
        }
    }
    /// <summary>
    /// Property to get and set the current selected index for the options list.
    /// </summary>
    public int SelectedIndex
    {
        get => selectedIndex;
        set
        {
            selectedIndex = value;
            UpdateSelection(selectedIndex);
        }
    }
    /// <summary>
    /// List for the Border components (Border is XAML separator object) which contain 
    /// the clickable option words.
    /// </summary>
    List<Border> borderList = new List<Border>();
    private double realWidth = 50;
    /// <summary>
    /// Property to get and set the desired width for the radio options (default 50)
    /// </summary>
    public double RealWidth
    {
        get => realWidth;
        set
        {
            realWidth = value;
            BuiltComponent();
        }
    }

    /// <summary>
    /// Constructor for RadioSelector usercontrol. Initializes the component.
    /// </summary>
    public RadioSelector()
	{
		InitializeComponent();		
	}
    /// <summary>
    /// This method builds the radio component at runtime from the options string.
    /// </summary>
    public void BuiltComponent()
    {
        string[] names = options.Split(',');
        borderList.Clear();

        mainContainer.Children.Clear();
        int index = 0;
        foreach (string name in names)
        {
            int nIndex = index;
            Border border = new Border();
            border.Stroke = Brush.DarkBlue;
            border.Padding = new Thickness(5, 5, 5, 5);
            border.StrokeThickness = 0.2;
            border.WidthRequest = realWidth;
            Label label = new Label();
            label.Text = name;
            label.TextColor = Colors.Black;
            label.FontSize = 12;
            label.FontFamily = "";
            label.HorizontalTextAlignment = TextAlignment.Center;
            border.Content = label;
            var tapGesture = new TapGestureRecognizer();
            tapGesture.Tapped += (s, ob) =>
            {
                UpdateSelection(nIndex);

                OnSelectIndex?.Invoke(this, nIndex);
            };
            border.GestureRecognizers.Add(tapGesture);
            borderList.Add(border);
            mainContainer.Children.Add(border);
            index++;
        }
        UpdateSelection(selectedIndex);
    }
    /// <summary>
    /// This method updates the radio buttons when the selection changes.
    /// </summary>
    /// <param name="index">The new selected index.</param>
    public void UpdateSelection(int index)
    {
        if (index > borderList.Count - 1) { return; }
        foreach (Border border in borderList)
        {
            border.Background = null;
            if ((border.Content as Label) is Label label)
            {
                label.TextColor = Colors.Black;
            }
        }
        borderList[index].Background = Colors.DarkBlue;
        if ((borderList[index].Content as Label) is Label selLabel)
        {
            selLabel.TextColor = Colors.White;
        }
    }
}
