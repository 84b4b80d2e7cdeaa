using CommunityToolkit.Maui.Alerts;
using BelvoFen.Classes;
using Mopups.Pages;

namespace BelvoFen.GUI.Controls;

/// <summary>
/// Provides code behind for the Settings dialog (OptionsDlg.xaml), where
/// the Mopups Nuget Package is used for popup page dialogs.
/// </summary>
public partial class SettingsDlg : PopupPage
{
    private readonly SettingsManager _settingsManager;

    /// <summary>
    /// This is the switch that enables/disables optimize edge for drawing lines.
    /// </summary>
    public bool OptimizeEdgeDrawing
    {
        get => OptimizeEdgeDrawingSwitch.IsToggled;
    }
    /// <summary>
    /// This is the switch that enables/disables the color change during the picker.
    /// </summary>
    public bool SectionColorChangeDuringPicker
    {
        get => SectionColorChangeDuringPickerSwitch.IsToggled;
    }
    /// <summary>
    /// This is the switch that enable/disables the cross hairs on the body outline path.
    /// </summary>
    public bool ShowCrossHairs
    {
        get => ShowCrossHairsSwitch.IsToggled;
    }
    /// <summary>
    /// This is the switch that enable/disables the design box that appears when a body path is being drawn.
    /// </summary>
    public bool ShowDesignBox
    {
        get => ShowDesignBoxSwitch.IsToggled;
    }
    /// <summary>
    /// Constructor for the dialog. Requires a BindingContext of the software _settingsManager
    /// for the purpose of data binding with the bool properties.
    /// </summary>
    public SettingsDlg()
	{
		InitializeComponent();

        _settingsManager = App.SettingsManager;
        BindingContext = _settingsManager;
    }
    /// <summary>
    /// Responds to the save settings button click. Before clearing the 
    /// dialog from the screen, calls the settings manager to save the
    /// settings as the new app settings. Then sends a popup toast message.
    /// </summary>
    /// <param name="sender">The button object.</param>
    /// <param name="e">The EventArgs</param>
    private async void OnSaveSettingsClicked(object sender, EventArgs e)
    {
        _settingsManager.SaveSettings(OptimizeEdgeDrawing, SectionColorChangeDuringPicker,
                ShowCrossHairs, ShowDesignBox);

        await Toast.Make("Software Settings have been saved.", CommunityToolkit.Maui.Core.ToastDuration.Short, 14)
               .Show();

        await Navigation.PopAsync();
    }
    /// <summary>
    /// Performs any tasks to setup the dialog for opening.
    /// </summary>
    protected override void OnAppearing()
    {
        base.OnAppearing();
    }
    /// <summary>
    /// Performs any tasks to complete when the dialog is closed.
    /// </summary>
    protected override async void OnDisappearing()
    {
        base.OnDisappearing();
    }
}
