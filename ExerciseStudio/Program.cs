using System;
using System.Windows;

namespace TorneNex.SymeLix
{
    /// <summary>
    /// Starts the program's StudioWindow; Studio Training and Study Studio compile this file too. An
    /// exception that reaches the dispatcher is shown in the window's browser.
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static void Main()
        {
            Application anApplication = new Application();
            StudioWindow aStudioWindow = new StudioWindow();
            anApplication.DispatcherUnhandledException += (theSender, theEventArguments) =>
            {
                theEventArguments.Handled = true;
                aStudioWindow.HandleException(theEventArguments.Exception);
            };
            anApplication.Run(aStudioWindow);
        }
    }
}
