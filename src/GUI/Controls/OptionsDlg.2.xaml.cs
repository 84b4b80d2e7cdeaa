using System;
using System.Diagnostics.CodeAnalysis;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Mopups.Pages;
using BelvoFen.Persistence;

namespace BelvoFen.GUI.Controls;

/// <summary>
/// Class for creating a settings window with popup support
/// </summary>
public partial class SettingsDlg : PopupPage
{
	public SettingsDlg()
	{
		InitializeComponent();
    }

    // Triggered when settings are changed and saved in user_settings.json file
    private async void OnSaveSettingsClicked(object sender, EventArgs e)
    {
        // User settings service is used to save and read user settings from user_settings.json file
        var userSettingsService= App.Current!.Handler!.MauiContext!.Services.GetService(typeof(IUserSettings)) as IUserSettings;

        try
        {
            userSettingsService!.ShowDesignBox = ShowDesignBoxSwitch.IsToggled;
            userSettingsService!.ShowCrossHairs = ShowCrossHairsSwitch.IsToggled;
            userSettingsService!.SectionColorChangeDuringPicker = SectionColorChangeDuringPickerSwitch.IsToggled;
            userSettingsService!.FastEdgePolyLineMode = OptimizeEdgeDrawingSwitch.IsToggled;

            userSettingsService!.Save();
        }
        catch
        {
            await DisplayAlert("Log", "Somthing went wrong, settings file is missing or corrupted.\nSettings was not saved!", "OK");
        }
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();
    }
}
