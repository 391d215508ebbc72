/*
 * Saves the command-line arguments into Parameters before base startup runs, so other code can
 * read them.
 */
using System.Windows;

namespace RenneRo
{
    public partial class App : Application
    {
        public string[] Parameters { get; set; }
        protected override void OnStartup(StartupEventArgs e)
        {
            this.Parameters = e.Args;
            base.OnStartup(e);
        }
    }
}
