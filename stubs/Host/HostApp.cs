// Stand-in for the platform: starts TordaVio as an iOS AppDelegate would (MauiProgram, the IApplication,
// a window from CreateWindow), gives the app, window, pages and views stand-in handlers, lays out the
// shown page at the window size and finds its elements for the typed commands (HostCommands.cs).
using System.Numerics;

namespace Host;

public sealed partial class HostApp : IDisposable
{
    /// <summary>The running app (the last one started).</summary>
    public static HostApp Current { get; private set; }

    public MauiApp MauiApp { get; }

    public Application Application { get; }

    public Window Window { get; }

    public IMauiContext Context { get; }

    public Size WindowSize { get; }

    HostApp(MauiApp mauiApp, Size windowSize)
    {
        MauiApp = mauiApp;
        WindowSize = windowSize;
        Context = new MauiContext(new HostServices(mauiApp.Services));
        Application = (Application)mauiApp.Services.GetRequiredService<IApplication>();
        Application.Current = Application;
        Application.Handler = new HostElementHandler(Context);
        Window = (Window)((IApplication)Application).CreateWindow(new ActivationState(Context));
        Window.Handler = new HostElementHandler(Context);
        Refresh();
        ((IWindow)Window).Created();
        ((IWindow)Window).Activated();
    }

    /// <summary>Installs the platform's services and starts a fresh app (a previous one's timers stop).</summary>
    public static HostApp Start(double width = 1600, double height = 1200)
    {
        HostApp host = null;
        lock (Ui.Lock)
        {
            HostTimer.StopAll();
            DispatcherProvider.SetCurrent(HostDispatcher.Instance);
            Essentials.Install();
            Ui.Run(() => host = new HostApp(BelvoFen.MauiProgram.CreateMauiApp(), new Size(width, height)));
            Current = host ?? throw new InvalidOperationException("The app did not start (see [host] error above).");
        }
        return host;
    }

    public void Dispose()
    {
        HostTimer.StopAll();
        if (Current == this)
            Current = null;
    }

    /// <summary>The page on screen: the top of the current Shell section's stack (its content page
    /// made through DI, as a Shell renderer does), or the window's page; a modal page above them.</summary>
    public Page CurrentPage
    {
        get
        {
            var root = Window.Page;
            if (root?.Navigation.ModalStack.Count > 0)
                return root.Navigation.ModalStack[^1];
            if (root is Shell { CurrentItem.CurrentItem: { } section })
                return section.Stack.Count > 1
                    ? section.Stack[^1]
                    : ((IShellContentController)section.CurrentItem)?.GetOrCreateContent() ?? root;
            return root is NavigationPage navigation ? navigation.CurrentPage : root;
        }
    }

    /// <summary>Runs pending layout: handlers for new pages and views (and item views), then the
    /// shown page measured and arranged at the window size.</summary>
    public void Refresh() => Ui.Run(() =>
    {
        if (Window.Page is { } root)
            Attach(root);
        var page = CurrentPage;
        if (page == null)
            return;
        foreach (var element in Walk(page).ToList())
            Attach(element);
        ((IView)page).Measure(WindowSize.Width, WindowSize.Height);
        ((IView)page).Arrange(new Rect(Point.Zero, WindowSize));
    });

    void Attach(Element element)
    {
        if (element is IView && element.Handler == null)
            element.Handler = new HostViewHandler(Context);
    }

    /// <summary>The element and everything it shows, in order (item views included).</summary>
    public static IEnumerable<Element> Walk(Element element)
    {
        yield return element;
        var children = element switch
        {
            ItemsView items => Items.ViewsOf(items),
            IVisualTreeElement tree => tree.GetVisualChildren().OfType<Element>(),
            _ => [],
        };
        foreach (var child in children.ToList())
            foreach (var e in Walk(child))
                yield return e;
    }

    /// <summary>An x:Name on the current page or in one of its controls' own name scopes.</summary>
    public Element Find(string name)
    {
        var page = CurrentPage;
        if (page.FindByName(name) is Element found)
            return found;
        return Walk(page)
            .Select(e => Microsoft.Maui.Controls.Internals.NameScope.GetNameScope(e)?.FindByName(name) as Element)
            .FirstOrDefault(e => e != null);
    }

    public T Find<T>(string name) where T : Element => Find(name) as T;

    /// <summary>Whether the element and all its ancestors are visible (and not fully transparent), and
    /// the element does not end wholly outside the window.</summary>
    public bool IsShown(Element element)
    {
        for (var e = element; e != null && e is not Page; e = e.Parent)
            if (e is VisualElement { IsVisible: false } or VisualElement { Opacity: <= 0 })
                return false;
        if (element is not VisualElement view)
            return true;
        var transform = Transform(view);
        var corners = new[] { Point.Zero, new(view.Width, 0), new(0, view.Height), new(view.Width, view.Height) }
            .Select(corner => Map(transform, corner)).ToList();
        return corners.Max(c => c.X) >= 0 && corners.Max(c => c.Y) >= 0
            && corners.Min(c => c.X) < WindowSize.Width && corners.Min(c => c.Y) < WindowSize.Height;
    }

    /// <summary>From the element's own coordinates to the window's: its place in its parent, then its
    /// Scale and Rotation about its anchor and its TranslationX/Y, then the same of each ancestor.</summary>
    public static Matrix3x2 Transform(Element element)
    {
        var transform = Matrix3x2.Identity;
        for (var e = element; e != null && e is not Page; e = e.Parent)
            if (e is VisualElement v)
            {
                var anchor = new Vector2((float)(v.AnchorX * v.Width), (float)(v.AnchorY * v.Height));
                transform *= Matrix3x2.CreateScale((float)(v.Scale * v.ScaleX), (float)(v.Scale * v.ScaleY), anchor)
                    * Matrix3x2.CreateRotation((float)(v.Rotation * Math.PI / 180), anchor)
                    * Matrix3x2.CreateTranslation((float)(v.X + v.TranslationX), (float)(v.Y + v.TranslationY));
            }
        return transform;
    }

    static Point Map(Matrix3x2 transform, Point point)
    {
        var mapped = Vector2.Transform(new Vector2((float)point.X, (float)point.Y), transform);
        return new Point(mapped.X, mapped.Y);
    }

    /// <summary>A point of the window in the element's own coordinates.</summary>
    static Point ToLocal(Element element, Point onWindow) =>
        Matrix3x2.Invert(Transform(element), out var inverse) ? Map(inverse, onWindow) : new Point(double.NaN, double.NaN);

    /// <summary>Where the element's top-left corner is in the window.</summary>
    public static Point Origin(Element element) => Map(Transform(element), Point.Zero);
}
