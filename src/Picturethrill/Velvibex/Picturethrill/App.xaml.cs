/*
 * Stores any command-line arguments in the application's shared Properties under "Args" before
 * normal WPF startup continues.
 */
namespace Velvibex.Picturethrill {
    using System.Windows;
    
    public partial class App : System.Windows.Application {

        ///<summary>
        ///ArgsPropertiesName
        /// </summary>
        internal const string ArgsPropertiesName = "Args";

        protected override void OnStartup(StartupEventArgs e)
        {
            // An empty argument list stores nothing, so readers must treat a missing "Args" entry
            // as no arguments.
            if (e.Args != null && e.Args.Length > 0) { Properties[ArgsPropertiesName] = e.Args; }
            base.OnStartup(e);
        }
    }
}
