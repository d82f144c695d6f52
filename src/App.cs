/*
 * Starts the WPF application only in the first running process and, when another launch is
 * signalled, brings the existing main window back into view.
 */
using System;
using System.Windows;
using Microsoft.Shell;
using System.Collections.Generic;


namespace WIO
{
    public partial class App : Application, ISingleInstanceApp
    {
        /// <summary>
        /// Set in Main before Run so the callback can reach the main window.
        /// </summary>
        private static App application;

        [STAThread]
        public static void Main()
        {
            // When this returns false, Main returns without creating an App, so the later process
            // exits without a window.
            if (SingleInstance<App>.InitializeAsFirstInstance("first"))
            {
                application = new App();
                application.InitializeComponent();
                application.Run();

                // Allow single instance code to perform cleanup operations
                SingleInstance<App>.Cleanup();
            }
        }

        public bool SignalExternalCommandLineArgs(IList<string> args)
        {
            // A second instance was started: bring the main window back into view.
            if (application != null)
            {
                if (!application.MainWindow.IsVisible)
                {
                    application.MainWindow.Show();
                }

                if (application.MainWindow.WindowState == WindowState.Minimized)
                {
                    application.MainWindow.WindowState = WindowState.Normal;
                }
            }
            return true;
        }
    }
}
