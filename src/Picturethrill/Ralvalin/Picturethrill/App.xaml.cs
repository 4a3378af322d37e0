/*
 * Keeps the command-line arguments in Application.Properties under "Args".
 */
using System.Windows;

namespace Ralvalin.Picturethrill
{
    public partial class App : Application
    {
        internal const string ArgsPropertiesName = "Args";

        protected override void OnStartup(StartupEventArgs e)
        {
            // With no arguments the key is never set, so readers must treat its absence as an
            // empty list.
            if (e.Args != null && e.Args.Length > 0)
            {
                Properties[ArgsPropertiesName] = e.Args;
            }
            base.OnStartup(e);
        }
    }
}
