using BelvoFen.Handlers.ViewModels;
using Host;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace TordaVio.Tests;

/// <summary>
/// Starts the app through the Host in a fresh preferences folder, captures what it prints and
/// answers its dialogs (file picker, save dialog) from a queue, as a user typing would.
/// </summary>
sealed class AppSession : IDisposable
{
    public static readonly string Samples = Path.Combine(AppContext.BaseDirectory, "Samples");

    readonly StringWriter output = new();
    readonly AnswerReader answers = new();
    readonly TextWriter savedOut = Console.Out;
    readonly TextReader savedIn = Console.In;

    public string Home { get; }
    public HostApp Host { get; }

    /// <param name="preferences">JSON written as the preferences file before the start, e.g. an old
    /// installation date.</param>
    public AppSession(string preferences = null)
    {
        Home = Directory.CreateTempSubdirectory("tordavio-test-").FullName;
        if (preferences != null)
            File.WriteAllText(Path.Combine(Home, "preferences.json"), preferences);
        Environment.SetEnvironmentVariable("TORDAVIO_HOME", Home);
        Console.SetOut(output);
        Console.SetIn(answers);
        Host = HostApp.Start();
    }

    /// <summary>Everything printed so far.</summary>
    public string Output => output.ToString();

    public Page Page => Host.CurrentPage;

    public BelvoFen.GUI.Viwes.MainPage MainPage => (BelvoFen.GUI.Viwes.MainPage)Host.CurrentPage;

    public MainPageViewModel ViewModel => (MainPageViewModel)MainPage.BindingContext;

    public T Find<T>(string name) where T : Element => Host.Find<T>(name);

    /// <summary>Runs typed commands; each answer is the line the next dialog reads.</summary>
    public AppSession Run(string command, params string[] dialogAnswers)
    {
        foreach (var answer in dialogAnswers)
            answers.Lines.Enqueue(answer);
        Host.Execute(command);
        return this;
    }

    /// <summary>Opens a file through the toolbar's Open, as a user picks it.</summary>
    public AppSession Open(string path) => Run("tap Open", path);

    public static string Sample(string name) => Path.Combine(Samples, name);

    /// <summary>The SVG transform that `show` gives what the view draws (the view unturned).</summary>
    public static string Translate(View view)
    {
        var at = HostApp.Origin(view);
        return string.Create(System.Globalization.CultureInfo.InvariantCulture, $"translate({at.X:0.##} {at.Y:0.##})");
    }

    public void Dispose()
    {
        Host.Dispose();
        Console.SetOut(savedOut);
        Console.SetIn(savedIn);
        Directory.Delete(Home, true);
    }

    sealed class AnswerReader : TextReader
    {
        public readonly Queue<string> Lines = new();

        public override string ReadLine() => Lines.Count > 0 ? Lines.Dequeue() : null;
    }
}
