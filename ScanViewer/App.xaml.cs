/*
 * Sets up NLog logging before the base startup runs. Info and above goes to the console, and Debug
 * and above goes to a daily file in a Logs folder under the base directory.
 */
namespace ScanViewer
{
    using NLog;
    using System.Windows;

    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            LogManager.Setup().LoadConfiguration(builder =>
            {
                builder.ForLogger().FilterMinLevel(LogLevel.Info).WriteToConsole();
                builder.ForLogger().FilterMinLevel(LogLevel.Debug).WriteToFile(fileName: "${basedir}/Logs/${shortdate}.txt", keepFileOpen: true);
            });

            base.OnStartup(e);
        }

        protected override void OnExit(ExitEventArgs e)
        {
            base.OnExit(e);
        }

    }
}
