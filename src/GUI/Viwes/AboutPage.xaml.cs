/*
 * About page that binds to itself, shows the version and device idiom, hides the shell bar on
 * phones, and closes by popping the navigation stack.
 */
using System;
using System.Windows.Input;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;

namespace BelvoFen.GUI.Viwes;

public partial class AboutPage : ContentPage
{
    public ICommand OpenWebsiteCommand { get; }

    public AboutPage()
    {
        InitializeComponent();

        OpenWebsiteCommand = new Command(OpenWebsite);

        // The command is assigned first because the get-only property raises no change notice, so
        // bindings read it only once, here.
        BindingContext = this;

        versionLabel.Text = "Software Version " + AppInfo.Current.VersionString + " Copyright �2024 |" + Microsoft.Maui.Devices.DeviceInfo.Current.Idiom;

        if (Microsoft.Maui.Devices.DeviceInfo.Current.Idiom == Microsoft.Maui.Devices.DeviceIdiom.Phone)
        {
            // Only phones lose the shell navigation bar, and other idioms keep it.
            Shell.SetNavBarIsVisible(this, false);
        }
    }

    private void OpenWebsite()
    {
        Launcher.Default.OpenAsync(new Uri("https://www.vendor.example"));
    }

    private async void OnCloseButtonClicked(object sender, EventArgs e)
    {
        // Navigate back or close the page
        await Navigation.PopAsync();
    }
}
