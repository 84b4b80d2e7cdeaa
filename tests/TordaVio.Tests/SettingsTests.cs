/*
 * Checks the four viewer settings from start to finish. It drives the settings dialog through an
 * AppSession and requires the saved values to reach the 2D viewer and the preferences file, and
 * then to show again in a new session. A second test swaps the static DeviceInfo.Current to show
 * that SettingsManager defaults follow the device idiom, that saved values override them and that
 * ResetSettings restores them.
 */
using System.Reflection;
using BelvoFen.Classes;
using BelvoFen.GUI.Controls;
using Microsoft.Maui.Devices;

namespace TordaVio.Tests;

public class SettingsTests
{
    [Fact]
    public void SavedSettingsReachTheViewAndSurviveARestart()
    {
        // The file text is captured inside the first session so that the second session can start
        // from what the save wrote, as a restart would.
        string preferences;
        using (var app = new AppSession())
        {
            app.Open(AppSession.Sample("sample.pes")).Run("tap Settings");
            // Switches fixes the order as edge optimisation, live section colour, crosshairs and
            // design box, and these are the values before any save.
            Assert.Equal([false, true, true, true], Switches(Assert.IsType<SettingsDlg>(app.Page)));

            app.Run("set #OptimizeEdgeDrawingSwitch true").Run("set #SectionColorChangeDuringPickerSwitch false")
                .Run("set #ShowCrossHairsSwitch false").Run("set #ShowDesignBoxSwitch false").Run("tap Save Settings");

            Assert.Contains("[toast] Software Settings have been saved.", app.Output);
            Assert.IsType<BelvoFen.GUI.Viwes.MainPage>(app.Page);
            var viewer = app.ViewModel.m_Viewer2D;
            Assert.True(viewer.OptimizeEdgeDrawing);
            // The crosshair and design box flags are asserted only after ten pointer moves over
            // the drawing and a wait, so they cover the state after interaction and not just the
            // state right after saving.
            for (int i = 0; i < 10; i++)
                app.Run($"pointer #gdc move {100 + i} 100");
            app.Run("wait 1200");
            Assert.False(viewer.bDrawCrossHairs);
            Assert.False(viewer.IsToggleBoxVisibile());
            preferences = File.ReadAllText(Path.Combine(app.Home, "preferences.json"));
        }

        // The restarted session must show the saved, inverted values in both the viewer and the
        // reopened dialog.
        using var restarted = new AppSession(preferences);
        Assert.True(restarted.ViewModel.m_Viewer2D.OptimizeEdgeDrawing);
        restarted.Run("tap Settings");
        Assert.Equal([true, false, false, false], Switches(Assert.IsType<SettingsDlg>(restarted.Page)));
    }

    [Theory]
    [InlineData("Phone", true, false)]
    [InlineData("Tablet", true, true)]
    [InlineData("Desktop", false, true)]
    public void DefaultsFollowTheDeviceUntilSavedAndAgainAfterReset(string idiom, bool optimizeEdges, bool liveColour)
    {
        using var app = new AppSession();
        // DeviceInfo.Current is static and shared with other tests, so it is kept here and
        // restored in finally even when an assertion fails.
        var hostDevice = DeviceInfo.Current;
        SetDevice(new Device(DeviceIdiom.Create(idiom)));
        try
        {
            bool[] defaults = [optimizeEdges, liveColour, true, true];
            var settings = new SettingsManager();
            Assert.Equal(defaults, Values(settings));

            // Each value is saved as the opposite of its default, so a fresh SettingsManager
            // matches only if it reads the stored values rather than the device defaults.
            settings.SaveSettings(!optimizeEdges, !liveColour, false, false);
            Assert.Equal(defaults.Select(v => !v), Values(new SettingsManager()));

            settings.ResetSettings();
            Assert.Equal(defaults, Values(new SettingsManager()));
        }
        finally
        {
            SetDevice(hostDevice);
        }
    }

    static bool[] Switches(SettingsDlg dialog) =>
        [dialog.OptimizeEdgeDrawing, dialog.SectionColorChangeDuringPicker, dialog.ShowCrossHairs, dialog.ShowDesignBox];

    static bool[] Values(SettingsManager settings) =>
        [settings.OptimizeEdgeDrawing, settings.SectionColorChangeDuringPicker, settings.ShowCrossHairs, settings.ShowDesignBox];

    /// <summary>
    /// Reflection sets the static device through the non-public SetCurrent, and the null target
    /// works because the method is static.
    /// </summary>
    static void SetDevice(IDeviceInfo device) =>
        typeof(DeviceInfo).GetMethod("SetCurrent", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, [device]);

    sealed class Device(DeviceIdiom idiom) : IDeviceInfo
    {
        public DeviceIdiom Idiom => idiom;
        public string Model => "";
        public string Manufacturer => "";
        public string Name => "";
        public string VersionString => "";
        public Version Version => new();
        public DevicePlatform Platform => DevicePlatform.Unknown;
        public DeviceType DeviceType => DeviceType.Virtual;
    }
}
