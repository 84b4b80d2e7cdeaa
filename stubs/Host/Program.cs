// Stand-in for the platform: the exe's entry point. Starts TordaVio and runs the typed commands read
// from standard input, one a line, until `quit`, the app quits, or the end of input.
namespace Host;

public static class Program
{
    public static void Main()
    {
        var host = HostApp.Start();
        string line;
        while ((line = Console.In.ReadLine()) != null && host.Execute(line))
        {
        }
        host.Dispose();
    }
}
