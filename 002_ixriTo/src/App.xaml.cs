/*
 * Hosts the startup of a WPF application, the settings object it keeps for its cockpit, and a
 * helper that gathers machine health text. The App constructor lets only one process run at a time
 * through a named mutex, hooks both unhandled-exception events to trace logging, loads the XAML
 * resources and then starts a Cockpit. CockpitConfigData holds the persisted settings as public
 * fields with defaults, and its nested depth settings move values to and from a live ROV object.
 * ComputerDiagnostics reads performance counters, hardware sensors, drives, Plug and Play device
 * names and network settings, and turns each into display strings.
 */
namespace ixriTo
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Windows;
    using SolviVia;

    using System.Diagnostics;
    using System.Xml.Serialization;
    using System.Threading;

    /// <summary>
    /// A plain four-field rectangle used for the config's video display position; the two implicit
    /// operators let code assign a WPF Rect to it or read one back with no explicit cast.
    /// </summary>
    public struct SimpleRect
    {
        public double Left;
        public double Top;
        public double Width;
        public double Height;

        public static implicit operator System.Windows.Rect(SimpleRect r)
        {
            return new System.Windows.Rect(r.Left, r.Top, r.Width, r.Height);
        }

        public static implicit operator SimpleRect(System.Windows.Rect r)
        {
            return new SimpleRect(r);
        }

        public SimpleRect(System.Windows.Rect r)
        {
            Left = r.Left;
            Top = r.Top;
            Width = r.Width;
            Height = r.Height;
        }
    }

    /// <summary>
    /// Root settings object whose public fields are what XmlSerializer writes under the element
    /// Cockpit_Config_Data; the constructor supplies a default for every field not left at its type
    /// default.
    /// </summary>
    [Serializable]
    [XmlRoot("Cockpit_Config_Data")]
    public class CockpitConfigData
    {
        public bool UseMetricForDisplay;
        public double MagneticDeclination;
        public bool DoNotCaptureVideo;
        public int LaunchBarScreenID;
        public SimpleRect VideoDisplayPostion;
        public VideoDisplay.VideoDisplayParameters VideoDisplayParameters;
        public VideoDisplay.OverlayParameters VideoOverlayParameters;
        public bool InvertPortThrusterDirection;
        public string HelpFileName;
        public int ProcessPriority;
        public SolviVia.Communication.CommPortName LyynHawkPortName;
        public DepthConfigurationData DepthConfig;
        public List<SolviVia.Communication.Protocol_PRO4_InterfaceAdapter> ExternalApplicationDevices;
        public List<SolviVia.PAM_AccessoryModule> AccessoryDevices;
        public SolviVia.Communication.InputDataStreamDictionary InputDataStreams;
        public SolviVia.Communication.OutputDataStreamDictionary OutputDataStreams;

        /// <summary>
        /// Lists types beyond the declared field types; the array is rebuilt on every get, so a
        /// caller that edits it changes only its own copy. XmlIgnore keeps it out of the serialized
        /// output.
        /// </summary>
        [XmlIgnore]
        public static Type[] AdditionalTypes
        {
            get
            {
                Type[] a = {
            typeof(SolviVia.Communication.InterfaceAdapter_KCF_SmartTether),
            typeof(SolviVia.Communication.Protocol_PRO4_InterfaceAdapter),
            typeof(PAM_AccessoryModule),
            typeof(ExternalThruster),
            typeof(SolviVia.Communication.CommPortName),
            typeof(DepthConfigurationData),
            typeof(SolviVia.Communication.InputDataStreamDictionary)};
                return a;
            }
        }
        public CockpitConfigData()
        {
            ExternalApplicationDevices = new List<SolviVia.Communication.Protocol_PRO4_InterfaceAdapter>();
            AccessoryDevices = new List<SolviVia.PAM_AccessoryModule>();
            HelpFileName = "Pro4\\html\\index.htm";
            UseMetricForDisplay = true;
            InvertPortThrusterDirection = false;
            ProcessPriority = (int)ProcessPriorityClass.Normal;
            VideoDisplayParameters = new VideoDisplay.VideoDisplayParameters();
            VideoOverlayParameters = new VideoDisplay.OverlayParameters();
            DoNotCaptureVideo = false;
            InputDataStreams = new SolviVia.Communication.InputDataStreamDictionary();
            OutputDataStreams = new SolviVia.Communication.OutputDataStreamDictionary();

            // The port name starts as "auto" rather than a fixed port.
            LyynHawkPortName = new SolviVia.Communication.CommPortName();
            LyynHawkPortName.SimpleName = "auto";
            // The screen id starts at -1 rather than 0.
            LaunchBarScreenID = -1;
        }

        /// <summary>
        /// Depth and pressure settings; Update and Commit are exact inverses over the same seven
        /// values.
        /// </summary>
        public class DepthConfigurationData
        {
            public double FluidDensity;
            public double Gravity;
            public bool AllowAutoZero;
            public bool UseCustomDepthConversion;
            public double CustomDepthConversion;
            public double pressure_zero;
            public double DepthOffset;

            /// <summary>
            /// Pushes the stored values into the ROV. FluidDensity and Gravity go into static
            /// PhysicalUnits fields, so they take effect process-wide, not only for this rov.
            /// </summary>
            public void Update(SolviVia.ROV rov)
            {
                SolviVia.Util.PhysicalUnits.FluidDensity = FluidDensity;
                SolviVia.Util.PhysicalUnits.Gravity = Gravity;
                rov.navigation.AllowAutoZero = AllowAutoZero;
                rov.navigation.CustomDepthConversion = CustomDepthConversion;
                rov.navigation.UseCustomDepthConversion = UseCustomDepthConversion;
                rov.navigation.PressureZeroOffset = pressure_zero;
                rov.navigation.DepthOffset = DepthOffset;
            }

            /// <summary>
            /// Reads the live values back into this object, so a save made after Commit holds
            /// whatever the ROV and PhysicalUnits currently have.
            /// </summary>
            public void Commit(SolviVia.ROV rov)
            {
                FluidDensity = SolviVia.Util.PhysicalUnits.FluidDensity;
                Gravity = SolviVia.Util.PhysicalUnits.Gravity;
                AllowAutoZero = rov.navigation.AllowAutoZero;
                CustomDepthConversion = rov.navigation.CustomDepthConversion;
                UseCustomDepthConversion = rov.navigation.UseCustomDepthConversion;
                pressure_zero = rov.navigation.PressureZeroOffset;
                DepthOffset = rov.navigation.DepthOffset;
            }
        }

    }


    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : System.Windows.Application
    {
        /// <summary>
        /// Created and started in the constructor only when this process holds the single-instance
        /// mutex.
        /// </summary>
        Cockpit cockpit;
        /// <summary>
        /// Kept in a static field so the mutex stays referenced, and so owned, for the life of the
        /// process.
        /// </summary>
        static System.Threading.Mutex singleInstanceMutex;

        public App()
        {
            bool isNewInstance;
            // Asks for initial ownership; isNewInstance comes back false when another process
            // already created a mutex with this name.
            singleInstanceMutex = new System.Threading.Mutex(true, "SingleInstanceOfCockpitPlease", out isNewInstance);
            if (isNewInstance == false)
            {
                // A second instance shuts down before registering handlers, opening the log or
                // building a cockpit.
                Application.Current.Shutdown();
                return;
            }
            Dispatcher.UnhandledException += new System.Windows.Threading.DispatcherUnhandledExceptionEventHandler(Dispatcher_UnhandledException);
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);
            ixriTo.Diagnostics.DiagnosticsManager.InitializeTrace("ixriTo_log.txt");
            // The application resources (App.xaml) must be loaded before the cockpit starts: its
            // windows look up the shared images (e.g. AudioOn) while Start builds them.
            InitializeComponent();
            cockpit = new Cockpit();
            cockpit.Start();
        }

        /// <summary>
        /// Only logs the exception object; it does not stop the process.
        /// </summary>
        void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            Trace.WriteLine(e.ToString()+" "+sender.ToString()+" "+e.ExceptionObject.ToString(), "Unhandled Domain Exception!");
        }
        /// <summary>
        /// Logs the exception and then shuts the whole application down.
        /// </summary>
        void Dispatcher_UnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            Trace.WriteLine(e.ToString()+" "+sender.ToString(), "Unhandled Domain Exception!");
            Application.Current.Shutdown();
        }
        [System.STAThreadAttribute()]
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public static void Main()
        {
            // autoClose makes WPF close the splash image by itself once startup work has been
            // processed, with no explicit Close call.
            var spl = new SplashScreen("splash.png");
            spl.Show(autoClose: true);
            App app = new ixriTo.App();
            app.InitializeComponent();
            app.Run();
        }
    }

    namespace Diagnostics
    {
        using System;
        using System.Collections.Generic;
        using System.Diagnostics;
        using OpenHardwareMonitor;
        using OpenHardwareMonitor.Hardware;
        using System.Linq;
        using System.Reflection;
        using SolviVia.UI;
        /// <summary>
        /// Gathers machine health for display: CPU sensors from OpenHardwareMonitor, RAM from a
        /// performance counter, drive space, Plug and Play device names, and ipconfig output.
        /// </summary>
        class ComputerDiagnostics
        {
            PerformanceCounter cpuCounter;
            PerformanceCounter ramCounter;
            PerformanceCounter diskFreeCounter;
            Computer ComputerMonitor;
            IHardware _cpu;
            ISensor _cpuLoad;
            ISensor _cpuTemp;
            /// <summary>
            /// Assemblies whose name, version and references AssembliesString can report; the
            /// executing assembly is always entry 0.
            /// </summary>
            List<Assembly> Assemblies;
            public bool OnlyDisplayVRAssemblies
            {
                get;set;
            }
            public ComputerDiagnostics()
            {
                Assemblies = new List<Assembly>();
                AddAssembly(Assembly.GetExecutingAssembly());
                OnlyDisplayVRAssemblies = false;
                // Counter setup failures are swallowed, so any counter left null makes its
                // property return -1 instead of throwing.
                try
                {
                    cpuCounter = new PerformanceCounter();
                    if (PerformanceCounterCategory.Exists("Processor"))
                    {
                        cpuCounter.CategoryName = "Processor";
                        cpuCounter.CounterName = "% Processor Time";
                        cpuCounter.InstanceName = "_Total";
                        // The first NextValue of a rate counter returns 0; reading it once here
                        // means later reads can return a real value.
                        cpuCounter.NextValue();
                        ramCounter = new PerformanceCounter("Memory", "Available MBytes");
                        diskFreeCounter = new PerformanceCounter();
                    }
                }
                catch
                {
                }
                ComputerMonitor = new Computer();
                ComputerMonitor.Open();

                // The CPU is taken as the second hardware entry reported by the monitor.
                _cpu = ComputerMonitor.Hardware[1];
                foreach (ISensor s in _cpu.Sensors)
                {
                    // Min and max are reset so the ranges shown in CPUCoreStr cover only the time
                    // since this object was built.
                    s.ResetMax();
                    s.ResetMin();
                    // _cpuLoad ends up as the last Load sensor in the list, because each match
                    // overwrites it.
                    if (s.SensorType == SensorType.Load)
                        _cpuLoad = s;
                    // The null check keeps the first Temperature sensor found, unlike the load
                    // sensor above.
                    if (s.SensorType == SensorType.Temperature && _cpuTemp == null)
                        _cpuTemp = s;
                }
            }

            /// <summary>
            /// Refreshes sensor readings for every hardware item; CPUCoreStr and CPUSpeed refresh
            /// only the CPU themselves.
            /// </summary>
            public void Update()
            {
                foreach (IHardware hard in ComputerMonitor.Hardware)
                {
                    hard.Update();
                }
            }
            public string CPUCoreSensorUnitsStr(SensorType type)
            {
                switch (type)
                {
                    case SensorType.Load:
                        return " %";
                    case SensorType.Voltage:
                        return " V";
                    case SensorType.Temperature:
                        return "°C";
                    case SensorType.Clock:
                        return " MHz";
                    default:
                        return "";
                }
            }
            /// <summary>
            /// One line per CPU sensor, values rounded to whole numbers by f0, e.g. a load of 37.4
            /// with min 2.1 and max 95.0 gives "Name.Load: 37 % ( 2/95 )".
            /// </summary>
            public string CPUCoreStr
            {
                get
                {
                    string s = "";
                    _cpu.Update();
                    foreach (ISensor sensor in _cpu.Sensors)
                    {
                        try
                        {
                            // Casting a sensor value that has no reading throws, and the catch
                            // then skips just that sensor's line.
                            float val = (float)sensor.Value;
                            float min = (float)sensor.Min;
                            float max = (float)sensor.Max;
                            s += sensor.Name + "." + sensor.SensorType + ": " + val.ToString("f0") + CPUCoreSensorUnitsStr(sensor.SensorType) + " ( " + min.ToString("f0") + "/" + max.ToString("f0") + " )" + "\n";
                        }
                        catch
                        {
                        }
                    }
                    return s;
                }
            }
            public string FullOpenHardwareMonitor()
            {
                return ComputerMonitor.GetReport();
            }

            public void AddAssembly(Assembly a)
            {
                Assemblies.Add(a);
            }
            public int AssemblyCount
            {
                get
                {
                    return Assemblies.Count;
                }
            }

            /// <summary>
            /// Returns "Name: Version" for the assembly at index, then one tab-indented line per
            /// referenced assembly; an index out of range is caught and yields an empty string.
            /// </summary>
            public string AssembliesString(int index)
            {
                string s = "";
                try
                {
                    Assembly a = Assemblies[index];
                    s += a.GetName().Name + ": " + a.GetName().Version + "\r\n";
                    foreach (var b in a.GetReferencedAssemblies())
                    {
                        bool display = true;
                        if (OnlyDisplayVRAssemblies)
                        {
                            try
                            {
                                // When filtering, only references whose name starts with lowercase
                                // "vr" are listed; a name shorter than two characters throws here
                                // and is hidden.
                                if (b.Name[0] == 'v' && b.Name[1] == 'r')
                                    display = true;
                                else
                                    display = false;
                            }
                            catch
                            {
                                display = false;
                            }
                        }
                        if (display)
                            s += '\t' + b.Name + ": " + b.Version + "\r\n";

                    }
                }
                catch
                {
                }
                return s;
            }
            /// <summary>
            /// Joins CPU sensors, free RAM (-1 when there is no counter), drive space and AC power
            /// status into one text block separated by newlines.
            /// </summary>
            public string ComputerResourceString()
            {
                string s = CPUCoreStr;
                s += "Ram free: " + RAMAvailable + " MB\n";
                s += DisksFreeString() + "\n";
                s += "AC Power: " + SystemParameters.PowerLineStatus.ToString();
 
                return s;
            }

            /// <summary>
            /// Megabytes of available memory, or -1 when the memory counter was never created.
            /// </summary>
            public float RAMAvailable
            {
                get
                {
                    if (ramCounter == null)
                    {
                        return -1;
                    }
                    return ramCounter.NextValue();
                }
            }

            /// <summary>
            /// Total processor time percentage from the counter primed in the constructor, or -1
            /// when no counter exists.
            /// </summary>
            public float CPULoad
            {
                get
                {
                    if (cpuCounter == null)
                    {
                        return -1;
                    }
                    return cpuCounter.NextValue();
                }
            }

            public int DiskCount()
            {
                DriveInfo[] drv = DriveInfo.GetDrives();
                return drv.Length;
            }
            /// <summary>
            /// CD-ROM and network drives are labelled by type and never asked for space; other
            /// drives that are not ready show N/A.
            /// </summary>
            public string DisksFreeString()
            {
                DriveInfo[] drv = DriveInfo.GetDrives();
                string s = "";
                foreach (DriveInfo d in drv)
                {
                    s += d.Name + ": \t";
                    if (d.DriveType == DriveType.CDRom)
                        s += "CD-ROM\n";
                    else if (d.DriveType == DriveType.Network)
                        s += "Network\n";
                    else if (d.IsReady)
                        s += d.AvailableFreeSpace / 1000000000 + " GB Free\n";
                    else
                        s += "N/A\n";
                }
                return s;
            }

            /// <summary>
            /// Returns free space in whole decimal gigabytes for the drive at index, or 0 when the
            /// drive is not ready or the index is out of range. The drive list is read again on
            /// each call, so an index can point to a different drive if drives change.
            /// </summary>
            public long DiskPercentFree(int index)
            {
                DriveInfo[] drv = DriveInfo.GetDrives();
                try
                {
                    if (drv[index].IsReady)
                        return drv[index].AvailableFreeSpace / 1000000000;
                    return 0;
                }
                catch
                {
                    return 0;
                }
            }

            /// <summary>
            /// Clock readings of CPU sensors only, in the order the sensors are listed, after
            /// refreshing the CPU.
            /// </summary>
            public List<float> CPUSpeed
            {
                get
                {
                    _cpu.Update(); // update specifically the cpu.
                    List<float> s = new List<float>();
                    foreach (ISensor sensor in _cpu.Sensors)
                    {
                        if (sensor.SensorType == OpenHardwareMonitor.Hardware.SensorType.Clock && sensor.Name.Contains("CPU"))
                        {
                            s.Add((float)sensor.Value);
                        }
                    }
                    return s;
                }
            }
            /// <summary>
            /// Reports whether three kinds of device appear among Plug and Play device names; each
            /// out flag is set if any name contains one of its substrings.
            /// </summary>
            public bool ExpectedUSBDevicesOK(out bool SerialCommsOk, out bool HandControllerOK, out bool VideoCaptureDeviceOK)
            {
                SerialCommsOk = false;
                HandControllerOK = false;
                VideoCaptureDeviceOK = false;
                System.Management.ManagementObjectSearcher searcher =
                new System.Management.ManagementObjectSearcher(
                    "Select Name from Win32_PnPEntity");
                if (searcher != null)
                {
                    foreach (System.Management.ManagementObject share in searcher.Get())
                    {
                        string name = null;
                        try
                        {
                            // A device with no Name makes ToString throw; the catch leaves name
                            // null so that device is skipped.
                            name = share.GetPropertyValue("Name").ToString();
                        }
                        catch
                        {
                        }
                        if (name != null)
                        {
                            // Contains is case-sensitive, so the substrings must match the device
                            // names exactly.
                            if (name.Contains("SeaLINK"))
                            {
                                SerialCommsOk = true;
                            }
                            if (name.Contains("game controller"))
                            {
                                HandControllerOK = true;
                            }
                            if (name.Contains("PVR-TV") || name.Contains("2860") || name.Contains("2861") || name.Contains("DVD Maker"))
                            {
                                VideoCaptureDeviceOK = true;
                            }
                        }
                    }
                }
                // True only when all three flags were set by at least one device each.
                if (SerialCommsOk == true && HandControllerOK == true && VideoCaptureDeviceOK == true)
                    return true;
                return false;
            }

            /// <summary>
            /// Runs ipconfig, with /all when requested; any exception falls through to the fixed
            /// message below.
            /// </summary>
            public string IPConfigStr(bool all)
            {
                try
                {
                    if (all)
                        return WinUtil.RunProcess("ipconfig.exe", "/all");
                    else
                        return WinUtil.RunProcess("ipconfig.exe", "");
                }
                catch
                {
                }
                return "No network configuration found.";
            }
       }
    }
}
