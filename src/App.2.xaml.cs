/*
 * Sets up exception handling first, then builds the component tree and a MainPage bound to the
 * injected file view model. The static appInitializing flag is held true only while that
 * construction runs.
 */
namespace BelvoFen;

using BelvoFen.Classes.General;
using BelvoFen.Popups;
using BelvoFen.ViewModels.General;
using Microsoft.Maui.Controls.Xaml.Internals;

public partial class App : Application
{
	public MyFiles.FileViewModel viewModel;
	public static string FEEDBACK_DIRECTORY = "Feedback";
	public static HoopVisualizer HoopVisualizer { get; set; }
    public static bool appInitializing = false;
    public static bool isPractice = false;

    public App(MyFiles.FileViewModel viewModel)
	{
        BelvoFen.misc.Exception.HandleMauiExceptions();
        BelvoFen.misc.Exception.HandleUnhandledExceptions();

        appInitializing = true;
        InitializeComponent();

		this.viewModel = viewModel;   

		MainPage = new MainPage(viewModel);
        appInitializing = false;
    }
}
