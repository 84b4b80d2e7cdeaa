// Stand-in for the platform: the typed commands that take the place of the mouse and touch screen.
// Each fires what the platform would fire (Clicked, menu items, gesture recognizers through MAUI's own
// internal Send... methods) under the UI lock, then runs pending layout.
using System.Globalization;
using System.Reflection;
using System.Text;

namespace Host;

public sealed partial class HostApp
{
    static readonly Dictionary<string, string> PointerEvents = new()
    {
        ["press"] = "Pressed", ["move"] = "Moved", ["release"] = "Released", ["enter"] = "Entered", ["exit"] = "Exited",
    };

    /// <summary>Set when the app quits (Application.Quit).</summary>
    public bool HasQuit { get; private set; }

    internal void Quit()
    {
        HasQuit = true;
        Console.WriteLine("[host] quit");
    }

    /// <summary>Runs one command line; false after `quit` or once the app has quit.</summary>
    public bool Execute(string line)
    {
        var words = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
        string command = words.FirstOrDefault() ?? "", rest = words.Length > 1 ? words[1].Trim() : "";
        if (command == "quit")
            return false;
        if (command == "wait" && int.TryParse(rest, CultureInfo.InvariantCulture, out int milliseconds))
            Thread.Sleep(milliseconds);
        else if (command != "")
            Ui.Run(() => Run(command, rest));
        Refresh();
        return !HasQuit;
    }

    void Run(string command, string rest)
    {
        var a = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        switch (command, a.Length)
        {
            case ("show", 0):
                Show();
                break;
            case ("tap", > 0):
                Tap(rest);
                break;
            case ("menu", > 1):
                Menu(a);
                break;
            case ("pointer", 4) when PointerEvents.TryGetValue(a[1], out var name):
                var (view, at) = Receiver<PointerGestureRecognizer>(Target(a[0]), new Point(Number(a[2]), Number(a[3])));
                Pointer(view, name, at.X, at.Y);
                break;
            case ("doubletap", 3):
                DoubleTap(Target(a[0]), Number(a[1]), Number(a[2]));
                break;
            case ("pinch", 4):
                Pinch(Target(a[0]), Number(a[1]), Number(a[2]), Number(a[3]));
                break;
            case ("pan", 3):
                Pan(Receiver<PanGestureRecognizer>(Target(a[0]), null).View, Number(a[1]), Number(a[2]));
                break;
            case ("set", > 1):
                Set(Target(a[0]), rest[a[0].Length..].Trim());
                break;
            default:
                throw new HostException($"unknown command: {command} {rest}".TrimEnd());
        }
    }

    static double Number(string text) => double.Parse(text, CultureInfo.InvariantCulture);

    /// <summary>The view a #NAME names.</summary>
    View Target(string name) => name.StartsWith('#')
        ? Find(name[1..]) as View ?? throw new HostException($"no view named {name}")
        : throw new HostException($"expected #NAME, got {name}");

    /// <summary>tap TEXT or tap #NAME: a button's Clicked, a toolbar item, or the tap gesture of the
    /// element or of its nearest ancestor that has one.</summary>
    void Tap(string what)
    {
        var page = CurrentPage;
        object target = what.StartsWith('#') ? Target(what)
            : Walk(page).FirstOrDefault(e => IsShown(e) && TextOf(e) == what)
              ?? (object)page.ToolbarItems.FirstOrDefault(t => t.Text == what)
              ?? throw new HostException($"nothing shows \"{what}\"");
        if (target is VisualElement shown && !IsShown(shown))
            throw new HostException($"\"{what}\" is not on screen");
        if (target is VisualElement { IsEnabled: false })
            throw new HostException($"\"{what}\" is disabled");
        if (target is IButtonController button)
            button.SendClicked();
        else if (target is MenuItem item)
            ((IMenuItemController)item).Activate();
        else if ((Ancestors((Element)target).OfType<View>().FirstOrDefault(v => Recognizers<TapGestureRecognizer>(v).Count > 0)
                  ?? (target is View named ? Receiver<TapGestureRecognizer>(named, null).View : null)) is { } view
                 && Recognizers<TapGestureRecognizer>(view).Count > 0)
            Taps(view, view.Width / 2, view.Height / 2, 1);
        else
            throw new HostException($"\"{what}\" cannot be tapped");
    }

    static IEnumerable<Element> Ancestors(Element element)
    {
        for (var e = element; e != null; e = e.Parent)
            yield return e;
    }

    static string TextOf(Element element) => element switch
    {
        Label label => label.Text ?? label.FormattedText?.ToString(),
        Button button => button.Text,
        _ => null,
    };

    /// <summary>menu TOP ITEM: the page's menu bar item TOP, its flyout item ITEM (both may hold spaces).</summary>
    void Menu(string[] words)
    {
        var item = Enumerable.Range(1, words.Length - 1)
            .SelectMany(split => CurrentPage.MenuBarItems
                .Where(top => top.Text == string.Join(' ', words[..split]))
                .SelectMany(Flatten)
                .Where(i => i.Text == string.Join(' ', words[split..])))
            .FirstOrDefault() ?? throw new HostException($"no menu item \"{string.Join(' ', words)}\"");
        ((IMenuItemController)item).Activate();
    }

    static IEnumerable<MenuItem> Flatten(IEnumerable<IMenuElement> items) =>
        items.OfType<MenuItem>().SelectMany(i => i is IEnumerable<IMenuElement> sub ? Flatten(sub).Prepend(i) : [i]);

    /// <summary>GetPosition(relativeTo) of an event at (x, y) on the view: relative to that element, or to
    /// the window when it is null.</summary>
    static Func<IElement, Point?> PositionOn(View view, double x, double y) => relativeTo =>
    {
        var at = Map(Transform(view), new Point(x, y));
        return relativeTo is Element e ? ToLocal(e, at) : at;
    };

    /// <summary>The view that gets a gesture on the named view, as a platform hit-tests: the view itself
    /// if it has the recognizer, else the innermost shown view inside it that has one (under the point,
    /// when there is one), with the point made relative to it.</summary>
    (View View, Point At) Receiver<T>(View view, Point? at)
    {
        var onWindow = Map(Transform(view), at ?? Point.Zero);
        var inner = Recognizers<T>(view).Count > 0 ? view : Walk(view).OfType<View>().LastOrDefault(v =>
            IsShown(v) && Recognizers<T>(v).Count > 0 && (at == null || new Rect(Point.Zero, new Size(v.Width, v.Height)).Contains(ToLocal(v, onWindow))));
        return inner == null || inner == view ? (view, at ?? Point.Zero) : (inner, ToLocal(inner, onWindow));
    }

    static List<T> Recognizers<T>(View view) => view.GestureRecognizers.OfType<T>().ToList();

    static List<T> Required<T>(View view) => Recognizers<T>(view) is { Count: > 0 } found ? found
        : throw new HostException($"{view.GetType().Name} has no {typeof(T).Name}");

    static void Send(object recognizer, string method, params object[] args) =>
        (recognizer.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)
            ?? throw new MissingMethodException(recognizer.GetType().FullName, method)).Invoke(recognizer, args);

    static void Pointer(View view, string name, double x, double y)
    {
        foreach (var recognizer in Required<PointerGestureRecognizer>(view))
            Send(recognizer, "SendPointer" + name, view, PositionOn(view, x, y), null, ButtonsMask.Primary);
    }

    static void Taps(View view, double x, double y, int count)
    {
        for (int i = 0; i < count; i++)
            foreach (var recognizer in Required<TapGestureRecognizer>(view))
                Send(recognizer, "SendTapped", view, PositionOn(view, x, y));
    }

    /// <summary>doubletap: a pointer move to (x, y), then two taps there.</summary>
    static void DoubleTap(View view, double x, double y)
    {
        if (Recognizers<PointerGestureRecognizer>(view).Count > 0)
            Pointer(view, "Moved", x, y);
        Taps(view, x, y, 2);
    }

    /// <summary>pinch: started, one update with the scale about (x, y), completed.</summary>
    static void Pinch(View view, double scale, double x, double y)
    {
        var origin = new Point(view.Width > 0 ? x / view.Width : 0.5, view.Height > 0 ? y / view.Height : 0.5);
        foreach (IPinchGestureController pinch in Required<PinchGestureRecognizer>(view))
        {
            pinch.SendPinchStarted(view, origin);
            pinch.SendPinch(view, scale, origin);
            pinch.SendPinchEnded(view);
        }
    }

    /// <summary>pan: started, half way, all the way (totals), completed.</summary>
    static void Pan(View view, double dx, double dy)
    {
        foreach (IPanGestureController pan in Required<PanGestureRecognizer>(view))
        {
            pan.SendPanStarted(view, 1);
            pan.SendPan(view, dx / 2, dy / 2, 1);
            pan.SendPan(view, dx, dy, 1);
            pan.SendPanCompleted(view, 1);
        }
    }

    /// <summary>set: a slider's value, a switch, an entry's text.</summary>
    static void Set(View view, string value)
    {
        if (view is Slider slider)
            slider.Value = Number(value);
        else if (view is Switch toggle)
            toggle.IsToggled = bool.Parse(value);
        else if (view is InputView input)
            input.Text = value;
        else
            throw new HostException($"set is not supported on {view.GetType().Name}");
    }

    /// <summary>Prints the current page's type and the texts it shows, in order, and writes the screen
    /// as an SVG file (screen.svg beside the preferences); returns what it printed. As a platform does, a
    /// GraphicsView is drawn when it is new, resized or invalidated, and otherwise keeps its last drawing;
    /// the screen is drawn again while a drawing asks for it (a few times at most).</summary>
    public string Show()
    {
        string printed = null;
        Ui.Run(() =>
        {
            var page = CurrentPage;
            var handlers = Walk(page).OfType<GraphicsView>().Where(IsShown).Select(g => g.Handler).OfType<HostViewHandler>().ToList();
            StringBuilder text;
            SvgCanvas svg;
            int passes = 0;
            do
                (text, svg) = Draw(page);
            while (++passes < 5 && handlers.Any(handler => handler.Invalidated));
            string path = Path.Combine(Essentials.Home, "screen.svg");
            svg.Save(path);
            printed = text.AppendLine($"[show] {path}").ToString();
            Console.Write(printed);
        });
        return printed;
    }

    (StringBuilder Text, SvgCanvas Svg) Draw(Page page)
    {
        var text = new StringBuilder().AppendLine($"[page] {page.GetType().Name}");
        var svg = new SvgCanvas(WindowSize);
        foreach (var top in page.MenuBarItems)
            text.AppendLine($"[menu] {top.Text}");
        foreach (var item in page.ToolbarItems)
            text.AppendLine($"[toolbar] {item.Text}");
        foreach (var element in Walk(page).Where(IsShown).OfType<VisualElement>())
        {
            var (transform, size) = (Transform(element), element.Bounds.Size);
            switch (element)
            {
                case GraphicsView { Handler: HostViewHandler handler } graphics:
                    if (handler.Drawing == null || handler.Invalidated || handler.DrawnSize != size)
                    {
                        (handler.Invalidated, handler.DrawnSize) = (false, size);
                        handler.Drawing = svg.Record(graphics, size);
                    }
                    svg.Place(graphics, handler.Drawing, transform, size);
                    break;
                case Entry entry:
                    text.AppendLine($"[entry] {entry.Text}");
                    svg.Text(entry.Text ?? "", transform, size, true);
                    break;
                case Label or Button when TextOf(element) is { Length: > 0 } shown:
                    text.AppendLine($"[{(element is Button ? "button" : "label")}] {shown}");
                    svg.Text(shown, transform, size, element is Button);
                    break;
            }
        }
        return (text, svg);
    }
}

/// <summary>A command that cannot be carried out: printed as "[host] MESSAGE".</summary>
sealed class HostException(string message) : Exception(message);
