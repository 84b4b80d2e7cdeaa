// Stand-in for the Mopups library (not served by NuGet here): the popup page type, its scale
// animation settings, the navigation service and its builder hook, with the members TordaVio uses.
using Microsoft.Maui.Hosting;

namespace Mopups.Pages
{
    /// <summary>A page shown over the current one; here it is pushed like any other page.</summary>
    public class PopupPage : ContentPage
    {
        public bool CloseWhenBackgroundIsClicked { get; set; } = true;

        public Animations.ScaleAnimation? Animation { get; set; }
    }
}

namespace Mopups.Animations
{
    public enum MoveAnimationOptions { Center, Left, Right, Top, Bottom }

    /// <summary>How a popup scales in and out; kept as settings, there is no screen to animate.</summary>
    public class ScaleAnimation
    {
        public uint DurationIn { get; set; } = 200;
        public Easing EasingIn { get; set; } = Easing.Linear;
        public MoveAnimationOptions PositionIn { get; set; }
        public MoveAnimationOptions PositionOut { get; set; }
        public double ScaleIn { get; set; } = 0.8;
        public double ScaleOut { get; set; } = 0.8;
    }
}

namespace Mopups.Interfaces
{
    public interface IPopupNavigation
    {
    }
}

namespace Mopups.Services
{
    public class MopupService : Interfaces.IPopupNavigation
    {
        public static Interfaces.IPopupNavigation Instance { get; } = new MopupService();
    }
}

namespace Mopups.Hosting
{
    public static class AppHostBuilderExtensions
    {
        public static MauiAppBuilder ConfigureMopups(this MauiAppBuilder builder) => builder;
    }
}
