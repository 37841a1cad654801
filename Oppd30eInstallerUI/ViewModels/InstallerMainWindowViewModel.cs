/*
 * Drives the install window by subscribing to the bootstrapper engine's detect, plan, execute and
 * apply events and turning them into bindable state: installed flag, busy flag, progress and
 * current package. Detect ends in DetectComplete, which plans automatically for uninstall, layout
 * or a non-full display; otherwise the Install or Uninstall button calls Plan. PlanComplete then
 * calls Apply with the window handle, progress events update the bars, and ApplyComplete clears
 * the busy flag and shuts the dispatcher down. With no bootstrapper (IsTest), the commands,
 * logging and Close return early so the view can run on its own.
 */
using System;
using System.Diagnostics;
using System.Windows;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Ioc;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace BELTEDOR.Oppd30eInstallerUI.ViewModels
{
    public class InstallerMainWindowViewModel : ViewModelBase
    {
        private string _PackageId = string.Empty;
        /// <summary>
        /// Null when the parameterless constructor is used, and IsTest is derived from that.
        /// </summary>
        private InstallerUIBootstrapper Bootstrapper;

        /// <summary>
        /// SimpleIoc picks this constructor when the locator resolves the view model, so that
        /// instance has no bootstrapper.
        /// </summary>
        [PreferredConstructor]
        public InstallerMainWindowViewModel()
        {
            InstallCommand = new RelayCommand(Install);
            UninstallCommand = new RelayCommand(Uninstall);
            CloseCommand = new RelayCommand(Close);
        }

        /// <summary>
        /// Initializes a new instance of the InstallerMainWindowViewModel class.
        /// </summary>
        public InstallerMainWindowViewModel(BootstrapperApplication bootstrapper) : this()
        {
            SetBootstrapper(bootstrapper);
        }

        /// <summary>
        /// for Debug run
        /// </summary>
        public bool IsTest { get { return null == Bootstrapper; } }

        public void SetBootstrapper(BootstrapperApplication bootstrapper)
        {
            // The handlers below subscribe on the argument, but Plan, Apply and logging go through
            // this cast field.
            Bootstrapper = bootstrapper as InstallerUIBootstrapper;
            bootstrapper.DetectPackageComplete += (_, ea) =>
            {
                LogEvent("DetectPackageComplete", ea.State.ToString());

                // Only the package with id Utility decides AlreadyInstalled: Present sets it true
                // and any other state sets it false, which also refreshes InstallText and
                // IsEnabledUninstall.
                if ("Utility" == ea.PackageId)
                {
                    if (PackageState.Present == ea.State)
                    {
                        AlreadyInstalled = true;
                    }
                    else
                    {
                        AlreadyInstalled = false;
                    }
                }
            };

            bootstrapper.DetectRelatedBundle += (_, ea) =>
            {
                LogEvent("DetectRelatedBundle", ea.Operation.ToString());
            };

            bootstrapper.DetectComplete += (s, ea) =>
            {
                LogEvent("DetectComplete");
                // Exceptions from the decision logic are logged here instead of propagating out of
                // the engine's callback.
                try
                {
                    DetectComplete(s, ea);
                }
                catch (Exception ex)
                {
                    LogEvent(ex.Message);
                }
            };

            bootstrapper.PlanRelatedBundle += (_, ea) =>
            {
                LogEvent("PlanRelatedBundle", ea.BundleId);
                LogEvent("PlanRelatedBundle", ea.State.ToString());
            };

            bootstrapper.PlanComplete += (_, ea) =>
            {
                LogEvent("PlanComplete", ea);
                // A non-negative status means success under the HRESULT convention, so apply
                // starts. On failure IsBusy is reset so that the buttons enable again.
                if (ea.Status >= 0)
                {
                    Bootstrapper.Engine.Apply(Bootstrapper.installerMainWindowHandle);
                }
                else
                {
                    LogEvent("PlanComplete", " but plan failed.");
                    IsBusy = false;
                }
            };

            bootstrapper.ApplyBegin += (_, ea) =>
            {
                LogEvent("ApplyBegin");
            };

            bootstrapper.ExecutePackageBegin += (_, ea) =>
            {
                LogEvent("ExecutePackageBegin", ea);
                // Set when a package starts and cleared when it completes, so bindings show only
                // the package currently executing.
                PackageId = ea.PackageId;
            };

            bootstrapper.ExecutePackageComplete += (_, ea) =>
            {
                LogEvent("ExecutePackageComplete", ea);
                PackageId = string.Empty;
            };

            bootstrapper.ExecuteProgress += (_, ea) =>
            {
                LogEvent("ExecuteProgress", String.Format("current:{0}% total:{1}%", ea.ProgressPercentage, ea.OverallPercentage));
                // ProgressPercentage covers the current package and OverallPercentage the whole
                // bundle.
                LocalProgress = ea.ProgressPercentage;
                GlobalProgress = ea.OverallPercentage;
            };

            bootstrapper.ApplyComplete += (_, ea) =>
            {
                LogEvent("ApplyComplete", ea);
                IsBusy = false;
                // Runs whether apply succeeded or not: Close stops the dispatcher loop in Run, so
                // the UI always ends after apply.
                Close();
            };

            // Logs the culture name, the same value LicenseText switches on.
            LogEvent("Initialize", ""+System.Globalization.CultureInfo.CurrentCulture);
        }

        #region Commands
        public RelayCommand CloseCommand { get; private set; }

        public void Close()
        {
            if (IsTest)
            {
                return;
            }

            LogEvent("Close UI");
            // Ends the Dispatcher.Run loop started in the bootstrapper's Run, after which the
            // engine quits.
            InstallerUIBootstrapper.BootstrapperDispatcher.InvokeShutdown();
        }
        #endregion

        #region Labels
        public string Title { get { return Properties.Resources.Title; } }
        public string Licensing { get { return Properties.Resources.Licensing; } }
        public bool IsCheckedLicense
        {
            get { return _IsCheckedLicense; }
            // LicenseTextVisibility and IsEnabled are computed from this flag, so their change
            // notifications are raised alongside it.
            set
            {
                _IsCheckedLicense = value;
                RaisePropertyChanged(() => IsCheckedLicense);
                RaisePropertyChanged(() => LicenseTextVisibility);
                RaisePropertyChanged(() => IsEnabled);
                RaisePropertyChanged(() => IsEnabledUninstall);
            }
        }
        private bool _IsCheckedLicense = false;

        public string LicenseText
        {
            get
            {
                // The culture name selects the text: ja-JP gets the Japanese license, and any
                // other name, such as en-US, gets the default one.
                var culture = "" + System.Globalization.CultureInfo.CurrentCulture;
                switch (culture)
                {
                    case "ja-JP":
                        return Properties.Resources.SoftwareLicense_ja_jp;
                    default:
                        return Properties.Resources.SoftwareLicense;
                }
            }
            // The setter ignores its value and only raises change notification, which makes
            // bindings re-read the getter.
            set { RaisePropertyChanged(() => LicenseText); }
        }

        /// <summary>
        /// Checking the license box collapses the license text.
        /// </summary>
        public Visibility LicenseTextVisibility { get { return IsCheckedLicense ? Visibility.Collapsed : Visibility.Visible; } }

        /// <summary>
        /// Reads Upgrade when detection found the Utility package present, and Install otherwise.
        /// </summary>
        public string InstallText { get { return AlreadyInstalled ? Properties.Resources.Upgrade : Properties.Resources.Install; } }

        public string UninstallText { get { return Properties.Resources.Uninstall; } }

        #endregion

        #region Enables
        public bool IsBusy
        {
            get { return _IsBusy; }
            // IsEnabled and IsEnabledUninstall depend on this flag, so they are re-raised whenever
            // it changes.
            set
            {
                _IsBusy = value;
                RaisePropertyChanged(() => IsBusy);
                RaisePropertyChanged(() => IsEnabled);
                RaisePropertyChanged(() => IsEnabledUninstall);
            }
        }
        private bool _IsBusy = false;

        /// <summary>
        /// Install needs an idle engine and an accepted license: busy false with the box checked
        /// gives true, and an unchecked box gives false.
        /// </summary>
        public bool IsEnabled { get { return !IsBusy && IsCheckedLicense; } }
        /// <summary>
        /// Uninstall needs no license acceptance but requires a detected install; in test mode it
        /// stays enabled so the view can be exercised.
        /// </summary>
        public bool IsEnabledUninstall { get { return !IsBusy && (AlreadyInstalled || IsTest); } }
        #endregion

        #region Progress
        public int LocalProgress
        {
            get { return _LocalProgress; }
            set
            {
                _LocalProgress = value;
                RaisePropertyChanged(() => LocalProgress);
            }
        }
        private int _LocalProgress = 0;

        public int GlobalProgress
        {
            get { return _GlobalProgress; }
            set
            {
                _GlobalProgress = value;
                RaisePropertyChanged(() => GlobalProgress);
            }
        }
        private int _GlobalProgress = 0;

        public string PackageId
        {
            get { return _PackageId; }
            set
            {
                _PackageId = value;
                RaisePropertyChanged(() => PackageId);
            }
        }

        public bool AlreadyInstalled
        {
            get { return _AlreadyInstalled; }
            set
            {
                _AlreadyInstalled = value;
                RaisePropertyChanged(() => AlreadyInstalled);
                RaisePropertyChanged(() => InstallText);
                RaisePropertyChanged(() => IsEnabledUninstall);
            }
        }
        private bool _AlreadyInstalled = false;
        #endregion

        #region Install
        public RelayCommand InstallCommand { get; private set; }

        private void Install()
        {
            // Set before planning so the buttons disable while plan and apply run; PlanComplete on
            // failure or ApplyComplete resets it.
            IsBusy = true;

            if (IsTest)
            {
                IsBusy = false;
                return;
            }

            if (AlreadyInstalled)
            {
                // An existing install is planned as UpdateReplace, otherwise as Install; either
                // way PlanComplete continues to Apply.
                Bootstrapper.Engine.Plan(LaunchAction.UpdateReplace);
            }
            else
            {
                Bootstrapper.Engine.Plan(LaunchAction.Install);
            }
        }
        #endregion

        #region Uninstall
        public RelayCommand UninstallCommand { get; private set; }

        private void Uninstall()
        {
            IsBusy = true;

            if (IsTest)
            {
                IsBusy = false;
                return;
            }

            Bootstrapper.Engine.Plan(LaunchAction.Uninstall);
        }
        #endregion

        #region Event
        private void DetectComplete(object sender, DetectCompleteEventArgs e)
        {
            // An uninstall requested on the command line is planned automatically, whatever the
            // detection status.
            if (LaunchAction.Uninstall == Bootstrapper.Command.Action)
            {
                Bootstrapper.Engine.Log(LogLevel.Verbose, "Invoking automatic plan for uninstall");
                Bootstrapper.Engine.Plan(LaunchAction.Uninstall);
            }
            else if (e.Status >= 0)
            {
                if (Bootstrapper.Command.Action == LaunchAction.Layout)
                {
                    Bootstrapper.Engine.Plan(LaunchAction.Layout);
                }
                else if (Bootstrapper.Command.Display != Display.Full)
                {
                    // Non-Interactive install
                    Bootstrapper.Engine.Log(LogLevel.Verbose, "Invoking automatic plan for non-interactive mode.");
                    Bootstrapper.Engine.Plan(LaunchAction.Install);
                }
                else
                {
                    // With full display nothing is planned here; the user starts Install or
                    // Uninstall from the window.
                    LogEvent("DetectComplete", string.Format("Command = {0}, {1}", Bootstrapper.Command.Action.ToString(), Bootstrapper.Command.Display.ToString()));
                }
            }
            else
            {
                // Failed detection plans nothing automatically and only logs the status.
                LogEvent("DetectComplete", string.Format("Status = {0}", e.Status));
            }
        }

        public void LogEvent(string eventName, string value = "")
        {
            if (IsTest)
            {
                return;
            }

            // An empty value omits the parentheses: LogEvent("ApplyBegin") logs "EVENT:
            // ApplyBegin", while LogEvent("Close", "x") logs "EVENT: Close (x)".
            if (value != string.Empty)
            {
                Bootstrapper.Engine.Log(LogLevel.Verbose, string.Format("EVENT: {0} ({1})", eventName, value));
            }
            else
            {
                Bootstrapper.Engine.Log(LogLevel.Verbose, string.Format("EVENT: {0}", eventName));
            }
        }
        /// <summary>
        /// Used for event-args callers; only the event name is logged, not the contents of the
        /// args.
        /// </summary>
        public void LogEvent(string eventName, EventArgs e)
        {
            LogEvent(eventName, "");
        }
        #endregion
    }
}
