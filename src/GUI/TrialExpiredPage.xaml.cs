/*
 * Page shown once the trial has run out, whose two button handlers open external web pages through
 * the MAUI launcher.
 */
using System;
using Microsoft.Maui.Controls;

namespace BelvoFen.GUI
{
    public partial class TrialExpiredPage : ContentPage
    {
        public TrialExpiredPage()
        {
            InitializeComponent();
           
        }

        private async void OnPurchaseClicked(object sender, EventArgs e)
        {
            // Opens the purchase page outside the app, while this page stays on screen.
            Microsoft.Maui.ApplicationModel.Launcher.Default.OpenAsync(new Uri("https://www.vendor.example/2018/02/22/download-and-installation/"));
        }

        private async void OnContactSupportClicked(object sender, EventArgs e)
        {
            Microsoft.Maui.ApplicationModel.Launcher.Default.OpenAsync(new Uri("https://support.vendor.example/hc/en-us"));
        }
    }
}
