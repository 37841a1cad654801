/*
 * Hosts the installer's WPF interface inside the bootstrapper engine. Run records the UI thread's
 * dispatcher, captures the apply result, builds the view model, starts detection and shows the
 * window. It then blocks in the dispatcher loop until the view model shuts it down, and finally
 * hands the stored apply status to the engine as the exit code.
 */
using System;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using System.Windows;
using System.Windows.Threading;

[assembly: BootstrapperApplication(typeof(BELTEDOR.Oppd30eInstallerUI.InstallerUIBootstrapper))]

namespace BELTEDOR.Oppd30eInstallerUI
{
    public class InstallerUIBootstrapper : BootstrapperApplication
    {
        public Window installerMainWindow;
        public IntPtr installerMainWindowHandle;
        /// <summary>
        /// Stays 0 unless ApplyComplete fires, so closing the window without applying quits with 0.
        /// </summary>
        private int applyStatus;
        public static Dispatcher BootstrapperDispatcher { get; private set; }

        protected override void Run()
        {
            Engine.Log(LogLevel.Verbose, "Running the custom WPF UI.");

            // Stored statically so the view model's Close can call InvokeShutdown on this thread's
            // dispatcher, which makes Dispatcher.Run below return.
            BootstrapperDispatcher = Dispatcher.CurrentDispatcher;

            // 適用結果を終了コードとして返す（画面を閉じる前に受け取るため、ビューモデルより先に登録）
            ApplyComplete += (_, ea) => applyStatus = ea.Status;
            Engine.Log(LogLevel.Verbose, "Creating a UI.");
            var viewModel = new ViewModels.InstallerMainWindowViewModel(this);

            Engine.Detect();

            try
            {
                var window = new InstallerMainWindow(viewModel);
                Engine.Log(LogLevel.Verbose, "Window show.");
                window.Show();
                // The handle is read after Show so that the window exists; the view model passes
                // this handle to Engine.Apply as the parent window.
                installerMainWindowHandle = new System.Windows.Interop.WindowInteropHelper(window).Handle;
            }
            catch (Exception ex)
            {
                Engine.Log(LogLevel.Error, ex.Message);
                // If the window cannot be built, the engine quits with the exception's HResult and
                // the dispatcher loop is never entered.
                Engine.Quit(ex.HResult);
                return;
            }

            Engine.Log(LogLevel.Verbose, "Dispatcher Run.");
            Dispatcher.Run();

            Engine.Log(LogLevel.Verbose, "Exiting custom WPF UI.");
            Engine.Quit(applyStatus);
        }
    }
}
