/*
 * Queries WMI for Plug and Play devices (Win32_PnPEntity) and reports whether each one is working.
 * DeviceList selects the devices of one class GUID and turns each into a DeviceStatus. The comm,
 * video capture and HID list methods are thin wrappers over DeviceList, and FullDeviceList joins
 * their results. PrimaryUSBDevicesOK instead scans every device and matches names to fill three
 * out flags. No state is kept between calls, so each call runs a fresh WMI query.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using SolviVia.UI;

//Citations:
//http://msdn.microsoft.com/en-us/library/aa394353(v=vs.85).aspx
//http://www.codeproject.com/KB/system/USBDeviceInfoES.aspx

namespace ixriTo.Diagnostics
{
    public class USBDiagnostics
    {
        /// <summary>
        /// Ok is true when the device's WMI Status string equals "OK", and ConfigManagerErrorCode
        /// keeps the raw code so ToString can describe a failure.
        /// </summary>
        public class DeviceStatus
        {
            public string Name;
            public bool Ok;
            public int ConfigManagerErrorCode;

            public DeviceStatus() { }

            public DeviceStatus(string name, bool ok, int errorCode) 
            {
                this.Name = name;
                this.Ok = ok;
                this.ConfigManagerErrorCode = errorCode;
            }

            /// <summary>
            /// Produces "Name: Ok" for a working device, or "Name: Error: " followed by the text
            /// WinUtil gives for the error code.
            /// </summary>
            public override string ToString()
            {
                string s = Name + ": ";
                if (Ok == true)
                    s += "Ok";
                else
                    s += "Error: " + WinUtil.Win32_PnPEntity_ConfigManagerErrorString(ConfigManagerErrorCode);
                return s;
            }
        }

        /// <summary>
        /// Returns one DeviceStatus per device whose ClassGUID matches, or an empty list when none
        /// match. A null GUID becomes an empty string, so the query compares ClassGUID against ''.
        /// </summary>
        public List<DeviceStatus> DeviceList(string GUID)
        {
            List<DeviceStatus> devices = new List<DeviceStatus>();
            
            // Backslashes are doubled and single quotes escaped so the GUID stays inside the
            // quoted WQL string literal.
            string safeGUID = (GUID ?? "").Replace("\\", "\\\\").Replace("'", "\\'");
            string query = "SELECT * FROM Win32_PnPEntity WHERE ClassGUID = '" + safeGUID + "'";
            ManagementObjectSearcher searcher = new ManagementObjectSearcher(query);
            ManagementObjectCollection mObjectCollection = searcher.Get();
            foreach (ManagementObject deviceInstance in mObjectCollection)
            {
                // A null Name, Status or ConfigManagerErrorCode reads as an empty name, a status
                // that is not OK and error code 0, so the device is still listed.
                string name = Convert.ToString(deviceInstance.GetPropertyValue("Name"));
                bool ok = String.Equals(Convert.ToString(deviceInstance.GetPropertyValue("Status")), "OK", StringComparison.CurrentCultureIgnoreCase);
                int errorCode = Convert.ToInt32(deviceInstance.GetPropertyValue("ConfigManagerErrorCode"));
                devices.Add(new DeviceStatus(name, ok, errorCode));
            }

            return devices;
        }

        public List<DeviceStatus> CommDeviceList() 
        {
            // Citations:
            //http://msdn.microsoft.com/en-us/library/aa394353(v=vs.85).aspx
            //http://www.codeproject.com/KB/system/USBDeviceInfoES.aspx
            
            //ClassGuid for ‘Ports’ is: {4D36E978-E325-11CE-BFC1-08002BE10318}

            return DeviceList(WinUtil.WMI_GUID.COMMPORT);
        }

        public List<DeviceStatus> VideoCaptureDeviceList()
        {
            //Device Classes = AudioVideo (4d36e96c-e325-11ce-bfc1-08002be10318)
            return DeviceList(WinUtil.WMI_GUID.AUDIO_VIDEO);
        }

        public List<DeviceStatus> HIDDeviceList()
        {
            return DeviceList(WinUtil.WMI_GUID.HID);
        }


        /// <summary>
        /// Results come in a fixed order: comm ports first, then audio/video devices, then HID
        /// devices.
        /// </summary>
        public List<DeviceStatus> FullDeviceList()
        {
            List<DeviceStatus> devices = new List<DeviceStatus>();
            CommDeviceList();
            devices.AddRange(CommDeviceList());
            devices.AddRange(VideoCaptureDeviceList());
            devices.AddRange(HIDDeviceList());
            return devices;
        }

        /// <summary>
        /// Determines if there are USB devices attached that are required and functional.
        /// </summary>
        /// <returns>True if all required USB devices are present and functional, otherwise false</returns>
        public bool PrimaryUSBDevicesOK
             (out bool SerialCommsOk,
             out bool HandControllerOK,
             out bool VideoCaptureDeviceOK)
        {
            // Out parameters must be assigned on every path, so each flag starts false and is only
            // ever raised to true.
            SerialCommsOk = false;
            HandControllerOK = false;
            VideoCaptureDeviceOK = false;


            ManagementObjectSearcher instanceSearcher = new ManagementObjectSearcher("Select * from Win32_PnPEntity");
            if (instanceSearcher != null)
            {


                foreach (ManagementObject deviceinstance in instanceSearcher.Get())
                {
                    string name = null;
                    string classGUID = null;
                    string status = null;

                    // Calling ToString on a null property throws, and the catch swallows it.
                    // Fields read before the null keep their values. For example, if Name is set
                    // but ClassGUID is null, name is kept while classGUID and status stay null, so
                    // no flag is set for that device.
                    try
                    {
                        name = deviceinstance.GetPropertyValue("Name").ToString();
                        classGUID = deviceinstance.GetPropertyValue("ClassGUID").ToString();
                        status = deviceinstance.GetPropertyValue("Status").ToString();
                    }
                    catch
                    {
                    }

                    if (name != null)
                    {
                        // Needs a name containing "SeaLINK", a ports class GUID (case-insensitive)
                        // and a Status of exactly "OK" (case-sensitive, unlike DeviceList).
                        if (name.Contains("SeaLINK") 
                            && String.Equals(classGUID, WinUtil.WMI_GUID.COMMPORT, System.StringComparison.CurrentCultureIgnoreCase)
                            && status == "OK")
                        {
                            SerialCommsOk = true;
                        }

                        // String.Contains is case-sensitive, so "Game Controller" would not match
                        // here. One working device with a matching name is enough to set the flag.
                        if (name.Contains("game controller") || name.Contains("Dual Action") || name.Contains("RumblePad") || name.Contains("Logitech Extreme 3D"))
                        {
                            if (status == "OK")
                            {
                                HandControllerOK = true;
                            }
                        }

                        // Same rule as the hand controller check: any matching name with Status
                        // "OK" sets the flag, and later devices cannot clear it.
                        if (name.Contains("PVR-TV") || name.Contains("2860") || name.Contains("2861") || name.Contains("DVD Maker"))
                        {
                            if (status == "OK")
                            {
                                VideoCaptureDeviceOK = true;
                            }
                        }
                    }
                } //foreach (ManagementObject deviceinstance in instances)
            } // end if (instanceSearcher != null)

            // True only when all three device kinds were found working, and each flag also reports
            // its result separately.
            return (
                    SerialCommsOk != false &&
                    HandControllerOK != false &&
                    VideoCaptureDeviceOK != false
                    );
        }//End - PrimaryUSBDevicesOK


    }
}
