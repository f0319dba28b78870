/*
 * Watches WMI for USB controller device instances being created, deleted or changed, checked every
 * three seconds, and prints a console line for each. Start sets up the watcher and only prints
 * errors; Stop assumes Start has created it.
 */
using System;
using Microsoft.Win32;
using System.Management;


namespace evviVex
{
    static class USBDeviceDetect
    {
        static ManagementEventWatcher w;
        static ManagementOperationObserver observer;
        static ManagementScope scope;

        public static void Start()
        {
            observer = new ManagementOperationObserver();
            scope = new ManagementScope("root\\CIMV2");

            scope.Options.EnablePrivileges = true;
            try
            {
                WqlEventQuery query = new WqlEventQuery();
                // __InstanceOperationEvent covers creation, deletion and modification events.
                query.EventClassName = "__InstanceOperationEvent";
                query.WithinInterval = new TimeSpan(0, 0, 3);
                query.Condition = @"TargetInstance ISA 'Win32_USBControllerDevice'";
                Console.WriteLine(query.QueryString);

                w = new ManagementEventWatcher(scope, query);
                w.EventArrived += new EventArrivedEventHandler(UsbEventArrived);

                w.Start();
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
        }

        public static void Stop()
        {
            w.Stop();
            w.Dispose();
        }

        private static void UsbEventArrived(object sender, EventArrivedEventArgs e)
        {
            // TargetInstance is the Win32_USBControllerDevice association; its Dependent property
            // holds the object path of the attached device.
            ManagementBaseObject s = e.NewEvent["TargetInstance"] as ManagementBaseObject;

            if (s != null)
            {
                using (ManagementObject usb = new ManagementObject(s["Dependent"].ToString()))
                {
                    if (usb != null)
                    {
                        try
                        {
                            // Reading DeviceID from a device that no longer exists raises
                            // ManagementException, which is reported as a removal.
                            string test = usb.GetPropertyValue("DeviceID").ToString();
                            if (test != String.Empty)
                                Console.WriteLine("A device has been detected");
                        }
                        catch(ManagementException)
                        {
                            Console.WriteLine("A device was removed");
                        }
                    }
                }
            }
        }
    }
}
