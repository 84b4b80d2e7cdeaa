// Stand-in for the platform: what a real platform gives MAUI. The UI thread (one lock serializing
// commands, dispatcher timer ticks, animation ticks and posted continuations), the services that show
// alerts, and the handlers that make elements "platform enabled", lay them out and make the item views
// of CollectionViews.
using System.Collections;
using System.Collections.Concurrent;
using Microsoft.Maui.Animations;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Handlers;
using Microsoft.Maui.Layouts;

namespace Host;

/// <summary>The UI thread: one lock that commands, timer ticks and posted continuations all hold, and
/// its synchronization context (what is posted runs in order under the lock, at the end of the command
/// that posted it or soon after on a pool thread).</summary>
public sealed class Ui : SynchronizationContext
{
    public static readonly object Lock = new();

    static readonly Ui Context = new();
    static readonly ConcurrentQueue<(SendOrPostCallback Callback, object State)> posted = new();

    /// <summary>Runs an action as the UI thread would; an exception is printed, not thrown.</summary>
    public static void Run(Action action)
    {
        lock (Lock)
        {
            var previous = Current;
            SetSynchronizationContext(Context);
            try
            {
                action();
                while (posted.TryDequeue(out var work))
                    work.Callback(work.State);
            }
            catch (Exception ex)
            {
                Report(ex);
            }
            finally
            {
                SetSynchronizationContext(previous);
            }
        }
    }

    public static void Report(Exception ex)
    {
        while (ex is System.Reflection.TargetInvocationException { InnerException: not null })
            ex = ex.InnerException;
        Console.WriteLine(ex is HostException ? $"[host] {ex.Message}" : $"[host] error: {ex.GetType().Name}: {ex.Message}");
        if (ex is not HostException && Environment.GetEnvironmentVariable("TORDAVIO_TRACE") == "1")
            Console.WriteLine(ex);
    }

    public override void Post(SendOrPostCallback d, object state)
    {
        posted.Enqueue((d, state));
        ThreadPool.QueueUserWorkItem(_ => Run(() => { }));
    }

    public override void Send(SendOrPostCallback d, object state) => Run(() => d(state));

    public override SynchronizationContext CreateCopy() => this;
}

/// <summary>The dispatcher: everything is already on the UI thread, so actions run inline.</summary>
sealed class HostDispatcher : IDispatcher, IDispatcherProvider
{
    public static readonly HostDispatcher Instance = new();

    public bool IsDispatchRequired => false;

    public bool Dispatch(Action action)
    {
        Ui.Run(action);
        return true;
    }

    public bool DispatchDelayed(TimeSpan delay, Action action)
    {
        var timer = new HostTimer { Interval = delay, IsRepeating = false };
        timer.Tick += (_, _) => action();
        timer.Start();
        return true;
    }

    public IDispatcherTimer CreateTimer() => new HostTimer();

    public IDispatcher GetForCurrentThread() => this;
}

/// <summary>A dispatcher timer on a thread timer; each tick runs under the UI lock.</summary>
sealed class HostTimer : IDispatcherTimer
{
    static readonly List<HostTimer> running = new();

    Timer timer;

    public TimeSpan Interval { get; set; }

    public bool IsRepeating { get; set; } = true;

    public bool IsRunning => timer != null;

    public event EventHandler Tick;

    public void Start()
    {
        Stop();
        var period = Interval > TimeSpan.Zero ? Interval : TimeSpan.FromMilliseconds(1);
        timer = new Timer(OnTick, null, period, IsRepeating ? period : Timeout.InfiniteTimeSpan);
        lock (running)
            running.Add(this);
    }

    public void Stop()
    {
        timer?.Dispose();
        timer = null;
        lock (running)
            running.Remove(this);
    }

    /// <summary>Stops every timer (a new app start, or the host's end).</summary>
    public static void StopAll()
    {
        HostTimer[] all;
        lock (running)
            all = running.ToArray();
        foreach (var t in all)
            t.Stop();
    }

    void OnTick(object state) => Ui.Run(() =>
    {
        if (timer == null)
            return;
        if (!IsRepeating)
            Stop();
        Tick?.Invoke(this, EventArgs.Empty);
        HostApp.Current?.Refresh();
    });
}

/// <summary>The animation ticker: ticks on a host timer, so animations step under the UI lock.</summary>
sealed class HostTicker : ITicker
{
    readonly HostTimer timer = new();

    public HostTicker() => timer.Tick += (_, _) => Fire?.Invoke();

    public bool IsRunning => timer.IsRunning;
    public bool SystemEnabled => true;
    public int MaxFps { get; set; } = 60;
    public Action Fire { get; set; }

    public void Start()
    {
        timer.Interval = TimeSpan.FromSeconds(1.0 / MaxFps);
        timer.Start();
    }

    public void Stop() => timer.Stop();
}

/// <summary>The app's services plus the platform's: the alert (MAUI's AlertManager looks up the keyed
/// service <c>Func&lt;Page, AlertArguments, Task&lt;bool&gt;&gt;</c> "Microsoft.Maui.Controls.DisplayAlert"
/// from the window handler's MauiContext) and an animation manager on the UI thread's ticker.</summary>
sealed class HostServices(IServiceProvider app) : IServiceProvider, IKeyedServiceProvider
{
    const string AlertKey = "Microsoft.Maui.Controls.DisplayAlert";

    static readonly Func<Page, AlertArguments, Task<bool>> Alert = (page, args) =>
    {
        Console.WriteLine($"[alert] {args.Title}: {args.Message}");
        return Task.FromResult(true);
    };

    readonly Lazy<IAnimationManager> animations = new(() => new AnimationManager(new HostTicker()));

    public object GetService(Type serviceType) =>
        serviceType == typeof(IAnimationManager) ? animations.Value : app.GetService(serviceType);

    public object GetKeyedService(Type serviceType, object serviceKey) =>
        serviceKey is AlertKey && serviceType == Alert.GetType()
            ? Alert
            : (app as IKeyedServiceProvider)?.GetKeyedService(serviceType, serviceKey);

    public object GetRequiredKeyedService(Type serviceType, object serviceKey) =>
        GetKeyedService(serviceType, serviceKey)
            ?? throw new InvalidOperationException($"No service {serviceType} keyed {serviceKey}.");
}

/// <summary>The handler of the application and the window: a platform object and nothing else.</summary>
sealed class HostElementHandler : ElementHandler<IElement, object>
{
    public HostElementHandler(IMauiContext context) : base(new PropertyMapper<IElement, HostElementHandler>(),
        new CommandMapper<IElement, HostElementHandler> { ["Terminate"] = (_, _, _) => HostApp.Current?.Quit() })
        => SetMauiContext(context);

    protected override object CreatePlatformElement() => new();
}

/// <summary>The handler of pages and views: measures and arranges as a platform view would, and notes
/// a GraphicsView's Invalidate for `show` to draw it again; until then `show` keeps its last drawing.</summary>
sealed class HostViewHandler : ViewHandler<IView, object>
{
    public HostViewHandler(IMauiContext context) : base(new PropertyMapper<IView, HostViewHandler>(),
        new CommandMapper<IView, HostViewHandler> { [nameof(IGraphicsView.Invalidate)] = (handler, _, _) => handler.Invalidated = true })
        => SetMauiContext(context);

    /// <summary>Set when the view asks to be drawn again.</summary>
    public bool Invalidated { get; set; }

    /// <summary>A GraphicsView's last drawing and the size it was drawn in, kept until it is drawn again.</summary>
    public List<SvgCanvas.Mark> Drawing { get; set; }
    public Size DrawnSize { get; set; }

    protected override object CreatePlatformView() => new();

    public override Size GetDesiredSize(double widthConstraint, double heightConstraint)
    {
        var view = VirtualView;
        double width = view.Width >= 0 ? view.Width : widthConstraint;
        double height = view.Height >= 0 ? view.Height : heightConstraint;
        var content = view switch
        {
            ItemsView items => Items.Measure(items, width, height),
            _ when TextSize(view) is { } text => text,
            ICrossPlatformLayout layout => layout.CrossPlatformMeasure(width, height),
            _ => Size.Zero,
        };
        width = view.Width >= 0 ? view.Width : content.Width;
        height = view.Height >= 0 ? view.Height : content.Height;
        return new Size(
            Math.Clamp(width, view.MinimumWidth, Math.Max(view.MinimumWidth, view.MaximumWidth)),
            Math.Clamp(height, view.MinimumHeight, Math.Max(view.MinimumHeight, view.MaximumHeight)));
    }

    public override void PlatformArrange(Rect frame)
    {
        var bounds = new Rect(0, 0, frame.Width, frame.Height);
        if (VirtualView is ItemsView items)
            Items.Arrange(items, bounds);
        else if (VirtualView is ICrossPlatformLayout layout)
            layout.CrossPlatformArrange(bounds);
    }

    /// <summary>A rough size for a view that shows text: 0.6 em a character, 1.4 em a line (null for
    /// other views).</summary>
    static Size? TextSize(IView view)
    {
        string text = view switch
        {
            Label label => label.Text ?? label.FormattedText?.ToString(),
            ITextInput input => string.IsNullOrEmpty(input.Text) ? (view as IPlaceholder)?.Placeholder : input.Text,
            IText t => t.Text,
            Slider => new string(' ', 16),
            Switch => new string(' ', 6),
            _ => null,
        };
        if (text == null)
            return null;
        double size = view is ITextStyle { Font.Size: > 0 } style ? style.Font.Size : 14;
        var padding = view is IPadding { Padding.IsNaN: false } p ? p.Padding : Thickness.Zero;
        double extra = view is Button ? 20 : 0;
        return new Size(text.Length * size * 0.6 + padding.HorizontalThickness + extra,
                        size * 1.4 + padding.VerticalThickness + extra / 2);
    }
}

/// <summary>Items views: a view per item made from the item template, as a platform makes them.</summary>
static class Items
{
    sealed record Made(object Template, object[] Items, List<View> Views);

    static readonly System.Runtime.CompilerServices.ConditionalWeakTable<ItemsView, Made> made = new();

    /// <summary>The item views, made again when the items or the template changed.</summary>
    public static List<View> ViewsOf(ItemsView view)
    {
        var items = (view.ItemsSource as IEnumerable)?.Cast<object>().ToArray() ?? [];
        if (made.TryGetValue(view, out var old) && old.Template == view.ItemTemplate && old.Items.SequenceEqual(items))
            return old.Views;
        foreach (var v in old?.Views ?? [])
            view.RemoveLogicalChild(v);
        var views = items.Select(item => Make(view, item)).ToList();
        made.AddOrUpdate(view, new Made(view.ItemTemplate, items, views));
        return views;
    }

    static View Make(ItemsView owner, object item)
    {
        var template = owner.ItemTemplate is DataTemplateSelector selector
            ? selector.SelectTemplate(item, owner)
            : owner.ItemTemplate;
        var view = template?.CreateContent() switch
        {
            View v => v,
            _ => new Label { Text = item?.ToString() },
        };
        view.BindingContext = item;
        owner.AddLogicalChild(view);
        return view;
    }

    static bool Horizontal(ItemsView view) =>
        view is StructuredItemsView { ItemsLayout: LinearItemsLayout { Orientation: ItemsLayoutOrientation.Horizontal } }
        || view is CarouselView;

    public static Size Measure(ItemsView view, double width, double height)
    {
        bool across = Horizontal(view);
        double along = 0, side = 0;
        foreach (IView item in ViewsOf(view))
        {
            var size = across ? item.Measure(double.PositiveInfinity, height) : item.Measure(width, double.PositiveInfinity);
            along += across ? size.Width : size.Height;
            side = Math.Max(side, across ? size.Height : size.Width);
        }
        return across ? new Size(along, side) : new Size(side, along);
    }

    public static void Arrange(ItemsView view, Rect bounds)
    {
        bool across = Horizontal(view);
        double at = 0;
        foreach (IView item in ViewsOf(view))
        {
            var size = item.DesiredSize;
            item.Arrange(across ? new Rect(at, 0, size.Width, bounds.Height) : new Rect(0, at, bounds.Width, size.Height));
            at += across ? size.Width : size.Height;
        }
    }
}
