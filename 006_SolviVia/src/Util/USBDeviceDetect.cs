/*
 * Raises static events when WMI reports creation, modification or deletion of a USB
 * controller-device association. An event whose dependent device still returns a DeviceID counts
 * as a connect. A ManagementException while reading that device counts as a disconnect. Both cases
 * also raise DeviceConnectedOrDisconnected. Start creates the watcher that Stop disposes.
 */
using System;
using System.Management;

namespace SolviVia.Util
{
    public static class USBDeviceDetect
    {
        private static ManagementEventWatcher watcher;
        private static ManagementOperationObserver observer;
        private static ManagementScope scope;

        public static event Action DeviceConnected;
        public static event Action DeviceDisconnected;
        public static event Action DeviceConnectedOrDisconnected;

        public static void Start()
        {
            observer = new ManagementOperationObserver();
            scope = new ManagementScope("root\\CIMV2");
            // Privileges are enabled on the scope before the watcher is created with it.
            scope.Options.EnablePrivileges = true;
            try
            {
                WqlEventQuery query = new WqlEventQuery();
                query.EventClassName = "__InstanceOperationEvent";
                // WMI polls for these events every three seconds, so notifications can lag a
                // change by up to that long.
                query.WithinInterval = new TimeSpan(0, 0, 3);
                query.Condition = "TargetInstance ISA 'Win32_USBControllerDevice'";
                watcher = new ManagementEventWatcher(scope, query);
                watcher.EventArrived += new EventArrivedEventHandler(UsbEventArrived);
                watcher.Start();
            }
            catch { }
        }

        public static void Stop()
        {
            watcher.Stop();
            watcher.Dispose();
        }

        private static void UsbEventArrived(object sender, EventArrivedEventArgs e)
        {
            // TargetInstance is the association object. Its Dependent property holds the path of
            // the USB device itself.
            ManagementBaseObject target = e.NewEvent["TargetInstance"] as ManagementBaseObject;
            if (target != null)
            {
                using (ManagementObject usbDevice = new ManagementObject(target["Dependent"].ToString()))
                {
                    if (usbDevice != null)
                    {
                        try
                        {
                            // A readable, non-empty DeviceID is taken as a connected device.
                            if (usbDevice.GetPropertyValue("DeviceID").ToString() != string.Empty)
                            {
                                if (DeviceConnected != null) DeviceConnected();
                                if (DeviceConnectedOrDisconnected != null) DeviceConnectedOrDisconnected();
                            }
                        }
                        catch (ManagementException)
                        {
                            // A device that cannot be read raises a disconnect instead.
                            if (DeviceDisconnected != null) DeviceDisconnected();
                            if (DeviceConnectedOrDisconnected != null) DeviceConnectedOrDisconnected();
                        }
                    }
                }
            }
        }
    }
}
