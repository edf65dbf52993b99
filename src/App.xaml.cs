/*
 * Reads the startup arguments and opens a PingTerminalWindow with them, or shows the usage text
 * and shuts down.
 */
using System.Windows;

namespace CarbonPinger
{
    public partial class App : Application
    {
        // PingTerminal <target> <ICMP|TCP> [port]; closing the window ends the program.
        private void App_Startup(object sender, StartupEventArgs e)
        {
            int port = 0;
            // A third argument must parse as an integer; with only two arguments, port stays 0.
            if (e.Args.Length < 2 || (e.Args.Length > 2 && !int.TryParse(e.Args[2], out port)))
            {
                MessageBox.Show("PingTerminal <target> <ICMP|TCP> [port]", "Usage", MessageBoxButton.OK, MessageBoxImage.Information);
                Shutdown();
                return;
            }

            new PingTerminalWindow(e.Args[0], e.Args[1], port).Show();
        }
    }
}
