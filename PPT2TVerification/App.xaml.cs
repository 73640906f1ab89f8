/*
 * Calls MyTracer.DebugOn when the application starts, before the base startup handling runs.
 */
using System.Windows;
using AlvoNor;

namespace PPT2TVerification {
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application {
        protected override void OnStartup(StartupEventArgs e) {
            MyTracer.DebugOn();
            base.OnStartup(e);
        }
    }
}
