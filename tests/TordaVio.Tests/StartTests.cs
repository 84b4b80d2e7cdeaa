namespace TordaVio.Tests;

public class StartTests
{
    [Fact]
    public void FirstStartShowsTheMainPage()
    {
        using var app = new AppSession();

        Assert.IsType<BelvoFen.GUI.Viwes.MainPage>(app.Page);
        Assert.Contains("[label] Open", app.Host.Show());
    }
}
