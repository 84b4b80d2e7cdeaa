/*
 * Starts the iOS app, handing control to UIKit with AppDelegate as the application delegate.
 */
using Foundation;
using UIKit;

namespace BelvoFen
{
    public class Program
    {
        static void Main(string[] args)
        {
            UIApplication.Main(args, null, typeof(AppDelegate));
        }
    }
}
