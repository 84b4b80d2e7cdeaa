using CommunityToolkit.Maui;
using CommunityToolkit.Maui.Storage;
using Mopups.Hosting;
using Mopups.Interfaces;
using Mopups.Services;
using BelvoFen.GUI.Viwes;

namespace BelvoFen
{
    public static class MauiProgram
    {
        public static MauiApp CreateMauiApp()
        {
            var builder = MauiApp.CreateBuilder();
            builder
                .UseMauiApp<App>()
                .UseMauiCommunityToolkit()
                .ConfigureMopups();

            // MainPage is built through DI by the shell, which hands it the file saver and the
            // popup navigation.
            builder.Services.AddSingleton<IFileSaver>(FileSaver.Default);
            builder.Services.AddSingleton<IPopupNavigation>(MopupService.Instance);
            builder.Services.AddTransient<MainPage>();

            return builder.Build();
        }
    }
}
