/*
 * Covers which page a session opens on. With no stored data it shows the main page, with a stored
 * installation date it shows the main page or the trial expired page, and the expired page's
 * buttons send their URLs to the launcher.
 */
using BelvoFen.GUI;

namespace TordaVio.Tests;

public class StartTests
{
    const string PurchaseUrl = "https://www.vendor.example/2018/02/22/download-and-installation/";
    const string SupportUrl = "https://support.vendor.example/hc/en-us";

    [Fact]
    public void FirstStartShowsTheMainPage()
    {
        using var app = new AppSession();

        Assert.IsType<BelvoFen.GUI.Viwes.MainPage>(app.Page);
        Assert.Contains("[label] Open", app.Host.Show());
    }

    [Theory]
    [InlineData(4, typeof(BelvoFen.GUI.Viwes.MainPage))]
    [InlineData(-4, typeof(TrialExpiredPage))]
    public void TheTrialEndsSixMonthsAfterTheStoredInstallationDate(int daysAfterSixMonthsAgo, Type page)
    {
        // The date sits four days on either side of six months ago: +4 is still inside the trial,
        // and -4 is past it.
        using var app = new AppSession(Installed(DateTime.UtcNow.AddMonths(-6).AddDays(daysAfterSixMonthsAgo)));

        Assert.IsType(page, app.Page);
    }

    [Theory]
    [InlineData("Purchase", PurchaseUrl)]
    [InlineData("Contact Support", SupportUrl)]
    public void ExpiredPageButtonsOpenTheirUrls(string button, string url)
    {
        using var app = new AppSession(Installed(DateTime.UtcNow.AddMonths(-7)));

        app.Run($"tap {button}");

        Assert.Contains($"[launcher] {url}", app.Output);
    }

    /// <summary>
    /// The date is written in round-trip "o" format inside the preferences JSON that the session
    /// starts from.
    /// </summary>
    static string Installed(DateTime date) => $$"""{ "": { "InstallationDate": "{{date:o}}" } }""";
}
