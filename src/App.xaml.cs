/*
 * Creates the trial checker and the static settings object at startup, then shows either the
 * expired-trial page or the main shell depending on the trial check.
 */
using BelvoFen.Classes;
using BelvoFen.GUI;

namespace BelvoFen;

public partial class App : Application
{
    private readonly TrialManager _trialManager;
    public static SettingsManager SettingsManager { get; private set; }

    public App()
    {
        InitializeComponent();

        _trialManager = new TrialManager();
        SettingsManager = new SettingsManager();

        if (!_trialManager.IsTrialValid())
            MainPage = new TrialExpiredPage();
        else
            MainPage = new AppShell();
    }
}
