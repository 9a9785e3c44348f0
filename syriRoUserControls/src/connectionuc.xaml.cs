/*
 * Shows connection settings for the data context passed in by the caller and, once loaded, fills
 * that view model's list of available serial ports. Ports are first read through a WMI query on
 * Win32_SerialPort, keeping only devices whose PNPDeviceID contains a fixed vendor and product ID.
 * If that query fails, every name returned by SerialPort.GetPortNames is used instead. The control
 * disables itself while its connection popup is open and enables itself again when the popup
 * closes. Each handler logs and swallows its exceptions.
 */
using System;
using System.ComponentModel;
using System.IO.Ports;
using System.Linq;
using System.Management;
using System.Windows;
using System.Windows.Controls;
using velveVex;
using syriRo.ViewModels;

namespace syriRo.UserControls
{
    /// <summary>
    /// Descrizione della logica dell'interfaccia utente per ConnectionUC.xaml
    /// </summary>
    public partial class ConnectionUC : UserControl, IBaseUC
    {
        private ILog _Log;

        /// <summary>
        /// The data context is set before any Loaded event, so LoadPorts can read it. Only a
        /// TELREVEXConnectionVM gets its ports filled.
        /// </summary>
        public ConnectionUC(Object pDataContext)
        {
            InitializeComponent();

            this.DataContext = pDataContext;

            _Log = LogManager.GetLogger(this.GetType().Name);
        }

        /// <summary>
        /// Always Fixed, whatever the control's state.
        /// </summary>
        public E_BaseUCResizeRequiredMode SizeMode { get { return E_BaseUCResizeRequiredMode.Fixed; } }

        #region [Interface Events]
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                LoadPorts();
            }
            catch (Exception lEx)
            {
                _Log.Error("Runtime error", lEx);
            }
        }

        private void ConnectionPopup_Closed(object sender, EventArgs e)
        {
            try
            {
                this.IsEnabled = true;
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }
        }

        private void ConnectionPopup_Opened(object sender, EventArgs e)
        {
            try
            {
                // Disabling the whole control blocks input to it while the popup is open.
                // ConnectionPopup_Closed undoes this.
                this.IsEnabled = false;
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }
        }
        #endregion

        #region [Helpers]
        /// <summary>
        /// Fills the view model's AvailablePorts. Only a TELREVEXConnectionVM data context is
        /// handled. Any other data context leaves the list untouched.
        /// </summary>
        private void LoadPorts()
        {
            try
            {
                if (this.DataContext != null && this.DataContext is TELREVEXConnectionVM)
                {
                    TELREVEXConnectionVM lVM = this.DataContext as TELREVEXConnectionVM;

                    // The list is cleared first so that a reload never keeps ports from an earlier
                    // scan.
                    lVM.DispenserParent.ConnectionSettings.AvailablePorts.Clear();

                    String lPortName = "";

                    Boolean lFallbackNeeded = false;

                    try
                    {
                        _Log.Debug("Starting select available COM ports");

                        //https://stackoverflow.com/questions/2837985/getting-serial-port-information
                        ManagementObjectSearcher lManObjSearcher = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_SerialPort");
                        ManagementObjectCollection lManCollections = lManObjSearcher.Get();

                        _Log.DebugFormat("Get available COM ports terminated (ports count = {0})", lManCollections.Count);
                        foreach (ManagementObject lManObj in lManCollections)
                        {
                            // Only devices whose PNPDeviceID contains this ID substring are
                            // listed. Any exception in this loop, such as one from reading a
                            // missing property value, exits the loop and sets lFallbackNeeded.
                            if (lManObj["PNPDeviceID"].ToString().IndexOf("VID_0483&PID_5740") > -1)
                            {
                                lPortName = lManObj["DeviceID"].ToString();

                                // DeviceID holds the port name, and the Contains check keeps a
                                // port from being listed twice.
                                if (!lVM.DispenserParent.ConnectionSettings.AvailablePorts.Contains(lPortName))
                                    lVM.DispenserParent.ConnectionSettings.AvailablePorts.Add(lPortName);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        _Log.Error("Runtime error", ex);
                        lFallbackNeeded = true;
                    }

                    // The list is cleared again because the WMI loop may have added some ports
                    // before it failed. The fallback lists every port the system reports, with no
                    // ID filter or duplicate check. An empty WMI result that raises no exception
                    // does not trigger the fallback.
                    if (lFallbackNeeded)
                    {
                        // Fallback to usual System method
                        lVM.DispenserParent.ConnectionSettings.AvailablePorts.Clear();
                        string[] lPortNames = SerialPort.GetPortNames();

                        if (lPortNames != null)
                        {
                            foreach (string s in lPortNames)
                            {
                                lVM.DispenserParent.ConnectionSettings.AvailablePorts.Add(s);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _Log.Error("Runtime error", ex);
            }
        }
        #endregion

        #region [PropertyChanged Events]
        public event PropertyChangedEventHandler PropertyChanged;
        public virtual void OnPropertyChanged(string pPropertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(pPropertyName));
            }
        }
        #endregion
    }
}
