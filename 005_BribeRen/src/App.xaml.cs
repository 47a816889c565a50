using System.Windows;

namespace BribeRen
{
    /// <summary>
    /// The program's start: wires the brand, then opens MainWindow (StartupUri).
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            Eldavex.Setup();
            Eldavex.SetupAppearance();
            base.OnStartup(e);
        }
    }
}
