/*
 * Copies command-line arguments into application properties under "Args" before the window is
 * created, and MainWindow reads them once it has loaded.
 */
using Application = System.Windows.Application;

namespace Ralvalin.PicOfDay
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App
    {
        internal const string ArgsPropertiesName = "Args";

        protected override void OnStartup(System.Windows.StartupEventArgs e)
        {
            // The key stays unset when there are no arguments, so MainWindow's null check skips
            // option parsing.
            if (e.Args != null &&
                e.Args.Length > 0)
            {
                // Store the input arguments in the application properties so that
                // they are accessible from the rest of the application.
                this.Properties[ArgsPropertiesName] = e.Args;
            }

            base.OnStartup(e);
        }
    }
}
