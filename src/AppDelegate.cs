/*
 * Registers the iOS app delegate, which builds the app through MauiProgram.CreateMauiApp.
 */
using Foundation;

namespace BelvoFen
{
    [Register("AppDelegate")]
    public class AppDelegate : MauiUIApplicationDelegate
    {
        protected override MauiApp CreateMauiApp() => MauiProgram.CreateMauiApp();
    }
}
