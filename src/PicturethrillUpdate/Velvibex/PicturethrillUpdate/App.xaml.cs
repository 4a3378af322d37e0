/*
 * Keeps the command-line arguments under "Args", as Picturethrill's App does, then creates the
 * update window. The window does all its work and closes itself in its constructor, so it is never
 * shown, and the application shuts down once it returns.
 */
namespace Velvibex.PicturethrillUpdate
{
    using System.Windows;

    public partial class App : Application
    {
        internal const string ArgsPropertiesName = "Args";

        protected override void OnStartup(StartupEventArgs e)
        {
            if (e.Args != null && e.Args.Length > 0)
            {
                this.Properties[ArgsPropertiesName] = e.Args;
            }

            base.OnStartup(e);
            new PicturethrillUpdateWindow();
            this.Shutdown();
        }
    }
}
