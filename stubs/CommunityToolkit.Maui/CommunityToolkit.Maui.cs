// Stand-in for CommunityToolkit.Maui (not served by NuGet here): the toast and the file saver that
// TordaVio calls. A toast prints "[toast] TEXT". The save dialog prints "[file saver] NAME - folder?"
// and reads a folder from standard input (an empty line cancels); the stream is written there.
using Microsoft.Maui.Hosting;

namespace CommunityToolkit.Maui
{
    public static class AppBuilderExtensions
    {
        public static MauiAppBuilder UseMauiCommunityToolkit(this MauiAppBuilder builder) => builder;
    }
}

namespace CommunityToolkit.Maui.Core
{
    public enum ToastDuration { Short, Long }
}

namespace CommunityToolkit.Maui.Alerts
{
    using CommunityToolkit.Maui.Core;

    public class Toast
    {
        public string Text { get; private init; } = "";

        public static Toast Make(string message, ToastDuration duration = ToastDuration.Short, double textSize = 14)
            => new Toast { Text = message };

        public Task Show(CancellationToken token = default)
        {
            Console.WriteLine($"[toast] {Text}");
            return Task.CompletedTask;
        }
    }
}

namespace CommunityToolkit.Maui.Storage
{
    public record FileSaverResult(string? FilePath, Exception? Exception)
    {
        public bool IsSuccessful => Exception is null;

        public void EnsureSuccess()
        {
            if (Exception is not null)
                throw Exception;
        }
    }

    public interface IFileSaver
    {
        Task<FileSaverResult> SaveAsync(string fileName, Stream stream, CancellationToken cancellationToken = default);
    }

    public class FileSaver : IFileSaver
    {
        public static IFileSaver Default { get; } = new FileSaver();

        public Task<FileSaverResult> SaveAsync(string fileName, Stream stream, CancellationToken cancellationToken = default)
        {
            Console.WriteLine($"[file saver] {fileName} - folder?");
            string? folder = Console.In.ReadLine()?.Trim();
            if (string.IsNullOrEmpty(folder))
                return Task.FromResult(new FileSaverResult(null, new OperationCanceledException("Saving was cancelled.")));

            // Written before returning, as the dialog closes only once the file is there.
            try
            {
                string path = Path.Combine(folder, fileName);
                stream.Position = 0;
                using var file = File.Create(path);
                stream.CopyTo(file);
                return Task.FromResult(new FileSaverResult(path, null));
            }
            catch (Exception ex)
            {
                return Task.FromResult(new FileSaverResult(null, ex));
            }
        }
    }
}
