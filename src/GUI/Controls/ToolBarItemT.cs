namespace BelvoFen.GUI.Controls;

/// <summary>
/// One entry of a tool bar: its text, its icon and the handler that a tap on it calls with the
/// entry's index.
/// </summary>
public class ToolBarItemT
{
    public string Text { get; set; }
    public string ImageSource { get; set; }
    public Action<object, int> action;
}
