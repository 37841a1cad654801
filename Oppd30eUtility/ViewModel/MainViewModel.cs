/*
 * Manages the main window: it loads a saved device list, finds devices on the network, tracks
 * which device is selected and saves the list again. On load it reads the XML list on a worker
 * thread while it checks a firewall rule and chooses the network adapter that sets the client's
 * local IP. A search also runs on a worker thread: it keeps devices whose MAC falls in the
 * configured range, asks each one for its host name, reuses earlier entries that have the same
 * MAC, and sorts the result by the last IP octet. The selected index sets Current, which is passed
 * on to the light control and monitor view models; both of these use the same OppdClient. When the
 * window closes, or the user saves, the search results are merged by MAC into the full list and
 * written back as XML.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using BELTEDOR.OPPD_IO;
using System;
using System.IO;
using System.Net;
using System.Xml.Serialization;
using System.Windows;
using System.Linq;
using System.Collections.Generic;
using BELTEDOR.Oppd30eUtility.Properties;
using System.Net.Sockets;
using System.ComponentModel;
using System.Windows.Controls;
using System.Net.NetworkInformation;
using System.Configuration;
using System.Diagnostics;
using System.Threading.Tasks;

namespace BELTEDOR.Oppd30eUtility.ViewModel
{
    public class MainViewModel : ViewModelBase
    {
        /// <summary>
        /// The one client used by this view model and by both child view models. Its IsBusy value
        /// drives IsClientReady and IsActiveRing.
        /// </summary>
        private OppdClient Client;
        /// <summary>
        /// Static so that the static IncludeMacAddress can read them. Each new instance overwrites
        /// them from the settings.
        /// </summary>
        private static byte[] MacStartAddress;
        private static byte[] MacEndAddress;

        /// <summary>
        /// Windows, notices and errors are sent through the default messenger instead of being
        /// shown here.
        /// </summary>
        public MainViewModel() : base(Messenger.Default)
        {
            SearchCommand = new RelayCommand(SearchCommandExec, CanSearchCommandExec);
            IsEnabledSearchCommand = true;
            EnvSettingsCommand = new RelayCommand(EnvSettingsCommandExec);
            LoadedCommand = new RelayCommand(LoadedCommandExec);
            ClosingCommand = new RelayCommand(ClosingCommandExec);
            FileOpenCommand = new RelayCommand(FileOpenCommandExec);
            FileSaveCommand = new RelayCommand(FileSaveCommandExec);
            TabSelectionChangedCommand = new RelayCommand(TabSelectionChangedCommandExec);
            EditCommentCommand = new RelayCommand<DataGridCellEditEndingEventArgs>(EditCommentCommandExec);
            AboutWindowCommand = new RelayCommand(AboutWindowCommandExec);
            Client = new OppdClient();
            Client.IsBusyChanged += Client_IsBusyChanged;
            Client.TcpIp = false;
            // A saved timeout below 10 is ignored here, so the client keeps its own value;
            // Client_Preset applies the setting without this check.
            if (Settings.Default.Timeout >= 10)
            {
                Client.SetTimeout(Settings.Default.Timeout);
            }
            // PhysicalAddress.Parse throws FormatException on a malformed setting, so a bad range
            // setting makes construction fail.
            MacStartAddress = PhysicalAddress.Parse(Settings.Default.MacStartRegion).GetAddressBytes();
            MacEndAddress = PhysicalAddress.Parse(Settings.Default.MacEndRegion).GetAddressBytes();
        }

        /// <summary>
        /// Handles the children's PreviewClient event by applying the saved timeout again, so a
        /// timeout changed in settings takes effect.
        /// </summary>
        private void Client_Preset(object sender, EventArgs e)
        {
            Client.SetTimeout(Settings.Default.Timeout);
        }

        /// <summary>
        /// The ready flag is copied into both children so that their state matches this view model
        /// whenever the client's busy state changes.
        /// </summary>
        private void Client_IsBusyChanged(object sender, EventArgs e)
        {
            RaisePropertyChanged(() => IsClientReady);
            RaisePropertyChanged(() => IsActiveRing);
            if (LcVM != null) LcVM.IsClientReady = IsClientReady;
            if (MonVM != null) MonVM.IsClientReady = IsClientReady;
        }

        public LightControlViewModel LcVM; ///< 光量Lv画面回のビューモデル
        /// <summary>
        /// dataContext must be a LightControlViewModel, because the cast result is used without a
        /// null check. The child gets the shared client and the current selection, and its
        /// PreviewClient event is hooked up.
        /// </summary>
        public void SetLcVM(object dataContext)
        {
            LcVM = dataContext as LightControlViewModel;
            LcVM.Client = Client;
            LcVM.Current = Current;
            LcVM.PreviewClient += Client_Preset;
        }

        public MonitorControlViewModel MonVM; ///< モニタ画面回のビューモデル
        /// <summary>
        /// Same as SetLcVM, and it also subscribes to IsMonitoringChanged so that IsActiveRing is
        /// raised again when monitoring starts or stops.
        /// </summary>
        public void SetMonVM(object dataContext)
        {
            MonVM = dataContext as MonitorControlViewModel;
            MonVM.Client = Client;
            MonVM.Current = Current;
            MonVM.PreviewClient += Client_Preset;
            MonVM.IsMonitoringChanged += MonVM_IsMonitoringChanged;
        }

        private void MonVM_IsMonitoringChanged(object sender, EventArgs e)
        {
            RaisePropertyChanged(() => IsActiveRing);
        }

        private OppdClass _Current;
        /// <summary>
        /// The setter passes the device on to both children but raises no change notification of
        /// its own.
        /// </summary>
        public OppdClass Current
        {
            get { return _Current; }
            set
            {
                _Current = value;
                if (LcVM != null) LcVM.Current = _Current;
                if (MonVM != null) MonVM.Current = _Current;
            }
        }

        private bool _IsConfigLoaded;
        /// <summary>
        /// ConfigFileを読み込んだかどうかを取得する。
        /// </summary>
        public bool IsConfigLoaded
        {
            get { return _IsConfigLoaded; }
            set
            {
                _IsConfigLoaded = value;
                RaisePropertyChanged(() => IsConfigLoaded);
            }
        }

        /// <summary>
        /// After the adapter window closes, AdapterWindow_Closed applies the adapter that has been
        /// stored in settings by then.
        /// </summary>
        private void AdapterWindowCommandExec()
        {
            AdapterWindow wnd = new AdapterWindow();
            wnd.Closed += AdapterWindow_Closed;
            MessengerInstance.Send(new NotificationMessage<Window>(wnd, typeof(AdapterWindow).Name));
        }

        /// <summary>
        /// adapterName has the form "MAC-IP", as written in LoadedCommandExec. Only the text before
        /// the first '-' is compared with each device's MacAddress string. Returns null when no
        /// device matches or none exist.
        /// </summary>
        private NetDevice GetSelectedAdapter(string adapterName)
        {
            string[] info = adapterName.Split('-');
            List<NetDevice> devices = NetDevice.GetAllNetDevice();
            foreach (NetDevice device in devices)
                if (device.MacAddress.ToString() == info[0])
                    return device;

            return null;
        }

        private void AdapterWindow_Closed(object sender, EventArgs e)
        {
            // If the stored adapter is no longer present, LocalIP is left unchanged.
            NetDevice device = GetSelectedAdapter(Settings.Default.Adapter);
            if (device != null)
            {
                Client.LocalIP = device.IPAddresses[0];
            }
        }

        /// <summary>
        /// Replaces both AllAddresses and Addresses. Addresses is a separate copy made by ToList,
        /// so a later search that replaces it does not change the saved list. A missing file throws
        /// FileNotFoundException, and XmlSerializer throws InvalidOperationException on XML of the
        /// wrong shape; the callers catch both.
        /// </summary>
        private void ReadConfigList(string fileName)
        {
            if (File.Exists(fileName))
            {
                using (var stream = new StreamReader(fileName))
                {
                    var serializer = new XmlSerializer(typeof(List<OppdClass>));
                    AllAddresses = (List<OppdClass>)serializer.Deserialize(stream);
                    // The null-conditional keeps Addresses null if deserialization returned null.
                    // The Addresses setter also resolves Current again.
                    Addresses = AllAddresses?.ToList();
                }
            }
            else
            {
                throw new FileNotFoundException();
            }
        }

        /// <summary>
        /// StreamWriter overwrites any existing file with AllAddresses, the full saved list, not
        /// only the current search results.
        /// </summary>
        private void WriteConfigList(string fileName)
        {
            using (var stream = new StreamWriter(fileName))
            {
                var serializer = new XmlSerializer(typeof(List<OppdClass>));
                serializer.Serialize(stream, AllAddresses);
            }
        }

        /// <summary>
        /// Unlike ReadConfigList, this does nothing when the file is absent, so a first run without
        /// a list is not an error.
        /// </summary>
        private void LoadConfigFile()
        {
            string fileName = Settings.Default.ConfigFile;
            if (File.Exists(fileName))
            {
                ReadConfigList(fileName);
            }
        }

        public RelayCommand LoadedCommand { get; private set; }
        /// <summary>
        /// The file load starts first so that it overlaps the firewall check and adapter setup.
        /// Awaiting it at the end passes any load exception into the catch, so IsConfigLoaded
        /// becomes true only if every step succeeded.
        /// </summary>
        private async void LoadedCommandExec()
        {
            try
            {
                // An empty setting defaults to network.xml in the per-user configuration
                // directory.
                if (Settings.Default.ConfigFile == string.Empty)
                {
                    Settings.Default.ConfigFile = GetUserDirectory() + @"\network.xml";
                }
                Task task = Task.Run(() => { LoadConfigFile(); });
                string fileName = Path.GetFullPath(Environment.GetCommandLineArgs()[0]);
                string exeName = Path.GetFileName(fileName);
                // If the executable has no firewall rule, the helper is run with elevation, which
                // blocks until it exits, and then a "Reboot" notice is sent.
                if (!FirewallEdit.IsRuleExist(exeName, fileName))
                {
                    RunSetRule(exeName, fileName);
                    MessengerInstance.Send(new NotificationMessage(this, "Reboot", Properties.Resources.RebootByFirewall));
                }

                List<NetDevice> devices = NetDevice.GetAllNetDevice();
                if (devices.Count == 0)
                {
                    MessengerInstance.Send(new NotificationMessage(this, "NoAdapter", Properties.Resources.RebootByNoAdapter));
                }
                else
                {
                    NetDevice device = null;
                    // A saved adapter takes priority. Without one, a single adapter is chosen
                    // automatically and saved as "MAC-IP". With several adapters, or a saved
                    // adapter that no longer exists, device stays null and the adapter window
                    // opens.
                    if (Settings.Default.Adapter.Length > 0)
                    {
                        device = GetSelectedAdapter(Settings.Default.Adapter);
                    }
                    else if (devices.Count == 1)
                    {
                        device = devices[0];
                        Settings.Default.Adapter = $"{devices[0].MacAddress.ToString()}-{devices[0].IPAddresses[0].ToString()}";
                    }

                    if (device == null)
                    {
                        AdapterWindowCommandExec();
                    }
                    else
                    {
                        Client.LocalIP = device.IPAddresses[0];
                    }
                }

                await task;
                IsConfigLoaded = true;
            }
            catch (Exception ex)
            {
                // Clearing the list also sets Current to null through the Addresses setter,
                // because GetSelected returns null for a null list.
                if (_Addresses != null)
                {
                    Addresses = null;
                }
                MessengerInstance.Send(new NotificationMessage(this, ex, ex.Message));
            }
        }

        public RelayCommand AboutWindowCommand { get; private set; }
        private void AboutWindowCommandExec()
        {
            LicenseWindow wnd = new LicenseWindow();
            MessengerInstance.Send(new NotificationMessage<Window>(wnd, typeof(LicenseWindow).Name));
        }

        public RelayCommand EnvSettingsCommand { get; private set; }
        private void EnvSettingsCommandExec()
        {
            EnvWindow wnd = new EnvWindow();
            MessengerInstance.Send(new NotificationMessage<Window>(wnd, typeof(EnvWindow).Name));
        }

        /// <summary>
        /// Does nothing if FirewallEdit.exe is not next to the executable. UseShellExecute with the
        /// "runas" verb requests elevation; declining the prompt raises Win32Exception, which is
        /// reported through the messenger.
        /// </summary>
        private void RunSetRule(string exeName, string installPath)
        {
            string firewallPath = Path.GetDirectoryName(installPath) + @"\FirewallEdit.exe";
            if (File.Exists(firewallPath))
            {
                ProcessStartInfo pi = new ProcessStartInfo();
                pi.UseShellExecute = true;
                pi.FileName = firewallPath;
                pi.Verb = "runas";
                // Each argument is quoted so that a path containing spaces still arrives as one
                // argument.
                pi.Arguments = $"\"{exeName}\" \"{installPath}\"";
                pi.ErrorDialog = false;
                try
                {
                    Process p = Process.Start(pi);
                    p.WaitForExit();
                }
                catch (Win32Exception ex)
                {
                    MessengerInstance.Send(new NotificationMessage(this, ex, ex.Message));
                }
            }
        }

        public RelayCommand ClosingCommand { get; private set; }
        /// <summary>
        /// Order matters: the client is disposed, the config path is moved into the user directory,
        /// settings are saved, connection flags are cleared, results are merged, and the list is
        /// written. Errors go to a MessageBox rather than the messenger.
        /// </summary>
        private void ClosingCommandExec()
        {
            try
            {
                Client.Dispose();
                string fileName = Settings.Default.ConfigFile;
                string dir = Path.GetDirectoryName(fileName);
                // For example, "D:\Data\network.xml" becomes "<user dir>\network.xml".
                // string.Replace replaces every occurrence of the directory text in the path.
                if (dir != GetUserDirectory())
                {
                    fileName = fileName.Replace(dir, GetUserDirectory());
                    Settings.Default.ConfigFile = fileName;
                }
                Settings.Default.Save();

                if (Addresses != null)
                {
                    // Clears IsConnected so the written entries do not carry a connected state
                    // into the next load.
                    for (int i = 0; i < Addresses.Count; i++)
                    {
                        Addresses[i].IsConnected = false;
                    }
                    MergeAddresses();
                }

                if (!Directory.Exists(GetUserDirectory()))
                {
                    Directory.CreateDirectory(GetUserDirectory());
                }
                WriteConfigList(fileName);
                // Removes all registrations from the default messenger as the last step of a
                // successful close.
                Messenger.Reset();
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }

        /// <summary>
        /// 検索結果を保存用リストに入れる（MACアドレスが同じものは置き換え、ほかは追加）
        /// </summary>
        private void MergeAddresses()
        {
            // The new list is a copy, so later merges do not change the Addresses list itself.
            if (AllAddresses == null)
            {
                // 別のリストにする（同じリストだと次の置き換えでforeach中のリストが変わる）
                AllAddresses = new List<OppdClass>(Addresses);
            }
            else
            {
                // A matching MAC keeps the saved entry's position. For example, saved [A,B] merged
                // with results [B',C] gives [A,B',C]. If the results hold the same MAC twice, the
                // later entry wins.
                foreach (var addr in Addresses)
                {
                    if (AllAddresses.Exists(m => { return (m.MacAddress == addr.MacAddress); }))
                    {
                        int index = AllAddresses.FindIndex(m => { return (m.MacAddress == addr.MacAddress); });
                        if (index >= 0 && index < AllAddresses.Count)
                        {
                            AllAddresses[index] = addr;
                        }
                    }
                    else
                    {
                        AllAddresses.Add(addr);
                    }
                }
            }
        }

        /// <summary>
        /// Opens the per-user configuration on every call and returns that file's directory. This
        /// serves both as the default list location and as the target when closing.
        /// </summary>
        public static string GetUserDirectory()
        {
            Configuration user = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.PerUserRoamingAndLocal);
            return Path.GetDirectoryName(user.FilePath);
        }

        public RelayCommand FileOpenCommand { get; private set; }
        /// <summary>
        /// The dialog only accepts an existing file. A successful read replaces both lists, so the
        /// current search results are dropped.
        /// </summary>
        private void FileOpenCommandExec()
        {
            try
            {
                var dlg = new Microsoft.Win32.OpenFileDialog();
                dlg.DefaultExt = ".xml";
                dlg.CheckFileExists = true;
                dlg.CheckPathExists = true;
                dlg.Filter = Properties.Resources.ParameterFileFilter;

                if (dlg.ShowDialog() == true)
                {
                    ReadConfigList(dlg.FileName);
                }
            }
            catch (Exception e)
            {
                MessengerInstance.Send(new NotificationMessage(this, e, e.Message));
            }
        }

        public RelayCommand FileSaveCommand { get; private set; }
        /// <summary>
        /// Merges the search results first, as closing does, but leaves the IsConnected flags
        /// unchanged. The ConfigFile setting is not changed by saving to another name.
        /// </summary>
        private void FileSaveCommandExec()
        {
            var dlg = new Microsoft.Win32.SaveFileDialog();
            dlg.DefaultExt = ".xml";
            dlg.Filter = Properties.Resources.ParameterFileFilter;
            dlg.FileName = "parameters.xml";
            if (dlg.ShowDialog() == true)
            {
                // 検索結果も保存する（終了時と同じ）
                if (Addresses != null)
                {
                    MergeAddresses();
                }
                WriteConfigList(dlg.FileName);
            }
        }

        /// <summary>
        /// Stays false while a search runs. The setter also raises IsActiveRing, because that
        /// property depends on this flag.
        /// </summary>
        private bool _IsEnabledSearchCommand = true;
        public RelayCommand SearchCommand { get; private set; }
        public bool IsEnabledSearchCommand
        {
            get { return _IsEnabledSearchCommand; }
            set
            {
                _IsEnabledSearchCommand = value;
                RaisePropertyChanged(() => IsEnabledSearchCommand);
                RaisePropertyChanged(() => IsActiveRing);
            }
        }
        /// <summary>
        /// Expects 6-byte addresses. The first three bytes must equal those of the start address;
        /// the end address's first three bytes are never checked. The last three bytes form a
        /// 24-bit value that must lie within start..end inclusive, or within 0x70..0x7f. For
        /// example, with start ..-00-01-00 and end ..-00-01-FF, a device ending in 00-01-2A gives
        /// 0x12A = 298, which lies in 256..511, so it is included.
        /// </summary>
        private static bool IncludeMacAddress(byte[] mac)
        {
            for (int i = 0; i < 3; i++)
                if (mac[i] != MacStartAddress[i])
                    return false;

            int macValue = (mac[3] << 16) | (mac[4] << 8) | mac[5];
            int startValue = (MacStartAddress[3] << 16) | (MacStartAddress[4] << 8) | MacStartAddress[5];
            int endValue = (MacEndAddress[3] << 16) | (MacEndAddress[4] << 8) | MacEndAddress[5];
            int oppd30Start = 0x70;
            int oppd30End = 0x7f;

            return ((startValue <= macValue && macValue <= endValue) || ((oppd30Start <= macValue && macValue <= oppd30End)));
        }
        /// <summary>
        /// Search stays disabled from the start of the search until the finally block, and the
        /// network work runs on the thread pool. Each device in range is asked for its host name at
        /// OPPDPORT, and the answer becomes its Comment.
        /// </summary>
        private async void SearchCommandExec()
        {
            try
            {
                IsEnabledSearchCommand = false;
                Addresses = await Task.Run(() =>
                {
                    var devices = Client.GetNetworkDevices();
                    var rcvList = new List<OppdClass>();
                    for (int index = 0; index < devices.Count; index++)
                    {
                        if (IncludeMacAddress(devices[index].GetMacAddress().GetAddressBytes()))
                        {
                            IPEndPoint destination = new IPEndPoint(devices[index].GetIpAddress(), OppdUdpClient.OPPDPORT);
                            devices[index].Comment = Client.GetHostName(destination);
                            rcvList.Add(devices[index]);
                        }
                    }
                    // This still holds the previous results, because Addresses is assigned only
                    // after the await.
                    if (Addresses != null)
                    {
                        for (int i = 0; i < rcvList.Count; i++)
                        {
                            var results = Addresses.Where((a) => { return a.MacAddress == rcvList[i].MacAddress; });
                            if (results.Count() > 0)
                            {
                                // The earlier object is reused, so its Comment and other state
                                // carry over; only the new IP is taken from the fresh reply.
                                string ip = rcvList[i].IpAddress;
                                rcvList[i] = results.First();
                                rcvList[i].IpAddress = ip;
                            }
                        }
                    }
                    rcvList.Sort((x, y) =>
                    {
                        byte[] byte_x = x.GetIpAddress().GetAddressBytes();
                        byte[] byte_y = y.GetIpAddress().GetAddressBytes();
                        return byte_x[3].CompareTo(byte_y[3]);
                    });
                    return rcvList;
                });

                // An empty result sends the not-found notice; the empty list is still assigned.
                if (Addresses.Count == 0)
                {
                    MessengerInstance.Send(new NotificationMessage(Properties.Resources.NotFoundDevices));
                }
            }
            catch (Exception e)
            {
                MessengerInstance.Send(new NotificationMessage(this, e, e.Message));
            }
            finally
            {
                IsEnabledSearchCommand = true;
            }
        }

        public bool CanSearchCommandExec()
        {
            return (IsEnabledSearchCommand && IsClientReady);
        }

        private List<OppdClass> _Addresses;
        private List<OppdClass> AllAddresses;
        /// <summary>
        /// Assigning SelectedAddress to itself re-resolves Current against the new list. The row
        /// index is kept, so it may now point to another device, or to null if it is out of range.
        /// </summary>
        public List<OppdClass> Addresses
        {
            get
            {
                return _Addresses;
            }
            set
            {
                _Addresses = value;
                SelectedAddress = SelectedAddress;
                RaisePropertyChanged(() => Addresses);
            }
        }

        public bool IsClientReady { get { return !Client.IsBusy; } }
        /// <summary>
        /// True while the client is busy or a search is running. Otherwise it follows
        /// MonVM.IsMonitoring, which counts as false when no monitor view model is set. Values
        /// given to the setter are discarded.
        /// </summary>
        public bool IsActiveRing
        {
            get
            {
                bool monitorCommandExec = false;
                if (MonVM != null) monitorCommandExec = MonVM.IsMonitoring;
                if (!Client.IsBusy && IsEnabledSearchCommand) return monitorCommandExec;
                return true;
            }
            set { }
        }

        public RelayCommand<DataGridCellEditEndingEventArgs> EditCommentCommand { get; private set; }
        /// <summary>
        /// Acts only on committed edits in the column whose display index is 2, which depends on
        /// the column order on screen. The comment is checked again, and the host name is sent on
        /// the thread pool only if the comment is valid, the client is idle and Current is
        /// connected.
        /// </summary>
        private async void EditCommentCommandExec(DataGridCellEditEndingEventArgs e)
        {
            if (e.EditAction == DataGridEditAction.Commit)
            {
                int cellIndex = e.Column.DisplayIndex;
                if (cellIndex == 2)
                {
                    Current.IsBadCommentPropertyChanged();
                    try
                    {
                        if (!Current.IsBadComment && IsClientReady && Current.IsConnected)
                        {
                            await Task.Run(() => Client.SetHostName(new IPEndPoint(Current.GetIpAddress(), OppdUdpClient.OPPDPORT), Current.Comment));
                        }
                    }
                    catch (Exception ex)
                    {
                        MessengerInstance.Send(new NotificationMessage(this, ex, ex.Message));
                    }
                }
            }
        }

        private int _SelectedAddress;
        public int SelectedAddress
        {
            get
            {
                return _SelectedAddress;
            }
            set
            {
                _SelectedAddress = value;
                Current = GetSelected(_SelectedAddress);
                RaisePropertyChanged(() => SelectedAddress);
            }
        }
        /// <summary>
        /// Returns null for a null list or an index outside 0..Count-1, such as -1 when nothing is
        /// selected.
        /// </summary>
        private OppdClass GetSelected(int index)
        {
            if (_Addresses == null) return null;

            if (index >= 0 && index < _Addresses.Count)
                return _Addresses[index];
            else
                return null;
        }

        public int TabSelectedIndex { get; set; }
        private int PrevTabSelectedIndex = -1;
        public RelayCommand TabSelectionChangedCommand { get; private set; }
        /// <summary>
        /// Opens the light control only when the selection moves to tab 1 from a different tab.
        /// PrevTabSelectedIndex starts at -1, so the first selection of tab 1 counts, and repeated
        /// events for the same tab do nothing.
        /// </summary>
        private void TabSelectionChangedCommandExec()
        {
            if (TabSelectedIndex == 1 && TabSelectedIndex != PrevTabSelectedIndex)
            {
                if (Client != null) LcVM.OpenCommand.Execute(null);
            }
            PrevTabSelectedIndex = TabSelectedIndex;
        }
    }
}
