/*
 * Lets the user pick a nearby Bluetooth LE device to connect to, or disconnect the current one, in
 * a dialog that reports its choice through Action, SelectedDeviceId and SelectedDeviceName. The
 * constructor hooks the static BLE_Scanner events and then starts a scan. The add, update, remove
 * and signal-strength callbacks are marshalled through the Dispatcher into Collection_All, which
 * holds every reported device, and Collection, the subset that currently has a signal or is
 * connected. ConnectionHelper connect and disconnect events switch the button between Connect and
 * Disconnect, and OnClosing detaches every handler. WatcherDeviceUI wraps scanner devices with
 * change notification, and TextBlockDBConverter formats their strength.
 */
using Connection;
using Connection.Class.GATT;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using static Connection.Class.GATT.Enums;

namespace BriveLix.Windows
{
    /// <summary>
    /// Window_Bluetooth.xaml 的互動邏輯
    /// </summary>
    public partial class Window_Bluetooth : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Set to true by the signal handler once any device in Collection has a real strength;
        /// nothing in this class resets it, and the delayed check in the constructor reads it to
        /// decide whether to show the settings button.
        /// </summary>
        private bool FoundAnyBLEDevice = false;

        private string _SelectedDeviceId;
        private string _SelectedDeviceName;
        /// <summary>
        /// Defaults to Cancel, the first enum member, so a dialog closed without pressing Connect
        /// reports Cancel.
        /// </summary>
        private BLE_Action _Action;
        private ObservableCollection<WatcherDeviceUI> _Collection = new ObservableCollection<WatcherDeviceUI>();
        private ObservableCollection<WatcherDeviceUI> _Collection_All = new ObservableCollection<WatcherDeviceUI>();
        private string _Button_Connect_Content = LocalizeHelper.GetLocalizedValue<string>("Bluetooth_Connect");

        /// <summary>
        /// The caller reads this after the dialog closes to learn what the user asked for.
        /// </summary>
        public enum BLE_Action
        {
            Cancel,
            Connect,
            Disconnect
        }

        public Window_Bluetooth()
        {
            InitializeComponent();
            DataContext = this;
            // Handlers are attached before StartScan so no early scanner event is missed.
            BLE_Scanner.InitScan(ConnectionHelper.DeviceDictionary.Values.ToList(), 500);
            BLE_Scanner.DeviceAdded += OnDeviceAdded;
            BLE_Scanner.DeviceRemoved += OnDeviceRemoved;
            BLE_Scanner.DeviceUpdated += OnDeviceUpdated;
            BLE_Scanner.SignalStrengthUpdated += _DeviceWatcher_SignalStrengthUpdated;
            try
            {
                BLE_Scanner.StartScan();
            }
            catch (Exception)
            {
                // If StartScan throws, the scan is treated as failing because Bluetooth is off:
                // the user is told, the Windows Bluetooth settings page is opened and the window
                // closes.
                System.Windows.Forms.MessageBox.Show(
                    "Opps!The Bluetooth is turned off. Please go to the setting page to turn on the Bluetooth first.");
                Process.Start("ms-settings-bluetooth:");
                Task.Delay(1000);
                this.Close();
            }

            SelectedDeviceId = string.Empty;
            SelectedDeviceName = string.Empty;

            ConnectionHelper.OnDisConnected += HidDevice_OnDisConnected;
            ConnectionHelper.OnConnected += HidDevice_OnConnected;

            // A nonzero DeviceName together with the BLE path means a BLE device is already
            // connected, so the dialog opens in disconnect mode.
            if(ConnectionHelper.DeviceName != 0 && ConnectionHelper.ConnectionPath == ConnectionHelper.Enum_ConnectionPath.BLE)
            {
                Button_Connect_Content = LocalizeHelper.GetLocalizedValue<string>("Bluetooth_Disconnect");
            }
            else
            {
                // Runs off the UI thread, so the button change has to go back through the
                // dispatcher.
                Task.Run(async () =>
                {
                    //delay 3秒 沒抓到就要使用者開啟設定
                    await Task.Delay(3000);
                    if (!FoundAnyBLEDevice)
                        await RunOnUiThread(() =>
                        {
                            Button_OpenSetting.Visibility = Visibility.Visible;
                        });
                });
            }
        }

        private async void NetworkTest()
        {
            // Opens the Windows Bluetooth settings page, then waits ten seconds before the method
            // completes.
            Process.Start("ms-settings-bluetooth:"); 
            await Task.Delay(10000);
        }

        private void HidDevice_OnConnected()
        {
            // Any connection that is not over USB puts the button into disconnect mode.
            if (ConnectionHelper.ConnectionPath != ConnectionHelper.Enum_ConnectionPath.USB)
                Button_Connect_Content = LocalizeHelper.GetLocalizedValue<string>("Bluetooth_Disconnect");
        }

        private void HidDevice_OnDisConnected()
        {
            // Every disconnect returns the button to connect mode, whatever the connection path
            // was.
            Button_Connect_Content = LocalizeHelper.GetLocalizedValue<string>("Bluetooth_Connect");
        }

        public string SelectedDeviceId
        {
            get => _SelectedDeviceId;
            set
            {
                // Ordinal comparison so PropertyChanged fires only on a real change; the other
                // properties below follow the same pattern.
                if (string.Equals(_SelectedDeviceId, value, StringComparison.Ordinal)) return;
                _SelectedDeviceId = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(SelectedDeviceId)));
            }
        }
        public string SelectedDeviceName
        {
            get => _SelectedDeviceName;
            set
            {
                if (string.Equals(_SelectedDeviceName, value, StringComparison.Ordinal)) return;
                _SelectedDeviceName = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(SelectedDeviceName)));
            }
        }
        public BLE_Action Action
        {
            get => _Action;
            set
            {
                if (_Action == value) return;
                _Action = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Action)));
            }
        }

        public ObservableCollection<WatcherDeviceUI> Collection
        {
            get => _Collection;
            private set
            {
                // ObservableCollection does not override Equals, so this is a reference check and
                // swapping in a different instance always notifies.
                if (Equals(Collection, value)) return;
                _Collection = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Collection)));
            }
        }

        public ObservableCollection<WatcherDeviceUI> Collection_All
        {
            get => _Collection_All;
            private set
            {
                if (Equals(Collection_All, value)) return;
                _Collection_All = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Collection_All)));
            }
        }

        public string Button_Connect_Content
        {
            get => _Button_Connect_Content;
            set
            {
                if (string.Equals(_Button_Connect_Content, value, StringComparison.Ordinal)) return;
                _Button_Connect_Content = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Button_Connect_Content)));
            }
        }

        private void OnDeviceAdded(object sender, DeviceAddedEventArgs e)
        {
            // Scanner events arrive off the UI thread; the bound collection must be changed on the
            // dispatcher thread.
            Dispatcher.Invoke(() => Collection_All.Add(new WatcherDeviceUI(e.Device)));
        }
        private void OnDeviceUpdated(object sender, DeviceUpdatedEventArgs e)
        {
            Dispatcher.Invoke(() =>
            {
                // Only IsConnected is taken from the update; an Id that is not in Collection_All
                // is ignored.
                var ret = Collection_All.Where(x => x.Id == e.Device.Id);
                if (ret.Count() > 0)
                    ret.First().IsConnected = e.Device.IsConnected;
            });
        }
        private async void OnDeviceRemoved(object sender, DeviceRemovedEventArgs e)
        {
            // The device is removed from both lists, the filtered one first; either lookup may
            // find nothing.
            await RunOnUiThread(() =>
            {
                //先找
                var ret = Collection.FirstOrDefault(a => a.Id == e.Device.Id);
                ////找到就刪
                if (ret != null)
                    Collection.Remove(ret);

                //先找
                ret = Collection_All.FirstOrDefault(a => a.Id == e.Device.Id);
                ////找到就刪
                if (ret != null)
                    Collection_All.Remove(ret);
            });
        }
        /// <summary>
        /// The dictionary maps device address to strength. For example, with A and B in
        /// Collection_All and e holding only A's address at -60, A becomes -60 and B becomes
        /// int.MinValue. B is then dropped from Collection unless connected, and A is added to
        /// Collection if absent.
        /// </summary>
        private void _DeviceWatcher_SignalStrengthUpdated(object sender, Dictionary<ulong, int> e)
        {
            Dispatcher.Invoke(() =>
            {
                //先update 所有
                foreach (var item in Collection_All)
                {
                    if (e.ContainsKey(item.Address))
                        item.SignalStrength = e[item.Address];
                    else
                    {
                        // int.MinValue is the no-signal marker, also shown as "No data" by
                        // TextBlockDBConverter.
                        if (item.SignalStrength != int.MinValue)
                            item.SignalStrength = int.MinValue;
                    }
                }
                //最後收尾 把非update 的移開 
                Collection_All.ToList().ForEach(x =>
                {
                    //都找不到 且未連接 就移除
                    if (x.SignalStrength == int.MinValue && !x.IsConnected && Collection.ToList().Exists(y => y.Id == x.Id, out var index))
                        Collection.RemoveAt(index);
                    //或者是 有訊號 或者是連接中 且沒filter集合內 就add
                    else if ((x.SignalStrength != int.MinValue || x.IsConnected) && !Collection.ToList().Exists(y => y.Id == x.Id))
                        Collection.Add(x);
                });

                // Only a device with a real strength counts as found; connected but silent devices
                // do not hide the settings button.
                if (Collection.Count(x => x.SignalStrength > int.MinValue) > 0)
                {
                    FoundAnyBLEDevice = true;
                    Button_OpenSetting.Visibility = Visibility.Hidden;
                }
            });
        }

        /// <summary>
        /// Awaits the dispatched call, so code after the await runs once the action has run on the
        /// UI thread.
        /// </summary>
        private async Task RunOnUiThread(Action a)
        {
            await this.Dispatcher.InvokeAsync(() =>
            {
                a.Invoke();
            });
        }

        private void Button_Connect_Click(object sender, RoutedEventArgs e)
        {
            // The mode is chosen by comparing the button text with the localized Disconnect
            // string, so both must come from the same lookup.
            if (Button_Connect_Content == LocalizeHelper.GetLocalizedValue<string>("Bluetooth_Disconnect"))
            {
                Action = BLE_Action.Disconnect;
                // Setting DialogResult closes a window shown with ShowDialog and returns true to
                // the caller.
                this.DialogResult = true;
            }
            else
            {
                var ret = (WatcherDeviceUI)DeviceListView.SelectedItem;
                // Nothing happens if no row is selected or the selected device has neither a
                // signal nor a connection.
                if (ret != null && (ret.SignalStrength != int.MinValue || ret.IsConnected))
                {
                    SelectedDeviceId = ret.Id;
                    SelectedDeviceName = ret.Name;
                    Action = BLE_Action.Connect;

                    // The chosen address is also kept in the application settings.
                    App.Settings.BLETest.BLEMAC = ret.Address;

                    this.DialogResult = true;
                }
            }
        }

        private void Button_Close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Only a left-button press starts DragMove, which moves the window with the mouse.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                DragMove();
            }
        }

        /// <summary>
        /// Stop scanning and detach from the static BLE_Scanner and ConnectionHelper events so a
        /// closed window no longer receives scanner or connection callbacks.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
            BLE_Scanner.StopScan();
            BLE_Scanner.DeviceAdded -= OnDeviceAdded;
            BLE_Scanner.DeviceRemoved -= OnDeviceRemoved;
            BLE_Scanner.DeviceUpdated -= OnDeviceUpdated;
            BLE_Scanner.SignalStrengthUpdated -= _DeviceWatcher_SignalStrengthUpdated;
            ConnectionHelper.OnDisConnected -= HidDevice_OnDisConnected;
            ConnectionHelper.OnConnected -= HidDevice_OnConnected;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            ICollectionView collectionView = CollectionViewSource.GetDefaultView(DeviceListView.ItemsSource);
            // Sort descriptions apply in order: paired devices first, then by Name descending,
            // then by strength descending.
            collectionView.SortDescriptions.Add(new SortDescription("IsPaired",ListSortDirection.Descending));
            collectionView.SortDescriptions.Add(new SortDescription("Name", ListSortDirection.Descending));
            collectionView.SortDescriptions.Add(new SortDescription("SignalStrength", ListSortDirection.Descending));

        }

        #region propertychanged

        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            PropertyChanged?.Invoke(this, eventArgs);
        }

        #endregion

        private void Button_OpenSetting_Click(object sender, RoutedEventArgs e)
        {
            Process.Start("ms-settings-bluetooth:");
        }
    }

    /// <summary>
    /// Copies a scanner device so the list can react to changes; only IsPaired and SignalStrength
    /// raise PropertyChanged here.
    /// </summary>
    public class WatcherDeviceUI : WatcherDevice, INotifyPropertyChanged
    {
        public WatcherDeviceUI(WatcherDevice watcherDevice)
        {
            Id = watcherDevice.Id;
            Address = watcherDevice.Address;
            IsEnabled = watcherDevice.IsEnabled;
            IsDefault = watcherDevice.IsDefault;
            Name = watcherDevice.Name;
            IsPaired = watcherDevice.IsPaired;
            IsConnected = watcherDevice.IsConnected;
            Kind = watcherDevice.Kind;
            Properties = watcherDevice.Properties;
            // A device can start with int.MinValue here until the first signal update arrives.
            SignalStrength = watcherDevice.SignalStrength;
        }

        private bool _IsPaired;
        public bool IsPaired
        {
            get => _IsPaired;
            set
            {
                if (_IsPaired == value) return;
                _IsPaired = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsPaired)));
            }
        }

        private int _SignalStrength;
        public int SignalStrength
        {
            get => _SignalStrength;
            set
            {
                if (_SignalStrength == value) return;
                _SignalStrength = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(SignalStrength)));
            }
        }

        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            PropertyChanged?.Invoke(this, eventArgs);
        }
    }

    /// <summary>
    /// 自動把db負責轉換關係
    /// </summary>
    public class TextBlockDBConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            // Casts without a null check, so the bound value must be an int. For example, -67
            // becomes "-67 db" and int.MinValue becomes "No data".
            if ((int)value == int.MinValue)
                return "No data";

            return value?.ToString() + " db";
        }

        // No need to with this converter.
        public object ConvertBack(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture) =>
            throw new NotSupportedException();
    }
}
