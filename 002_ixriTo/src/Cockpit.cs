/*
 * Starts, runs and shuts down an ROV cockpit. Start loads the configuration, with a fallback to
 * the factory copy and then to built-in defaults. It then gathers devices, shows the launch bar,
 * creates the ROV, manipulator and LyynHawk, attaches everything to a new CommsManager, loads
 * display instruments and opens the data streams. After that it starts comms, the joystick and the
 * override plugins, and finally a 60 ms UI timer. The static fields ROV, stream dictionaries,
 * device lists and commManager are filled in by Start, so LinkInputStreams and the controller
 * binding must run after it. USB events are queued to the UI thread to restart devices and comms.
 * The application Exit handler saves the configuration before stopping everything.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Runtime.InteropServices;
using System.Windows.Threading;
using System.IO;
using System.Xml.Serialization;
using System.Diagnostics;
using SolviVia;
using SolviVia.Util;
using SolviVia.UI;
using SolviVia.Communication;
using System.Windows.Media.Effects;
using SolviVia.Device;
using AxVIDEOCAPXLib;
using evviVex;

namespace ixriTo
{
    /// <summary>
    /// Starts, runs and shuts down the cockpit.
    /// Purpose is to provide commonly needed structure.
    /// </summary>
    public class Cockpit
    {
        /// <summary>
        /// Shared ROV model, created partway through Start; it stays null until then, so anything
        /// reading it (LinkInputStreams, SetController(Joystick), the UI tick) must run after that
        /// point.
        /// </summary>
        public static SolviVia.ROV ROV = null;
        /// <summary>
        /// Set in Start straight from the loaded configuration, after the ROV exists, and handed to
        /// CockpitDisplayManager and LinkInputStreams.
        /// </summary>
        public static SolviVia.Communication.InputDataStreamDictionary InputDataStreams = null;
        public static SolviVia.Communication.OutputDataStreamDictionary OutputDataStreams = null;
        /// <summary>
        /// Interface adapter devices from the configuration file plus any adapters found in the
        /// accessory folder; each is opened and attached to commManager during Start.
        /// </summary>
        public static List<SolviVia.Communication.Protocol_PRO4_InterfaceAdapter> ExternalApplicationDevices = null;
        /// <summary>
        /// Accessory modules from the configuration plus the accessory folder. The controller
        /// binding searches this list for ExternalPowerControl, ExternalThruster and
        /// PAM_AccessoryModule targets.
        /// </summary>
        public static List<SolviVia.PAM_AccessoryModule> AccessoryDevices = null;

        /// <summary>
        /// Communications manager for the ROV.
        /// </summary>
        public static SolviVia.Communication.CommsManager commManager { get; set; }
        /// <summary>
        /// Manipulator attached to comms in Start; it is the target object for controller entries
        /// whose method path starts with "Manipulator".
        /// </summary>
        private SolviVia.Manipulator Manip = null;
        /// <summary>
        /// Remains null unless LyynInit finds a configured or auto-detected port; LoadInstruments
        /// and SetController are still handed the field when it is null.
        /// </summary>
        private SolviVia.LyynHawk LyynHawk = null;
        /// <summary>
        /// Current joystick; Start_joysticks replaces it on start and after each USB connect,
        /// deactivating the previous object first.
        /// </summary>
        private SolviVia.UI.Joystick HandController = null;

        /// <summary>
        /// Loaded in Start and written back to ixriTo.config by Current_Exit.
        /// </summary>
        private CockpitConfigData ConfigurationData = null;

        private SolviVia.UI.LaunchBar launchBar;
        private Cockpit_launchpad_panel launchpadPanel;
        /// <summary>
        /// Null until LoadOverrides runs. The UI timer and the exit handler iterate it, which works
        /// because the timer is started only after LoadOverrides.
        /// </summary>
        private List<SolviVia.IOverrideBase> overrides;

        /// <summary>
        /// Interval of the UI timer in milliseconds; 60 ms gives roughly 16 to 17 ticks per second.
        /// </summary>
        private int UI_UpdateRate = 60;

        /// <summary>
        /// External devices that implement IOverlayStringSource, collected in Start; each tick
        /// their OutputString values are joined into the video overlay.
        /// </summary>
        List<IOverlayStringSource> ExternalOverlayData = new List<IOverlayStringSource>();

        /// <summary>
        /// Edge-detection state so that holding the snapshot button takes one picture per press.
        /// </summary>
        private DataRecordingSnapState dataRecordingSnapState = DataRecordingSnapState.Wait;
        /// <summary>
        /// Counts snapshot requests; together with RecordingCount it forms the video window title.
        /// </summary>
        private int SnapCount = 0;
        private int RecordingCount = 0;

        /// <summary>
        /// Whether a video recording is believed to be running. The toggle flips it, then it is
        /// overwritten by the result of VideoRecording_Start.
        /// </summary>
        private bool DataRecording_On = false;
        /// <summary>
        /// Edge-detection state so that holding the record button toggles recording only once per
        /// press.
        /// </summary>
        private DataRecordingContinuousState dataRecordingContinuousState = DataRecordingContinuousState.Wait;

        private DispatcherTimer UILoopTimer;
        private DateTime last = DateTime.Now;
        /// <summary>
        /// Throttles the title refresh in the UI tick to about once every six seconds.
        /// </summary>
        private DateTime lastVideoCapStatusUpdate = DateTime.Now;

        /// <summary>
        /// Control gains saved on entering ship hull mode, in Yaw, Surge, Up, Down order, and
        /// restored on leaving it.
        /// </summary>
        private double[] PreviousGains = new double[4];
        /// <summary>
        /// The Max_limit_set of thruster[2] saved on entering ship hull mode.
        /// </summary>
        private double PreviousMaxLimit = 0;
        private bool ShipHullMode = false;

        /// <summary>
        /// Attach outputs to inputs.
        /// </summary>
        /// 
        public static void LinkInputStreams()
        {
            // for now we only handle NMEA device positioning system.
            foreach (Input_Data_Stream_Base input_stream in InputDataStreams.Values)
            {
                // Only streams whose Function equals the first entry of
                // InputDataStreamTypes.functions are linked. The cast below requires that every
                // stream with that function is an
                // Input_Data_Stream_NMEA0183_Device_PositioningSystem; any other type throws
                // InvalidCastException.
                if (input_stream.Function == InputDataStreamTypes.functions[0])  // NMEA device positioning system
                {
                    Input_Data_Stream_NMEA0183_Device_PositioningSystem device_positioning_system = (Input_Data_Stream_NMEA0183_Device_PositioningSystem)input_stream;
                    // Gives the stream the GeoPos object held by the ROV navigation. This needs
                    // ROV and InputDataStreams to be set already, which is why Start calls this
                    // only after both are assigned.
                    device_positioning_system.GeoPos = ROV.navigation.GeoPos;
                }

            }
        }

        /// <summary>
        /// Make sure there's a factory default copy of the configuration files.
        /// </summary>
        public void MakeFactoryDefaultDirectory()
        {
            // Snapshot folder named FactoryDefaults inside the SolviVia folder under the user's
            // local application data.
            string factory_default_dir = System.Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\SolviVia" + @"\FactoryDefaults";
            // The copy happens only when the folder does not exist yet. Later runs keep the first
            // snapshot, so it reflects the configuration present on the first start.
            if (!Directory.Exists(factory_default_dir))
            {
                Directory.CreateDirectory(factory_default_dir);

                SolviVia.UI.WinUtil.CopyDir cd = new SolviVia.UI.WinUtil.CopyDir();
                // The destination lies inside the source folder being copied, so it is excluded to
                // keep the copy from including its own output.
                cd.ExcludeDirs.Add(factory_default_dir);
                cd.ExcludeDirs.Add(System.Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\SolviVia" + @"\Firmware");  // already base part of factory defaults

                // Copies the whole SolviVia local data folder, minus the two excluded folders,
                // into the snapshot.
                cd.Copy(System.Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\SolviVia", factory_default_dir);
            }

        }

        /// <summary>
        /// Finds plugin assemblies named *Override.dll next to the executable and creates every
        /// exported type assignable to IOverride&lt;ROV&gt;. It publishes the resulting list to the
        /// ROV and the hand controller and then calls Start on each. An empty folder gives an empty
        /// list, not null.
        /// </summary>
        void LoadOverrides()
        {
            Trace.WriteLine("Overrides Loading.");
            overrides = new List<SolviVia.IOverrideBase>();
            string cd = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);

            foreach (string file in Directory.GetFiles(cd, "*Override.dll"))
            {
                System.Reflection.Assembly overridesAsm = null;
                try
                {
                    // A file that fails to load, or fails to register with diagnostics, is logged
                    // and skipped; the remaining files are still processed.
                    overridesAsm = System.Reflection.Assembly.LoadFile(file);
                    ixriTo.Diagnostics.DiagnosticsManager.HostComputerDiagnostics.AddAssembly(overridesAsm);
                }
                catch (Exception exc)
                {
                    Trace.WriteLine("Error loading OVERRIDE assembly: " + file + " " + exc.ToString());
                    continue;
                }

                // GetExportedTypes returns public types only. CreateInstance by full name uses the
                // type's parameterless constructor.
                foreach (Type type in overridesAsm.GetExportedTypes())
                {
                    if (typeof(IOverride<SolviVia.ROV>).IsAssignableFrom(type))
                    {
                        overrides.Add((IOverride<SolviVia.ROV>)overridesAsm.CreateInstance(type.FullName));
                    }
                }
            }
            Trace.WriteLine("Overrides loaded.");

            // The ROV and the hand controller share this same list instance. When no joystick
            // exists yet, Start_joysticks assigns the list later when a controller appears.
            ROV.overrides = overrides;
            if (HandController != null)
            {
                HandController.overrides = overrides;
            }

            Trace.WriteLine("Overrides Starting.");
            // Each override is started only after the list has been handed to the ROV and
            // controller.
            foreach (IOverrideBase ob in overrides)
            {
                ob.Start();
            }
            Trace.WriteLine("Overrides Started.");

        }

        /// <summary>
        /// This starts up the whole thing.
        /// </summary>
        public void Start()
        {
            Trace.WriteLine("CockPit Start " + System.Reflection.Assembly.GetExecutingAssembly().GetName().Version);
            Trace.WriteLine(DateTime.UtcNow.ToString());

            // Must run before the config load below, because the fallback path reads
            // FactoryDefaults\ixriTo.config from the folder this creates.
            MakeFactoryDefaultDirectory();  // in case our fab process.

            var config = new ConfigurationFile<CockpitConfigData>();
            // The first attempt reads ixriTo.config. If Load returns false, the user is warned and
            // the factory copy is tried next. When that also fails, a fresh CockpitConfigData with
            // its constructor defaults is used.
            if (config.Load("ixriTo.config", CockpitConfigData.AdditionalTypes))
            {
                ConfigurationData = config.Data;
            }
            else
            {
                Trace.WriteLine("Error Opening ixriTo.conifg");
                System.Windows.MessageBox.Show("The file ixriTo.config could not be opened.  The software will attempt to correct the problem.", "Warning", System.Windows.MessageBoxButton.OK,
                    System.Windows.MessageBoxImage.Hand);

                if (config.Load("FactoryDefaults\\ixriTo.config", CockpitConfigData.AdditionalTypes))
                {
                    ConfigurationData = config.Data;
                }
                else
                {
                    // Last resort; every setting comes from the CockpitConfigData constructor.
                    ConfigurationData = new CockpitConfigData();
                }

            }

            // default to any devices in the configuration file
            // These are new lists, so devices added from the accessory folder below do not go into
            // ConfigurationData. The config saved on exit therefore holds only the devices it was
            // loaded with.
            ExternalApplicationDevices = new List<Protocol_PRO4_InterfaceAdapter>(ConfigurationData.ExternalApplicationDevices);
            AccessoryDevices = new List<PAM_AccessoryModule>(ConfigurationData.AccessoryDevices);

            // added devices (if any).
            AccessoryConfigurationFiles accessoryFiles = new AccessoryConfigurationFiles();
            // Each file in the accessory folder is deserialized as one device. Interface adapters
            // are tested first, so a type that matches both checks lands only in
            // ExternalApplicationDevices. Devices matching neither check are dropped.
            if (Directory.Exists(accessoryFiles.StandardDirectory))
            {
                string[] files = Directory.GetFiles(accessoryFiles.StandardDirectory);
                foreach (string file in files)
                {
                    SingleObjectSerializer f = new SingleObjectSerializer();
                    // An object that does not implement Protocol_PRO4_IDevice raises
                    // InvalidCastException here, and this loop has no handler for it.
                    Protocol_PRO4_IDevice device = (Protocol_PRO4_IDevice)f.Read(file);
                    
                    if (typeof(SolviVia.Communication.Protocol_PRO4_InterfaceAdapter).IsAssignableFrom(device.GetType()))
                    {
                        ExternalApplicationDevices.Add((Protocol_PRO4_InterfaceAdapter)device);
                    }
                    else if (typeof(SolviVia.PAM_AccessoryModule).IsAssignableFrom(device.GetType()))
                    {
                        AccessoryDevices.Add((PAM_AccessoryModule)device);
                    }

                }
            }

            // Every device from both lists is registered with the display manager before
            // CockpitDisplayManager.Initialize runs further down.
            foreach (Protocol_PRO4_IDevice dev in ExternalApplicationDevices)
            {
                CockpitDisplayManager.AddDevice(dev);
            }

            foreach (Protocol_PRO4_IDevice dev in AccessoryDevices)
            {
                CockpitDisplayManager.AddDevice(dev);
            }

            // useful to control physical unit representation.  Usually we want to override the locale setting.
            if (ConfigurationData.UseMetricForDisplay)
                PhysicalUnits.SystemForOutput = PhysicalUnits.UnitSystem.SI;
            else
                PhysicalUnits.SystemForOutput = PhysicalUnits.UnitSystem.American;

            // The stored integer is cast to ProcessPriorityClass, for example 128 becomes High and
            // 32 becomes Normal. An undefined value makes the PriorityClass setter throw.
            Process.GetCurrentProcess().PriorityClass = (ProcessPriorityClass)ConfigurationData.ProcessPriority;

            // we are monitoring an open event and we can restart.
            Trace.Indent();
            Trace.WriteLine("USB Detect Start");

            // The connect and disconnect handlers only queue work onto the WPF dispatcher; the
            // real handling runs in the *_Safe methods.
            USBDeviceDetect.Start();
            USBDeviceDetect.DeviceConnected += new Action(USBDeviceDetect_DeviceConnected);
            USBDeviceDetect.DeviceDisconnected += new Action(USBDeviceDetect_DeviceDisconnected);
            USBDeviceDetect.DeviceConnectedOrDisconnected += new Action(USBDeviceDetect_DeviceConnectedOrDisconnected);

            Trace.WriteLine("LaunchBar Init");
            launchBar = new SolviVia.UI.LaunchBar();
            // Screen choice: -1 means the primary screen, and an ID past the last index also falls
            // back to primary. With two screens, ScreenCoords.Length is 2, so ID 2 gives primary
            // and ID 1 gives screen 1. Other negative values are passed to SetWindow unchanged.
            if (ConfigurationData.LaunchBarScreenID == -1)
            {
                launchBar.SetWindow(SolviVia.UI.ScreenEnumerator.primary);
            }
            else if (ConfigurationData.LaunchBarScreenID > ScreenEnumerator.ScreenCoords.Length - 1)
            {
                launchBar.SetWindow(SolviVia.UI.ScreenEnumerator.primary);
            }
            else
            {
                launchBar.SetWindow(ConfigurationData.LaunchBarScreenID);
            }

            launchBar.DemoVersion = false;
            launchBar.AlphaVersion = false;

            launchBar.SetApplicationInfo(System.Reflection.Assembly.GetExecutingAssembly().GetName().Name, System.Reflection.Assembly.GetExecutingAssembly().GetName().Version);
            // The launch bar's help action opens the configured HTML help file.
            launchBar.RunHelp = Help;

            launchBar.ShowInTaskbar = false;

            launchpadPanel = new Cockpit_launchpad_panel();

            // The ship hull toggle is wired here. The UI tick enables the button only while the
            // ROV is connected.
            launchpadPanel.ShipHullMode.Click += new RoutedEventHandler(ShipHullMode_Click);
            launchBar.AddControl(launchpadPanel);

            launchBar.Show();

            // The ROV is created here. Before this line the static ROV field is null, so nothing
            // earlier in Start may use it.
            ROV = new SolviVia.ROV();
            if (ConfigurationData.DepthConfig != null)
            {
                // DepthConfig is optional in the file. When present, its stored values are applied
                // to the new ROV; Current_Exit creates one if needed and commits the ROV's values
                // back.
                ConfigurationData.DepthConfig.Update(ROV);
            }
            ROV.navigation.MagneticDeclination = ConfigurationData.MagneticDeclination;

            // Only thruster[0] takes its direction from the configuration; thrusters 1 and 2 are
            // reset to normal rotation on every start.
            ROV.thruster[0].InvertThrusterRotation = ConfigurationData.InvertPortThrusterDirection;  // use to handle motor bleed of into boundary/underwater (especially from boundary).
            ROV.thruster[1].InvertThrusterRotation = false;
            ROV.thruster[2].InvertThrusterRotation = false;

            Manip = new SolviVia.Manipulator();

            // Passing false skips instrument loading here, because the LYYN instruments are loaded
            // after CockpitDisplayManager.Initialize further down.
            LyynInit(false);

            Trace.WriteLine("CommsManager Init");
            // A new CommsManager is created on each Start and published through the static
            // commManager property.
            commManager = new CommsManager();

            Trace.WriteLine("CommsManager Attach ROV");
            commManager.AttachDevice(ROV);

            Trace.WriteLine("CommsManager Attach Manip");
            commManager.AttachDevice(Manip);

            Trace.WriteLine("CommsManager Attach additional devices");
            Trace.WriteLine("CommsManager Attach interface adapter devices");
            // For each adapter: smart tether adapters get the ROV reference, overlay sources are
            // remembered for the UI tick, and then the adapter is opened and attached to comms.
            foreach (Protocol_PRO4_InterfaceAdapter external in ExternalApplicationDevices)
            {

                // check if object is of interface adapter type.
                if (typeof(SolviVia.Communication.InterfaceAdapter_KCF_SmartTether).IsAssignableFrom(external.GetType()))
                {
                    ((SolviVia.Communication.InterfaceAdapter_KCF_SmartTether)external).ROV = ROV;
                }

                if (typeof(IOverlayStringSource).IsAssignableFrom(external.GetType()))
                {
                    ExternalOverlayData.Add((IOverlayStringSource)external);
                }

                external.Open();
                commManager.AttachDevice(external);
            }

            // allow auto detect to detect things like rexstar accessories.
            AutoDetect.AutoDetectId.Add((byte)1);

            // Accessory modules are attached after the auto-detect ID is registered above.
            Trace.WriteLine("CommsManager Attach accessory devices");
            foreach (SolviVia.PAM_AccessoryModule pam in AccessoryDevices)
            {
                commManager.AttachDevice(pam);
            }

            // how display is viewed.
            // once establish you cannot re-establish at a later time even controls are fluid.
            Trace.WriteLine("CockpitDisplayManager Init");
            CockpitDisplayManager.Initialize(ConfigurationData.VideoDisplayPostion, ConfigurationData.VideoDisplayParameters, ConfigurationData.VideoOverlayParameters, ConfigurationData.DoNotCaptureVideo);

            CockpitDisplayManager.ROV = ROV;
            // Instruments are loaded per device under a key string; LyynHawk is passed even if
            // LyynInit left it null.
            CockpitDisplayManager.LoadInstruments(ROV, "ROV1");
            CockpitDisplayManager.LoadInstruments(Manip, "MANIP1");
            CockpitDisplayManager.LoadInstruments(LyynHawk, "LYYN");
            CockpitDisplayManager.LoadInstruments("GENERIC", "INDEPENDENT");
            foreach (PAM_AccessoryModule pam in AccessoryDevices)
            {
                CockpitDisplayManager.LoadInstruments(pam, "ACCESSORY." + pam.DeviceName);
            }

            // With showWindow true, a modal dialog appears when the primary USB devices are
            // missing. ShowDialog blocks the rest of Start until the user closes it.
            CheckForKnownUSBDevices(true);

            // Stream inputs:
            InputDataStreams = ConfigurationData.InputDataStreams;
            // Failures are collected rather than aborting, so every stream gets an open attempt
            // before the user is told.
            List<Input_Data_Stream_Base> failedInputStreams = new List<Input_Data_Stream_Base>();
            foreach (Input_Data_Stream_Base input_stream in InputDataStreams.Values)
            {
                if (!input_stream.Open())
                {
                    Trace.WriteLine("Could NOT open INPUT stream: " + input_stream.PortName);
                    failedInputStreams.Add(input_stream);
                }
            }

            // Now Stream outputs
            OutputDataStreams = ConfigurationData.OutputDataStreams;
            List<Output_Data_Stream_Base> failedOutputStreams = new List<Output_Data_Stream_Base>();
            foreach (Output_Data_Stream_Base output_stream in OutputDataStreams.Values)
            {
                // After a successful open, only streams implementing IOutputDataStream_ROV receive
                // the ROV and are started by this loop.
                if (output_stream.Open())
                {
                    IOutputDataStream_ROV rov_output = output_stream as IOutputDataStream_ROV;
                    if (rov_output != null)
                    {
                        rov_output.SetROV(ROV);
                        output_stream.Start();
                    }
                }
                else
                {
                    Trace.WriteLine("Could NOT open OUTPUT stream: " + output_stream.PortName);
                    failedOutputStreams.Add(output_stream);
                }
            }

            // let the user know about streams that could not be opened.
            if (failedOutputStreams.Count > 0 && failedInputStreams.Count > 0)
            {
                ixriTo.Diagnostics.Help_CouldNotOpenInputStreams inputHelp = new ixriTo.Diagnostics.Help_CouldNotOpenInputStreams();
                inputHelp.AddStreams(failedInputStreams);
                ixriTo.Diagnostics.Help_CouldNotOpenOutputStreams outputHelp = new ixriTo.Diagnostics.Help_CouldNotOpenOutputStreams();
                outputHelp.AddStreams(failedOutputStreams);
                TabbedWindowContainer helpContainer = new TabbedWindowContainer();
                helpContainer.Add(new Window[] { inputHelp, outputHelp });
                helpContainer.Show();
            }
            else if (failedOutputStreams.Count > 0)
            {
                ixriTo.Diagnostics.Help_CouldNotOpenOutputStreams outputHelp = new ixriTo.Diagnostics.Help_CouldNotOpenOutputStreams();
                outputHelp.AddStreams(failedOutputStreams);
                outputHelp.Show();
            }
            else if (failedInputStreams.Count > 0)
            {
                ixriTo.Diagnostics.Help_CouldNotOpenInputStreams inputHelp = new ixriTo.Diagnostics.Help_CouldNotOpenInputStreams();
                inputHelp.AddStreams(failedInputStreams);
                inputHelp.Show();
            }

            CockpitDisplayManager.InputDataStreams = InputDataStreams;
            CockpitDisplayManager.OutputDataStreams = OutputDataStreams;
            // Runs only after ROV and InputDataStreams are both set, because LinkInputStreams
            // reads both static fields.
            LinkInputStreams();
            Trace.WriteLine("CommsManager Start");
            // Comms start only after every device has been attached above.
            commManager.Start("AUTO");

            // The joystick is started after ROV, Manip, LyynHawk and AccessoryDevices exist,
            // because the controller binding resolves methods on those objects. Overrides are
            // loaded after that so the new controller receives the list.
            Start_joysticks();
            LoadOverrides();

            // Registers the shutdown path that saves the configuration and stops devices.
            Application.Current.Exit += new ExitEventHandler(Current_Exit);

            // The timer starts last, because each tick reads overrides, launchpadPanel and ROV.
            StartUILoop_Timer(UI_UpdateRate);

            Trace.Unindent();
            Trace.WriteLine("CockPit Start Done.");
        }

        /// <summary>
        /// Stops any running LyynHawk, then restarts it from the configured port. With "auto",
        /// every enumerated port whose friendly name contains LyynHawk.FriendlyCommName is used:
        /// the single instance is created once, then given each matching port in turn and started,
        /// so with two matches it ends on the second. A null port setting starts nothing.
        /// </summary>
        void LyynInit(bool initInstrument)
        {
            if (LyynHawk != null) LyynHawk.Stop();

            if (ConfigurationData.LyynHawkPortName != null)
            {
                if (ConfigurationData.LyynHawkPortName.SimpleName == "auto")
                {
                    List<CommPortName> portNames = CommPort.EnumeratePorts(false);
                    foreach (CommPortName portName in portNames)
                    {
                        if (portName.FriendlyName.Contains(SolviVia.LyynHawk.FriendlyCommName))
                        {
                            if (LyynHawk == null) LyynHawk = new LyynHawk();
                            LyynHawk.PortName = portName;
                            LyynHawk.Start();
                        }
                    }
                }
                else
                {
                    if (LyynHawk == null) LyynHawk = new LyynHawk();
                    LyynHawk.PortName = ConfigurationData.LyynHawkPortName;
                    LyynHawk.Start();
                }
            }

            // Used on the USB connect path: the LYYN instruments are loaded only if the display
            // manager does not already hold them.
            if (initInstrument && !CockpitDisplayManager.CheckInstrumentExists(LyynHawk))
                CockpitDisplayManager.LoadInstruments(LyynHawk, "LYYN");
        }

        void LyynStop()
        {
            if (LyynHawk != null) LyynHawk.Stop();
        }

        /// <summary>
        /// Enumerates controllers on every call and builds a new Joystick for the first one. It
        /// loads its mapping, gives it the current overrides list and activates it on the launch
        /// bar. A null result only logs. An empty array makes controllers[0] throw, which the catch
        /// below logs just like any other setup failure.
        /// </summary>
        void Start_joysticks()
        {
            Trace.WriteLine("GameController Init");
            string[] controllers = Joystick.EnumerateControllers();  // always attempt to enumerate new controllers.
            Trace.WriteLine("GameController Enumerate OK");

            if (controllers != null)
            {
                try
                {
                    // The old controller is deactivated before the reference is replaced, because
                    // after the assignment nothing else refers to it.
                    if (HandController != null) HandController.Deactivate();  // important.
                    HandController = new SolviVia.UI.Joystick(controllers[0]);
                    // A controller replaced after a USB event keeps the loaded overrides (null
                    // until LoadOverrides has run at start).
                    HandController.overrides = overrides;
                    Trace.WriteLine("GameController create Handcontroller Object OK");
                    // Loads the mapping file chosen from the device name, or builds the hardcoded
                    // default mapping if that file is missing.
                    SetController(HandController);
                    Trace.WriteLine("GameController Attach to objects OK");
                    HandController.Activate(launchBar);
                    Trace.WriteLine("GameController Activate OK");
                }
                catch (Exception exc)
                {
                    Trace.WriteLine("GameController Init FAIL: " + exc.Message);
                }
            }
            else
            {
                Trace.WriteLine("No joystick controller devices detected");
            }

            Trace.WriteLine("GameController Init Done");
        }

        /// <summary>
        /// Save the current controller configuration with the specified file name.
        /// </summary>
        /// <param name="_HandController"></param>
        /// <param name="filename"></param>
        public void SaveController(Joystick _HandController, string filename)
        {
            // The file name is passed unchanged to the joystick's own save routine.
            _HandController.ControllerAction_Save(filename);
        }

        /// <summary>
        /// Save the current controller configuration to the standard default controller file name.
        /// </summary>
        /// <param name="_HandController"></param>
        public void SaveController(Joystick _HandController)
        {
            // The fallback in SetController saves here. A controller that looked for a
            // name-specific file and missed therefore writes its default mapping to default.con,
            // not to the file it was searching for.
            string controllerName = SolviVia.UI.Controller_DefinitionFile.StandardDirectory + "default.con";
            SaveController(_HandController, controllerName);
        }

        /// <summary>
        /// Set the controller mapping to a default configuration; are dependant on the 
        /// controller implementation (like SolviVia or Logitech controllers).
        /// </summary>
        /// <param name="_ROV"></param>
        /// <param name="_HandController"></param>
        public void SetControllerDefaultMapping(SolviVia.ROV _ROV, Joystick _HandController)
        {

            // Only names containing Logitech or SolviVia get hardcoded actions. Any other
            // controller gets no default mapping.
            if (_HandController.DeviceName.Contains("Logitech"))
            {
                #region LOGITECH_CONTROLLER

                // Max Lights  (Dim)
                _HandController.ControllerAction_Add("Lights Dim", new Controller_Action((int)MonitorableJoystickState.VK1,
                                                                                             new Controller_Mapping_Exponential(-1, 0, 0.1),
                                                                                             (Action<double>)_ROV.mainLights.Control_Add,
                                                                                             "ROV.mainLights.Control_Add"));

                // Max Lights  (Bright)
                _HandController.ControllerAction_Add("Lights Bright", new Controller_Action((int)MonitorableJoystickState.VK3,
                                                                                             new Controller_Mapping_Exponential(1, 0, 0.1),
                                                                                             (Action<double>)_ROV.mainLights.Control_Add,
                                                                                             "ROV.mainLights.Control_Add"));

                // Tilt UP
                _HandController.ControllerAction_Add("Tilt Up", new Controller_Action((int)MonitorableJoystickState.VK5,
                                                                                             new Controller_Mapping_Exponential(5, 0, 0.1),
                                                                                             (Action<double>)_ROV.mainCamera.Control_Tilt_Add,
                                                                                             "ROV.mainCamera.Control_Tilt_Add"));

                // Tilt DOWN
                _HandController.ControllerAction_Add("Tilt Down", new Controller_Action((int)MonitorableJoystickState.VK2,
                                                                                             new Controller_Mapping_Exponential(-5, 0, 0.1),
                                                                                             (Action<double>)_ROV.mainCamera.Control_Tilt_Add,
                                                                                             "ROV.mainCamera.Control_Tilt_Add"));

                // Focus IN 
                _HandController.ControllerAction_Add("Focus In", new Controller_Action((int)MonitorableJoystickState.VK0,
                                                                                             new Controller_Mapping_Exponential(-1, 0, 0.1),
                                                                                             (Action<double>)_ROV.mainCamera.Control_Focus_Add,
                                                                                             "ROV.mainCamera.Control_Focus_Add"));

                // Focus OUT
                _HandController.ControllerAction_Add("Focus Out", new Controller_Action((int)MonitorableJoystickState.VK4,
                                                                                             new Controller_Mapping_Exponential(1, 0, 0.1),
                                                                                             (Action<double>)_ROV.mainCamera.Control_Focus_Add,
                                                                                             "ROV.mainCamera.Control_Focus_Add"));

                // depth thruster power
                _HandController.ControllerAction_Add("Vertical Thruster", new Controller_Action((int)MonitorableJoystickState.HandleY,
                                                                                             new Controller_Mapping_Exponential(1, 5, 0.1),
                                                                                             (Action<double>)_ROV.Control_VerticalThruster,
                                                                                             "ROV.Control_VerticalThruster"));

                // In the first branch, this two-axis entry feeds HandleRX and HandleRY through
                // separate mappings into Control_HorizontalThrusters. The two mappings differ only
                // in the sign of the first argument. In every entry, the string argument such as
                // "ROV.Control_HorizontalThrusters" is the path SetController parses when
                // rebinding from a saved file. In the second branch, VK0, VK2, VK6 and VK7 each
                // appear in two differently named entries.
                _HandController.ControllerAction_Add("Horizontal Thrusters", new Controller_Action((int)MonitorableJoystickState.HandleRX,
                                                                                             (int)MonitorableJoystickState.HandleRY,
                                                                                             new Controller_Mapping_Exponential(-1.3, 2, 0.1),
                                                                                             new Controller_Mapping_Exponential(1.3, 2, 0.1),
                                                                                             (Action<double, double>)_ROV.Control_HorizontalThrusters,
                                                                                             "ROV.Control_HorizontalThrusters"));
                #endregion
            }
            else if (_HandController.DeviceName.Contains("SolviVia"))
            {
                #region VR_CONTROLLER 

                // thruster power horziontal.  handlerx is aliased to twist momemt joystick twist about z axis.
                _HandController.ControllerAction_Add("Horizontal Thrusters", new Controller_Action((int)MonitorableJoystickState.HandleRX,
                                                                                             (int)MonitorableJoystickState.HandleRY,
                                                                                             new Controller_Mapping_Exponential(1, 1, 0.025),
                                                                                             new Controller_Mapping_Exponential(1, 1, 0.025),
                                                                                             (Action<double, double>)_ROV.Control_HorizontalThrusters,
                                                                                             "ROV.Control_HorizontalThrusters"));

                // depth thruster power
                _HandController.ControllerAction_Add("Vertical Thruster", new Controller_Action((int)MonitorableJoystickState.HandleY,
                                                                                             new Controller_Mapping_Exponential(-1, 1, 0.025),
                                                                                             (Action<double>)_ROV.Control_VerticalThruster,
                                                                                             "ROV.Control_VerticalThruster"));

                // Max Lights Dim
                _HandController.ControllerAction_Add("Lights Dim", new Controller_Action((int)MonitorableJoystickState.VK1,
                                                                                             new Controller_Mapping_Exponential(-1, 0, 0.1),
                                                                                             (Action<double>)_ROV.mainLights.Control_Add,
                                                                                             "ROV.mainLights.Control_Add"));


                // Max Lights Bright
                _HandController.ControllerAction_Add("Lights Bright", new Controller_Action((int)MonitorableJoystickState.VK0,
                                                                                             new Controller_Mapping_Exponential(1, 0, 0.1),
                                                                                             (Action<double>)_ROV.mainLights.Control_Add,
                                                                                             "ROV.mainLights.Control_Add"));

                // Tilt UP
                _HandController.ControllerAction_Add("Tilt Up", new Controller_Action((int)MonitorableJoystickState.VK5,
                                                                                             new Controller_Mapping_Exponential(5, 0, 0.1),
                                                                                             (Action<double>)_ROV.mainCamera.Control_Tilt_Add,
                                                                                             "ROV.mainCamera.Control_Tilt_Add"));

                // Tilt DOWN
                _HandController.ControllerAction_Add("Tilt Down", new Controller_Action((int)MonitorableJoystickState.VK6,
                                                                                             new Controller_Mapping_Exponential(-5, 0, 0.1),
                                                                                             (Action<double>)_ROV.mainCamera.Control_Tilt_Add,
                                                                                             "ROV.mainCamera.Control_Tilt_Add"));

                // Focus IN 
                _HandController.ControllerAction_Add("Focus In", new Controller_Action((int)MonitorableJoystickState.VK7,
                                                                                             new Controller_Mapping_Exponential(-1, 0, 0.1),
                                                                                             (Action<double>)_ROV.mainCamera.Control_Focus_Add,
                                                                                             "ROV.mainCamera.Control_Focus_Add"));

                // Focus OUT
                _HandController.ControllerAction_Add("Focus Out", new Controller_Action((int)MonitorableJoystickState.VK2,
                                                                                             new Controller_Mapping_Exponential(1, 0, 0.1),
                                                                                             (Action<double>)_ROV.mainCamera.Control_Focus_Add,
                                                                                             "ROV.mainCamera.Control_Focus_Add"));

                // Data snapshot
                _HandController.ControllerAction_Add("Data Snapshot", new Controller_Action((int)SolviVia.MonitorableJoystickState.VK0, // Snapshot (picture) on Button 1
                                                                                                new Controller_Mapping_Identity(),
                                                                                                (Action<double>)DataRecording_Snapshot,
                                                                                                "Cockpit.DataRecording_Snapshot"));

                // Data Recording
                _HandController.ControllerAction_Add("Data Recording", new Controller_Action((int)SolviVia.MonitorableJoystickState.VK4, // Recording (Video) on trigger.
                                                                                                new Controller_Mapping_Identity(),
                                                                                                (Action<double>)DataRecording_Continuous,
                                                                                                "Cockpit.DataRecording_Continuous"));

                // Switch camera
                _HandController.ControllerAction_Add("Switch Camera", new Controller_Action((int)SolviVia.MonitorableJoystickState.VK2,
                                                                                                new Controller_Mapping_Identity(),
                                                                                                (Action<double>)_ROV.Control_SwitchCamera,
                                                                                                "ROV.Control_SwitchCamera"));
                // Manipulator Open
                _HandController.ControllerAction_Add("Manipulator Open", new Controller_Action((int)SolviVia.MonitorableJoystickState.VK6,
                                                                                                new Controller_Mapping_Identity(),
                                                                                                (Action<double>)Manip.Control_Open,
                                                                                                "Manipulator.Control_Open"));

                // Manipulator Close
                _HandController.ControllerAction_Add("Manipulator Close", new Controller_Action((int)SolviVia.MonitorableJoystickState.VK7,
                                                                                                new Controller_Mapping_Identity(),
                                                                                                (Action<double>)Manip.Control_Close,
                                                                                                "Manipulator.Control_Close"));

                #endregion
            }

        }

        /// <summary>
        /// Edge detector for the snapshot button. In Wait, a positive duration takes one snapshot
        /// and moves to Trigger, and Trigger ignores input until the duration returns to 0.
        /// Durations 0, 0.1, 0.3, 0.5, 0 give one snapshot at 0.1 and re-arm at the final 0.
        /// Negative values neither trigger nor re-arm.
        /// </summary>
        private void DataRecording_Snapshot(double btn_duration)
        {
            switch (dataRecordingSnapState)
            {
                case DataRecordingSnapState.Wait:
                    if (btn_duration > 0)
                    {
                        // Only start trigger if have a signal.
                        dataRecordingSnapState = DataRecordingSnapState.Trigger;
                        DataRecording_SnapShot();
                    }
                    break;
                case DataRecordingSnapState.Trigger:
                    if (btn_duration == 0)
                    {
                        // Button released, wait for the next press.
                        dataRecordingSnapState = DataRecordingSnapState.Wait;
                    }
                    break;
            }
        }

        /// <summary>
        /// Wait means armed for the next press; Trigger means a snapshot was taken and the button
        /// is still held.
        /// </summary>
        enum DataRecordingSnapState { Wait = 0, Trigger }

        /// <summary>
        /// Imagery folder under the user's Personal folder. It is created on any read where it is
        /// missing, and the trailing backslash lets callers append a file name directly.
        /// </summary>
        public static string DirectoryPathDataImagery
        {
            get
            {
                string directory_base = System.Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                string directory_path = directory_base + @"\SolviVia\Imagery\";
                if (!Directory.Exists(directory_path)) Directory.CreateDirectory(directory_path);
                return directory_path;
            }
        }

        private void UpdateDataRecordingIndicator()
        {
            // Example: SnapCount 3, RecordingCount 2, recording on and a 52,428,800-byte file. The
            // shift by 20 gives 50, so the title reads "Video Display Snapshot: 3 Recording: 2 ON:
            // 50 MB". The shift truncates, so 1.5 MB shows as 1.
            string str = "Video Display Snapshot: " + SnapCount + " Recording: " + RecordingCount;

            if (DataRecording_On)
            {
                str += " ON";
                // If the recording file does not exist yet or cannot be read, the exception is
                // swallowed and the title simply omits the size.
                try
                {
                    FileInfo fi = new FileInfo(CockpitDisplayManager.MainVideoDisplay.CurrentRecordingName);
                    str += ": " + (fi.Length >> 20).ToString() + " MB";
                }
                catch { }
            }

            CockpitDisplayManager.SetVideoDisplayWindowTitle(str);
        }

        private void DataRecording_SnapShot()
        {
            string folder = DirectoryPathDataImagery;
            // The name has one-second resolution, so two snapshots within the same second produce
            // the same file name.
            string filename = folder + System.DateTime.Now.ToString("MM_dd_yy_HH_mm_ss") + ".jpg";

            // Currently configured for JPEG, may need ability to select file type or force it to be consistant with video type (jpeg vs bmp)
            CockpitDisplayManager.VideoRecording_SnapShot(filename);
            SnapCount++;  // counting individual times here, vs actual images.
            // Queued to the application dispatcher so the window title is changed on the UI
            // thread, whatever thread the controller callback runs on.
            Application.Current.Dispatcher.BeginInvoke(new Action(UpdateDataRecordingIndicator));
        }

        /// <summary>
        /// Starts or stops video recording. On start, the file extension follows the display's
        /// current encoder and the file goes to the imagery folder with a timestamp name.
        /// </summary>
        private void DataRecording_Continous(bool On)
        {
            if (On == true)
            {
                // Stays .wmv when the encoder matches none of the three cases below.
                string extension = ".wmv";
                switch (CockpitDisplayManager.MainVideoDisplay.CurrentEncoder)
                {
                    case VideoDisplay.EncoderType.AVI: extension = ".avi"; break;
                    case VideoDisplay.EncoderType.MP4: extension = ".mp4"; break;
                    case VideoDisplay.EncoderType.WMV: extension = ".wmv"; break;
                }

                string folder = DirectoryPathDataImagery;
                string filename = folder + System.DateTime.Now.ToString("MM_dd_yy_HH_mm_ss") + extension;

                // A start that fails leaves recording off, so the next press starts again.
                DataRecording_On = CockpitDisplayManager.VideoRecording_Start(filename);

                // Counts start attempts, including ones where VideoRecording_Start returned false.
                RecordingCount++;
                Application.Current.Dispatcher.BeginInvoke(new Action(UpdateDataRecordingIndicator));
            }
            else
            {
                // DataRecording_On is already false here, because the caller flipped it before
                // calling.
                CockpitDisplayManager.VideoRecording_Stop();
                Application.Current.Dispatcher.BeginInvoke(new Action(UpdateDataRecordingIndicator));
            }
        }

        /// <summary>
        /// Edge-detecting toggle for the record button. A press in Wait flips DataRecording_On and
        /// starts or stops recording, and Toggle waits for a 0 before re-arming. Press, release,
        /// press gives start then stop. If the start failed, the flag is false again, so the next
        /// press retries the start.
        /// </summary>
        private void DataRecording_Continuous(double btn_duration)
        {
            switch (dataRecordingContinuousState)
            {
                case DataRecordingContinuousState.Wait:
                    if (btn_duration > 0)
                    {
                        dataRecordingContinuousState = DataRecordingContinuousState.Toggle;
                        DataRecording_On = !DataRecording_On;
                        DataRecording_Continous(DataRecording_On);
                    }
                    break;
                case DataRecordingContinuousState.Toggle:
                    if (btn_duration == 0)
                    {
                        dataRecordingContinuousState = DataRecordingContinuousState.Wait;
                    }
                    break;
            }
        }

        /// <summary>
        /// Wait means armed for the next press; Toggle means the state was flipped and the button
        /// is still held.
        /// </summary>
        enum DataRecordingContinuousState { Wait = 0, Toggle }

        /// <summary>
        /// Set the controller by loading it from a specified filename.
        /// </summary>
        /// <param name="filename"></param>
        public void SetController(SolviVia.ROV _ROV, SolviVia.Manipulator _Manip, SolviVia.LyynHawk _Lyyn, List<SolviVia.PAM_AccessoryModule> devices, Joystick _HandController, string filename)
        {
            // A missing or unreadable definition file makes the method build the hardcoded
            // mapping, save it as default.con and return without reading any entries.
            Controller_DefinitionFile controller = new Controller_DefinitionFile();
            if (!controller.Load(filename))
            {
                Trace.WriteLine("Controller Configuration not found:  " + filename);

                SetControllerDefaultMapping(_ROV, _HandController);
                SaveController(_HandController);

                return;
            }

            // Each entry is rebound by reflection. The method path is split on dots: the first
            // segment picks a root object, the middle segments are followed as public fields, and
            // the last is the method name. For example, "ROV.mainCamera.Control_Tilt_Add" starts
            // at _ROV, reads field mainCamera and binds Control_Tilt_Add.
            foreach (string key in controller.controllerConfig.Keys)
            {

                Controller_Action action = controller.controllerConfig[key];

                // Type.GetType returns null for a name it cannot resolve. CreateDelegate then
                // throws inside the try below, and the entry is logged and skipped.
                Type deletageType = Type.GetType(action.UpdateFunctionDelegateType);


                string[] arr = action.UpdateFunctionCompleteMethodName.Split(new char[] { '.' });
                string methodName = arr[arr.Length - 1];

                try
                {
                    object obj = null;
                    // The root is chosen in three separate steps: the first chain handles ROV,
                    // Manipulator and ExternalPowerControl; the PAM_AccessoryModule check is
                    // independent; and a second chain handles ExternalThruster, LyynHawk and
                    // Cockpit. An unknown root leaves obj null, which fails in the field walk or
                    // in CreateDelegate and is caught.
                    if (arr[0] == "ROV")
                    {
                        obj = _ROV;
                    }
                    else if (arr[0] == "Manipulator")
                    {
                        obj = _Manip;
                    }
                    else if (arr[0] == "ExternalPowerControl" && devices != null && devices.Count > 0)
                    {
                        // The scan does not stop at a match, so with several ExternalPowerControl
                        // devices the last one in the list is bound.
                        for (int i = 0; i < devices.Count; i++)
                        {
                            if (devices[i].GetType() == typeof(SolviVia.ExternalPowerControl))
                            {
                                obj = devices[i];
                            }
                        }
                    }

                    if (arr[0] == "PAM_AccessoryModule" && devices != null && devices.Count > 0)
                    {
                        // Takes the first accessory in list order, whatever its type. The order is
                        // configuration devices first, then accessory folder files.
                        obj = devices[0];   // currently setup for one accessory active at same time.  But some day, we could have more than one.
                    }

                    if (arr[0] == "ExternalThruster")
                    {
                        if (devices != null && devices.Count > 0)
                        {
                            for (int i = 0; i < devices.Count; i++)
                            {
                                // Exact type match, so subclasses of ExternalThruster are not
                                // selected; as above, the last match wins.
                                if (devices[i].GetType() == typeof(SolviVia.ExternalThruster))
                                {
                                    obj = devices[i];
                                }
                            }
                        }
                    }   
                    else if (arr[0] == "LyynHawk")
                    {
                        obj = _Lyyn;
                    }
                    else if (arr[0] == "Cockpit")
                    {
                        obj = this;
                    }


                    for (int i = 1; i < arr.Length - 1; i++)
                    {
                        // GetField without binding flags finds public fields only. A missing name
                        // returns null, and the following GetValue throws, which the catch
                        // handles.
                        obj = obj.GetType().GetField(arr[i]).GetValue(obj);
                    }

                    // The last path segment must name a method on the resolved object whose
                    // signature fits the delegate type read from the file.
                    Delegate delegateObj = Delegate.CreateDelegate(deletageType, obj, methodName);
                    action.SetDelegate(delegateObj, action.UpdateFunctionCompleteMethodName);

                    // Added under the entry's key from the file, so file keys become the action
                    // names.
                    _HandController.ControllerAction_Add(key, action);
                }
                catch (Exception )
                {
                    // Only this entry is dropped; the loop continues with the remaining keys.
                    Trace.WriteLine("Controller Could not attach to method:  " + action.UpdateFunctionCompleteMethodName);
                }

            }
            Trace.WriteLine("Controller Configuration loaded.");
        }

        /// <summary>
        /// Try to find a handcontroller configuration appropriate for this type of controller (like SolviVia type, Logitech Dual Action, PS3, etc),
        /// and if it can't be found, default to either a previously saved configuration or to a hardcoded default configuration for this ROV.
        /// </summary>
        /// <param name="_HandController"></param>
        public void SetController(Joystick _HandController)
        {
            // The device-name substrings are checked in the order written; the first match picks
            // its .con file, and a name matching none uses default.con. A device name containing
            // both the first and second strings gets the first file.
            string controllerName = SolviVia.UI.Controller_DefinitionFile.StandardDirectory;

            if (_HandController.DeviceName.Contains("Logitech"))
            {
                controllerName = controllerName + "default_Logitech.con";

            }
            else if (_HandController.DeviceName.Contains("SolviVia"))
            {
                controllerName = controllerName + "default_SolviVia.con";
            }
            else if (_HandController.DeviceName.Contains("Cyborg X"))
            {
                controllerName = controllerName + "default_CyborgX.con";
            }
            else
            {
                controllerName = controllerName + "default.con";
            }

            SetController(ROV, Manip, LyynHawk, AccessoryDevices, _HandController, controllerName);
        }

        void Help()
        {
            // Opens the configured help file name as an HTML document in the browser.
            SolviVia.UI.Help.HTMLDocument hd = new SolviVia.UI.Help.HTMLDocument(ConfigurationData.HelpFileName);
            hd.ShowInBrowser();
        }

        /// <summary>
        /// Gate that lets Control_Help open help only once per button press.
        /// </summary>
        bool OkToPopHelp = true;
        void Control_Help(double btnDuration)
        {
            // A zero duration re-arms the gate; a positive duration while armed opens help and
            // disarms until release. Negative durations do neither.
            if (btnDuration == 0)
            {
                OkToPopHelp = true;
            }
            else if (btnDuration > 0 && OkToPopHelp)
            {
                OkToPopHelp = false;
                Help();
            }
        }

        private void StartUILoop_Timer(int milliseconds)
        {
            UILoopTimer = new DispatcherTimer();
            // TimeSpan(0,0,0,0,ms) is a milliseconds-only interval, so 60 gives a 60 ms tick.
            UILoopTimer.Interval = new TimeSpan(0, 0, 0, 0, milliseconds);
            UILoopTimer.Tick += new EventHandler(UILoopTimer_Tick);
            UILoopTimer.Start();
        }

        private void UILoopTimer_Tick(object sender, EventArgs e)
        {
            // Overlay strings are joined in the order the sources were added in Start, with no
            // separator between them.
            string str = "";
            // collect extra overlay data each external device has.
            foreach (IOverlayStringSource overlay in ExternalOverlayData)
            {
                str += overlay.OutputString;
            }

            CockpitDisplayManager.extraOverlayString = str;

            CockpitDisplayManager.UpdateDisplay();

            // TimeSpan.Seconds is only the seconds component. With 60 ms ticks it first exceeds 5
            // once six whole seconds have passed, so the title refreshes about every six seconds.
            if ((DateTime.Now - lastVideoCapStatusUpdate).Seconds > 5)
            {
                UpdateDataRecordingIndicator();
                lastVideoCapStatusUpdate = System.DateTime.Now;
            }

            // overrides
            foreach (IOverrideBase obj in overrides)
            {
                // Each override implementing IOverride_ref<UnitSystem> may change the output unit
                // system on every tick. Several such overrides run in list order, each seeing the
                // previous one's result.
                IOverride_ref<PhysicalUnits.UnitSystem> p = obj as IOverride_ref<PhysicalUnits.UnitSystem>;
                if (p != null)
                {
                    PhysicalUnits.UnitSystem units = PhysicalUnits.SystemForOutput;
                    p.Control(ref units);
                    PhysicalUnits.SystemForOutput = units;
                }
            }

            // Overrides that can display messages have them shown while IsOn is true and hidden
            // otherwise, re-evaluated on every tick.
            foreach (IOverrideBase obj in overrides)
            {
                IMessageDisplay p = obj as IMessageDisplay;
                if (p != null)
                {
                    if (obj.IsOn) p.ShowMessageDisplay(null);
                    else p.HideMessageDisplay();
                }
            }

            // The ship hull toggle is usable only while the ROV reports a connection.
            if (ROV.IsConnected)
            {
                launchpadPanel.ShipHullMode.IsEnabled = true;
            }
            else
            {
                launchpadPanel.ShipHullMode.IsEnabled = false;
            }

            last = DateTime.Now;  // computer clock time.
        }

        void Current_Exit(object sender, System.Windows.ExitEventArgs e)
        {
            Trace.WriteLine("CockPit stopping UI Loop timer");
            // The timer is stopped first so that no further tick touches the display, overrides or
            // ROV while they are being stopped below.
            UILoopTimer.Stop();

            Trace.WriteLine("CockPit Saving config file.");
            // Settings are captured before comms and devices stop, so the current state is written
            // out. The save always goes to ixriTo.config, even if the factory copy was loaded.
            ConfigurationData.VideoOverlayParameters = CockpitDisplayManager.MainVideoDisplay.overlayParameters;
            ConfigurationData.VideoDisplayParameters = CockpitDisplayManager.MainVideoDisplay.videoParameters;
            ConfigurationData.UseMetricForDisplay = PhysicalUnits.SystemForOutput == PhysicalUnits.UnitSystem.SI;
            ConfigurationData.VideoDisplayPostion = CockpitDisplayManager.VideoDisplayPosition;
            ConfigurationData.MagneticDeclination = ROV.navigation.MagneticDeclination;

            // A configuration that came without DepthConfig gets one here, so the ROV's depth
            // settings are saved on every exit.
            if (ConfigurationData.DepthConfig == null) ConfigurationData.DepthConfig = new CockpitConfigData.DepthConfigurationData();
            ConfigurationData.DepthConfig.Commit(ROV);

            var c = new ConfigurationFile<CockpitConfigData>();
            // Written before comms, overrides and devices are stopped.
            c.SaveFile("ixriTo.config", ConfigurationData, CockpitConfigData.AdditionalTypes);

            Trace.WriteLine("CockPit Exiting.");
            Trace.Indent();
            Trace.WriteLine("CommManager Stopping.");

            LyynStop();

            // Every output stream in the dictionary is stopped, whether or not it was started.
            foreach (Output_Data_Stream_Base output in OutputDataStreams.Values)
            {
                output.Stop();
            }

            Trace.WriteLine("Overrides Stopping.");
            // The loop variable is typed IOverride<ROV>. Every entry in the list passed that type
            // check in LoadOverrides, so the implicit cast holds.
            foreach (IOverride<SolviVia.ROV> ov in overrides)
            {
                ov.End();
            }
            Trace.WriteLine("Overrides Stopped.");

            // Comms stop after the output streams and overrides have ended.
            commManager.Stop();

            Trace.WriteLine("HandController Stopping.");
            if (HandController != null)
            {
                HandController.Deactivate();
            }

            Trace.WriteLine("USBDeviceDetect Stopping.");
            USBDeviceDetect.Stop();

            Trace.WriteLine("Exiting known applications.");
            // Last step: closes any external applications the manager knows about.
            ExternalApplicationManager.ExitKnownApplications();

            Trace.WriteLine("CockPit Exiting Done.");

            Trace.Unindent();
        }

        /// <summary>
        /// Give the user option to try ship hull mode.  This safe guards the software from bad things happening, especially while the ROV
        /// is in the water.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ShipHullMode_Click(object sender, RoutedEventArgs e)
        {
            // Flips the mode. Entering saves the four gains and the thruster[2] limit, then forces
            // gains 1, 1, 1, 0.7 and a limit of 1. Leaving restores the saved values. For example,
            // gains 0.8, 0.9, 1, 1 become 1, 1, 1, 0.7 while active and return to 0.8, 0.9, 1, 1
            // afterwards.
            ShipHullMode = !ShipHullMode;

            if (ShipHullMode)
            {
                launchpadPanel.ShipHullModeIndicator.Background = Brushes.Chartreuse;
                launchpadPanel.ShipHullModeIndicator.Visibility = Visibility.Visible;

                PreviousGains[0] = ROV.controlGains.Yaw;
                PreviousGains[1] = ROV.controlGains.Surge;
                PreviousGains[2] = ROV.controlGains.Up;
                PreviousGains[3] = ROV.controlGains.Down;
                // The restore below passes PreviousGains in SetDirect's Yaw, Surge, Up, Down order.
                ROV.controlGains.SetDirect(1, 1, 1, 0.7);  // limit to 70%, instead of 100% (default).
                
                // Only thruster[2] has its maximum limit saved and overridden by this mode.
                PreviousMaxLimit = ROV.thruster[2].Max_limit_set;
                ROV.thruster[2].Max_limit_set = 1;  // fix it to 100%.
            }
            else
            {
                launchpadPanel.ShipHullModeIndicator.Background = Brushes.Transparent;
                launchpadPanel.ShipHullModeIndicator.Visibility = Visibility.Hidden;
                // Restores the values captured on entry; a second exit without a new entry would
                // reapply the same saved values.
                ROV.controlGains.SetDirect(PreviousGains[0], PreviousGains[1], PreviousGains[2], PreviousGains[3]);
                ROV.thruster[2].Max_limit_set = PreviousMaxLimit;
            }
            
        }

        /// <summary>
        /// Whenever it is instructed, check to see if the device(s) that we need are present.
        /// </summary>
        /// <param name="showWindow"></param>
        private void CheckForKnownUSBDevices(bool showWindow)
        {
            bool foundComms = false;
            bool foundHandController = false;
            bool foundVideoCapture = false;

            bool foundVideo = CockpitDisplayManager.AnyVideoSignalDetected;   // only want to report aggregation of detected video over both endpoints.
            // Fills the three out flags with which primary USB devices were found and returns the
            // overall result.
            bool OK = ixriTo.Diagnostics.DiagnosticsManager.USB_diagnostics.PrimaryUSBDevicesOK(out foundComms, out foundHandController, out foundVideoCapture);

            if (showWindow)
            {
                // With showWindow true, the dialog appears only when the check fails. ShowDialog
                // is modal, so the caller waits until it is closed.
                if (!OK)
                {
                    Help_noUSB = new ixriTo.Diagnostics.Help_NoUSBDevices();
                    Help_noUSB.SetDeviceStatus(false, foundComms, foundHandController, foundVideoCapture, foundVideo);
                    Help_noUSB.ShowDialog();
                }
            }
            else
            {
                // suppress presence of window, if somewhere in the process it was opened.  This gives user ability
                // to keep it open until they are ready to close it.

                // but update the IsPresent in the window.
                if (Help_noUSB != null && Help_noUSB.IsVisible)
                {
                    // When called from a USB event, a dialog still open is updated in place rather
                    // than reopened. A dialog that has been closed reports IsVisible false and is
                    // left alone.
                    Help_noUSB.SetDeviceStatus(true, foundComms, foundHandController, foundVideoCapture, foundVideo);
                }
            }
        }

        /// <summary>
        /// Kept between calls so later USB events can update the same dialog while it is open.
        /// </summary>
        private ixriTo.Diagnostics.Help_NoUSBDevices Help_noUSB = null;

        /// <summary>
        /// Runs on the UI thread after a USB connect. It stops any recording, resets the video
        /// display, restarts LyynHawk (loading its instruments if missing) and rebuilds the
        /// joystick. Comms are stopped while the USB status is rechecked and then started again in
        /// AUTO mode.
        /// </summary>
        void USBDeviceDetect_DeviceConnected_Safe()
        {
            launchBar.ShowUSBEventNotificationIcon(true);
            System.Diagnostics.Trace.WriteLine("USB connect event detected");

            // apply any process that needs to handle the connection.
            CockpitDisplayManager.VideoRecording_Stop();
            CockpitDisplayManager.ResetVideoDisplay();

            LyynInit(true);

            Start_joysticks();

            // Stop and Start bracket the USB check, so comms restart with whatever devices are
            // present after the connect.
            commManager.Stop();
            CheckForKnownUSBDevices(false);
            commManager.Start("AUTO");
        }

        void USBDeviceDetect_DeviceDisconnected_Safe()
        {
            // A disconnect only shows the launch bar notification icon and logs; no device is
            // restarted on this path.
            launchBar.ShowUSBEventNotificationIcon(true);
            System.Diagnostics.Trace.WriteLine("USB DISCONNECT event detected");
        }

        void USBDeviceDetect_DeviceDisconnected()
        {
            // The detector's event is turned into a dispatcher call, because the handler changes
            // WPF controls, which must be touched on the UI thread.
            Application.Current.Dispatcher.BeginInvoke(new Action(USBDeviceDetect_DeviceDisconnected_Safe));
        }

        void USBDeviceDetect_DeviceConnected()
        {
            // Queued onto the UI thread for the same reason; the connect handler changes controls
            // and restarts devices.
            Application.Current.Dispatcher.BeginInvoke(new Action(USBDeviceDetect_DeviceConnected_Safe));
        }

        void USBDeviceDetect_DeviceConnectedOrDisconnected()
        {
        }

    }
}
