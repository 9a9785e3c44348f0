/*
 * Fills the bound connection settings' list of available serial ports when the refresh button is
 * clicked. The click queues RefreshPorts on the control's dispatcher. RefreshPorts queries WMI
 * Win32_SerialPort and keeps only ports whose PNP device ID contains a fixed substring. If that
 * query throws, it falls back to every port name from SerialPort.GetPortNames. Nothing happens
 * unless DataContext is a TELREVEXBoardConnectionSettings.
 */
using velveVex;
using syriRo.Dispenser;
using System;
using System.IO.Ports;
using System.Management;
using System.Windows;
using System.Windows.Controls;

namespace syriRo.UserControls
{
    public partial class SerialPortConnectionSettingsUC : UserControl
    {
        /// <summary>
        /// Logger named after the runtime type name, created once in the constructor.
        /// </summary>
        private ILog _Log;

        #region Life Cycle

        /// <summary>
        /// Constructor
        /// </summary>
        public SerialPortConnectionSettingsUC()
        {
            InitializeComponent();
            _Log = LogManager.GetLogger(GetType().Name);
        }
        #endregion
        #region Event Handlers

        private void btnRefresh_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // InvokeAsync only queues the refresh, so this catch covers the scheduling and not
                // errors inside RefreshPorts, which has its own handlers.
                this.Dispatcher.InvokeAsync(RefreshPorts);
            }
            catch (Exception error)
            {
                _Log.Error("Runtime error", error);
            }
        }
        #endregion


        private void RefreshPorts()
        {
            try
            {
                // The is test alone already rejects null.
                if (this.DataContext != null && this.DataContext is TELREVEXBoardConnectionSettings)
                {
                    var lSettings = this.DataContext as TELREVEXBoardConnectionSettings;
                    // Clearing first stops repeated refreshes from piling up old entries.
                    lSettings.AvailablePorts.Clear();

                    string lDeviceID = "";

                    // Set only when the WMI query fails, which switches to the unfiltered fallback
                    // below.
                    bool lSearchDefaultSerialPortName = false;
                    try
                    {
                        _Log.Debug("Starting select available COM ports");
                        ManagementObjectSearcher manObj = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_SerialPort");

                        ManagementObjectCollection manObjReturn = manObj.Get();
                        _Log.DebugFormat("Get available COM ports terminated (ports count = {0})", manObjReturn.Count);
                        foreach (ManagementObject queryObj in manObjReturn)
                        {
                            // IndexOf > -1 means the substring is present anywhere in the PNP
                            // device ID. A missing PNPDeviceID value would throw here and trigger
                            // the fallback.
                            if (queryObj["PNPDeviceID"].ToString().IndexOf("VID_0483&PID_5740") > -1)
                            {
                                lDeviceID = queryObj["DeviceID"].ToString();
                                // A port reported more than once by WMI is listed only once.
                                if (!lSettings.AvailablePorts.Contains(lDeviceID))
                                {
                                    lSettings.AvailablePorts.Add(lDeviceID);
                                }
                            }
                        }
                    }
                    catch (Exception error)
                    {
                        _Log.Error("Runtime error", error);
                        lSearchDefaultSerialPortName = true;
                    }

                    if (lSearchDefaultSerialPortName)
                    {
                        // Cleared again because the WMI loop may have added ports before throwing.
                        // For example, if COM3 was added and the next object failed, COM3 is
                        // dropped and the full GetPortNames list is added instead.
                        lSettings.AvailablePorts.Clear();
                        string[] lSerialPorts = SerialPort.GetPortNames();

                        if (lSerialPorts != null)
                        {
                            foreach (var item in lSerialPorts)
                            {
                                lSettings.AvailablePorts.Add(item);
                            }
                        }
                    }
                }
            }
            catch (Exception error)
            {
                _Log.Error("Runtime error", error);
            }

        }
    }
}
