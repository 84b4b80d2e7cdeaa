// Stand-in for the platform: the MAUI Essentials services TordaVio calls (preferences kept in a JSON
// file, device and app info, the launcher, the file picker), installed through MAUI's own internal
// SetDefault/SetCurrent setters. The picker reads its answer from standard input.
using System.Globalization;
using System.Reflection;
using System.Text.Json;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Storage;

namespace Host;

static class Essentials
{
    /// <summary>TORDAVIO_HOME, or ~/.tordavio: where the preferences file is kept.</summary>
    public static string Home
    {
        get
        {
            string home = Environment.GetEnvironmentVariable("TORDAVIO_HOME");
            if (string.IsNullOrEmpty(home))
                home = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".tordavio");
            Directory.CreateDirectory(home);
            return home;
        }
    }

    public static void Install()
    {
        Set(typeof(Preferences), "SetDefault", new HostPreferences(Path.Combine(Home, "preferences.json")));
        Set(typeof(DeviceInfo), "SetCurrent", new HostDeviceInfo());
        Set(typeof(AppInfo), "SetCurrent", new HostAppInfo());
        Set(typeof(Launcher), "SetDefault", new HostLauncher());
        Set(typeof(FilePicker), "SetDefault", new HostFilePicker());
    }

    static void Set(Type type, string setter, object implementation) =>
        (type.GetMethod(setter, BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public)
            ?? throw new MissingMethodException(type.FullName, setter)).Invoke(null, [implementation]);
}

/// <summary>Preferences in a JSON file ({ sharedName: { key: text } }; "" is the default set).</summary>
sealed class HostPreferences(string file) : IPreferences
{
    readonly Dictionary<string, Dictionary<string, string>> sets = File.Exists(file)
        ? JsonSerializer.Deserialize<Dictionary<string, Dictionary<string, string>>>(File.ReadAllText(file))
        : new();

    Dictionary<string, string> Set(string sharedName)
    {
        if (!sets.TryGetValue(sharedName ?? "", out var set))
            sets[sharedName ?? ""] = set = new();
        return set;
    }

    void Change(string sharedName, Action<Dictionary<string, string>> change)
    {
        lock (sets)
        {
            change(Set(sharedName));
            File.WriteAllText(file, JsonSerializer.Serialize(sets, new JsonSerializerOptions { WriteIndented = true }));
        }
    }

    public bool ContainsKey(string key, string sharedName = null)
    {
        lock (sets)
            return Set(sharedName).ContainsKey(key);
    }

    public void Remove(string key, string sharedName = null) => Change(sharedName, set => set.Remove(key));

    public void Clear(string sharedName = null) => Change(sharedName, set => set.Clear());

    public void Set<T>(string key, T value, string sharedName = null) => Change(sharedName, set =>
    {
        if (value == null)
            set.Remove(key);
        else
            set[key] = value switch
            {
                bool b => b ? "true" : "false",
                DateTime d => d.ToString("o", CultureInfo.InvariantCulture),
                DateTimeOffset d => d.ToString("o", CultureInfo.InvariantCulture),
                IFormattable f => f.ToString(null, CultureInfo.InvariantCulture),
                _ => value.ToString(),
            };
    });

    public T Get<T>(string key, T defaultValue, string sharedName = null)
    {
        string text;
        lock (sets)
            if (!Set(sharedName).TryGetValue(key, out text))
                return defaultValue;
        var type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
        try
        {
            return (T)(type == typeof(string) ? text
                : type == typeof(DateTime) ? DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind)
                : type == typeof(DateTimeOffset) ? DateTimeOffset.Parse(text, CultureInfo.InvariantCulture)
                : Convert.ChangeType(text, type, CultureInfo.InvariantCulture));
        }
        catch (FormatException)
        {
            return defaultValue;
        }
    }
}

sealed class HostDeviceInfo : IDeviceInfo
{
    public string Model => "Host";
    public string Manufacturer => "TordaVio Host";
    public string Name => Environment.MachineName;
    public string VersionString => Environment.OSVersion.Version.ToString();
    public Version Version => Environment.OSVersion.Version;
    public DevicePlatform Platform { get; } = DevicePlatform.Create("Host");
    public DeviceIdiom Idiom => DeviceIdiom.Desktop;
    public DeviceType DeviceType => DeviceType.Virtual;
}

/// <summary>The app's name and version, from the TordaVio assembly (the csproj's Version).</summary>
sealed class HostAppInfo : IAppInfo
{
    static readonly AssemblyName App = typeof(BelvoFen.MauiProgram).Assembly.GetName();

    public string PackageName => App.Name;
    public string Name => App.Name;
    public string VersionString => App.Version?.ToString();
    public Version Version => App.Version;
    public string BuildString => App.Version?.ToString();
    /// <summary>
    /// This stub always gives the Light theme, unlike MAUI, which reports the system's current
    /// theme.
    /// </summary>
    public AppTheme RequestedTheme => AppTheme.Light;
    public AppPackagingModel PackagingModel => AppPackagingModel.Unpackaged;
    public LayoutDirection RequestedLayoutDirection => LayoutDirection.LeftToRight;

    /// <summary>
    /// Does nothing in this stub, whereas MAUI's AppInfo opens the app's settings page.
    /// </summary>
    public void ShowSettingsUI()
    {
    }
}

/// <summary>Opening a URL or file prints it: "[launcher] URL".</summary>
sealed class HostLauncher : ILauncher
{
    /// <summary>
    /// Always true in this stub, whereas MAUI's Launcher reports whether some app on the device can
    /// open the URI.
    /// </summary>
    public Task<bool> CanOpenAsync(Uri uri) => Task.FromResult(true);

    /// <summary>
    /// Only prints the URI and reports success, whereas MAUI's Launcher hands it to the app that
    /// opens it.
    /// </summary>
    public Task<bool> OpenAsync(Uri uri)
    {
        Console.WriteLine($"[launcher] {uri.OriginalString}");
        return Task.FromResult(true);
    }

    public Task<bool> OpenAsync(OpenFileRequest request)
    {
        Console.WriteLine($"[launcher] {request.File?.FullPath}");
        return Task.FromResult(true);
    }

    public Task<bool> TryOpenAsync(Uri uri) => OpenAsync(uri);
}

/// <summary>The open dialog: prints "[file picker] TITLE" and reads a path from standard input
/// (an empty line or the end of input cancels).</summary>
sealed class HostFilePicker : IFilePicker
{
    /// <summary>
    /// The options' file types are ignored here, unlike MAUI, whose picker offers only files of
    /// those types.
    /// </summary>
    public Task<FileResult> PickAsync(PickOptions options = null)
    {
        Console.WriteLine($"[file picker] {options?.PickerTitle}");
        string path = Console.In.ReadLine()?.Trim();
        return Task.FromResult(string.IsNullOrEmpty(path) ? null : new FileResult(Path.GetFullPath(path)));
    }

    /// <summary>
    /// Gives at most one file, whereas MAUI's picker lets the user choose several.
    /// </summary>
    public async Task<IEnumerable<FileResult>> PickMultipleAsync(PickOptions options = null) =>
        await PickAsync(options) is { } file ? [file] : [];
}
