/*
 * Handles startup arguments, then opens the main window. A "kill" argument calls
 * OneInstance.KillInstance, and "version=X" stores a Version under the "version" application
 * property. Without that argument, the property falls back to the file version of LOGic.exe.
 * Unhandled dispatcher exceptions are shown to the user, then the process exits.
 */
using System;
using System.Diagnostics;
using System.Windows;
using PDA.UtilFunctions;
using PDA.UtilFunctions.winapi;

namespace InstallLOGicUpdate
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        void App_Startup(object sender, StartupEventArgs e) {
            for (int i = 0; i != e.Args.Length; ++i)
            {
                // Each argument is lowercased in place, so matching ignores case.
                e.Args[i] = e.Args[i].ToLower();
                if (e.Args[i] == "kill")
                {
                    OneInstance.KillInstance();
                }
                if (e.Args[i].StartsWith("version="))
                {
                    // Passing "version=" twice makes Add throw, because the key already exists.
                    Current.Properties.Add("version", new Version(e.Args[i].Split('=')[1]));
                }
            }
            OneInstance oneInstance = new OneInstance();
            // The indexer gives null for an absent key, so this runs only when no version argument
            // was passed.
            if (Current.Properties["version"]==null)
            {
                FileVersionInfo finfo=null;
                try {
                    // The relative path resolves against the current working directory. Only a
                    // missing file is ignored.
                    finfo = FileVersionInfo.GetVersionInfo("LOGic.exe");
                } catch (System.IO.FileNotFoundException) {
                    // ignore
                }
                if (finfo!=null) {
                    Current.Properties.Add("version", new Version(finfo.FileVersion));
                }
            }
            MainWindow mw = new MainWindow();
            mw.Show();
        } // App_Startup

        void Application_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            MessageBox.Show(e.Exception.WalkExceptions(), "Install LOGic Update: An unhandled exception occurred", MessageBoxButton.OK, MessageBoxImage.Warning);
            // Marks the exception handled, then ends the process with exit code 0.
            e.Handled = true;
            Environment.Exit(0);
        }
    } // class App
} // namespace InstallLOGicUpdate
