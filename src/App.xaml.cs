using BelvoFen.Classes;
using BelvoFen.GUI;

namespace BelvoFen;

public partial class App : Application
{
    private readonly TrialManager _trialManager;
    public static SettingsManager _settingsManager { get; private set; }

    public App()
    {
        InitializeComponent();

        _trialManager = new TrialManager();
        _settingsManager = new SettingsManager();

        if (!_trialManager.IsTrialValid())
            MainPage = new TrialExpiredPage();
        else
            MainPage = new AppShell();
    }
}
