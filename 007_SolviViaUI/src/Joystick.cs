using System;
using System.Collections.Generic;
using System.Linq;

using System.Windows;

using SlimDX;
using SlimDX.DirectInput;
using DX = SlimDX.DirectInput;

namespace SolviVia.UI
{
    /// <summary>
    /// Joystick
    ///     Allows for access to any DirectInput attached device.  However, the primary purpose is single joystick pilot use.
    ///     
    /// On creation, the source directx device and corresponding properties are linked.  As long as the device in use provides information
    /// in the following categories; axis, buttons, and pov, this acquisition layer provides functionality to access them.
    ///   
    /// Data is acquired automatically at 'updateInterval' rate.
    /// 
    /// </summary>
    public class Joystick : Controller_Input
    {
        /// <summary>
        /// Name of the joystick
        /// </summary>
        public string DeviceName { get; set; }

        /// <summary>
        /// The actions processed on every acquisition of the controller
        /// </summary>
        public ControllerDefinitionDictionary ControllerAction;

        /// <summary>
        /// joystick initialization uses a human readable name of the device, however in prefered cases a guid
        /// is stored upon first acquisition, and used ever afterwards as a connection.
        /// </summary>
        private void Init(string name)
        {
            // Guid.Empty means take the first attached device whose product name matches.
            Init(name, Guid.Empty);
        }

        /// <summary>
        /// joystickk initialization with the name and instance guid of the device.
        /// </summary>
        /// <param name="name">human readable name of the device</param>
        /// <param name="g">the guid stored from a previous acquisition of a device</param>
        private void Init(string name, Guid g)
        {
            SlimDX.DirectInput.DirectInput directInput = new SlimDX.DirectInput.DirectInput();

            Lock = new object();
            ControllerAction = new ControllerDefinitionDictionary();

            // enumerate the devices available to find the matching instance guid for this joystick if an invalid guid was passed in.
            foreach (DeviceInstance device in directInput.GetDevices(DeviceClass.GameControl, DeviceEnumerationFlags.AttachedOnly))
            {
                // g is only set while it is still empty, so the first matching device wins and a
                // guid passed in is never replaced.
                if (device.ProductName == name)
                {
                    if (g == Guid.Empty)
                        g = device.InstanceGuid;
                }
            }

            // Still empty here means no attached device matched the name.
            if (g != Guid.Empty)
            {
                controller = new SlimDX.DirectInput.Joystick(directInput, g);

                // set the scale for the joystick axis
                foreach (DeviceObjectInstance deviceObject in controller.GetObjects())
                {
                    // Every axis reports -32768..32768, so dividing by AXIS_NORMALIZE in GetAxis
                    // gives -1.0..1.0.
                    if ((deviceObject.ObjectType & ObjectDeviceType.Axis) != 0)
                        controller.GetObjectPropertiesById((int)deviceObject.ObjectType).SetRange(-32768, 32768);
                }
            }
            else
            {
                // Disposed before throwing, so a failed lookup does not leave the DirectInput
                // object open.
                directInput.Dispose();
                throw new InvalidOperationException("Could not access joystick: " + name);
            }

            directInput.Dispose();

            this.DeviceName = name;
        }

        /// <summary>
        /// Button is implemented to allow a typecast to a single button.
        /// </summary>
        public Controller_Button[] button;

        /// <summary>
        /// Must equal the upper bound passed to SetRange in Init.
        /// </summary>
        private double AXIS_NORMALIZE = 32768.0;
        /// <summary>
        /// Each hat is split into 8 directions 45 degrees apart, so each hat takes 8 entries in
        /// hat.
        /// </summary>
        public int MAX_POV_ANGLES = 8;
        /// <summary>
        /// Size of axis and the id offset where buttons start in Get. GetAxis fills exactly 32
        /// slots, so every Controller_Input_Enum index it uses must stay below this.
        /// </summary>
        public int MAX_AXIS = 32;

        public Controller_Button[] hat;

        public double[] axis;

        /// <summary>
        /// Maximum buttons for the device
        /// </summary>
        public int MAX_BUTTONS { get { return button.Length; } }

        /// <summary>
        /// constructor of a joystiick instance.  The joystick must not be initialized to perform input operations,
        /// by simply watching for input events.
        /// </summary>
        /// <param name="name">the human readable name of the device.  For example; Generic USB Joystick</param>
        public Joystick(string name)
        {
            Init(name);

            axis = new double[MAX_AXIS];

            // initialize button instances
            button = new Controller_Button[controller.Capabilities.ButtonCount];
            for (int i = 0; i < button.Length; i++)
            {
                button[i] = new Controller_Button();
            }

            // initialize hat instances
            hat = new Controller_Button[controller.Capabilities.PovCount * MAX_POV_ANGLES];
            for (int i = 0; i < hat.Length; i++)
            {
                hat[i] = new Controller_Button();
            }
        }

        /// <summary>
        /// Save to filename the current controller definitions, which defines how the controller should be processed.
        /// </summary>
        /// <param name="filename"></param>
        public void ControllerAction_Save(string filename)
        {
            Controller_DefinitionFile f = new Controller_DefinitionFile();
            f.SaveFile(filename,ControllerAction);
        }

        /// <summary>
        /// Add a new controller definition using the attributes of the Controller_Action class definition.
        /// 
        /// action instance
        /// </summary>
        public void ControllerAction_Add(Controller_Action action)
        {
            // The key is the action's UpdateFunctionFullName; use the named overload to register
            // under another key.
            ControllerAction.Add(action.UpdateFunctionFullName, action);
        }

        public void ControllerAction_Add(string name, Controller_Action action)
        {
            ControllerAction.Add(name, action);
        }


        public void ControllerAction_Remove(string actionName)
        {
            this.ControllerAction.Remove(actionName);
        }

        public void ControllerAction_Clear()
        {
            this.ControllerAction.Clear();
        }

        /// <summary>
        /// Auto acquisition of data started
        /// </summary>
        /// <param name="window">full screen window handle</param>
        /// <returns>true if auto acquisition of data activated properly</returns>
        public bool Activate(Window window)
        {
            // update every 20 milliseconds -- the values are not rendered faster than that
            return Activate(window, 20);
        }

        /// <summary>
        /// current state of joystick from acquisition routine.
        /// </summary>
        private JoystickState state;

        /// <summary>
        /// the current joystick device as a directx object
        /// </summary>
        private DX.Joystick controller = null;

        /// <summary>
        /// ties the axis state of the user interface
        /// </summary>
        private void GetAxis()
        {
            // Slots follow Controller_Input_Enum. Raw values are divided at the end, so X at 16384
            // becomes 0.5.
            axis[(int)Controller_Input_Enum.X] = state.X;
            axis[(int)Controller_Input_Enum.Y] = state.Y;
            axis[(int)Controller_Input_Enum.Z] = state.Z;
            axis[(int)Controller_Input_Enum.RX] = state.RotationX;
            axis[(int)Controller_Input_Enum.RY] = state.RotationY;
            axis[(int)Controller_Input_Enum.RZ] = state.RotationZ;
            // Only the first two sliders of each group are read.
            axis[(int)Controller_Input_Enum.S0] = state.GetSliders()[0];
            axis[(int)Controller_Input_Enum.S1] = state.GetSliders()[1];

            axis[(int)Controller_Input_Enum.VX] = state.VelocityX;
            axis[(int)Controller_Input_Enum.VY] = state.VelocityY;
            axis[(int)Controller_Input_Enum.VZ] = state.VelocityZ;
            axis[(int)Controller_Input_Enum.VRX] = state.AngularVelocityX;
            axis[(int)Controller_Input_Enum.VRY] = state.AngularVelocityY;
            axis[(int)Controller_Input_Enum.VRZ] = state.AngularVelocityZ;
            axis[(int)Controller_Input_Enum.VS0] = state.GetVelocitySliders()[0];
            axis[(int)Controller_Input_Enum.VS1] = state.GetVelocitySliders()[1];

            axis[(int)Controller_Input_Enum.AX] = state.AccelerationX;
            axis[(int)Controller_Input_Enum.AY] = state.AccelerationY;
            axis[(int)Controller_Input_Enum.AZ] = state.AccelerationZ;
            axis[(int)Controller_Input_Enum.ARX] = state.AngularAccelerationX;
            axis[(int)Controller_Input_Enum.ARY] = state.AngularAccelerationY;
            axis[(int)Controller_Input_Enum.ARZ] = state.AngularAccelerationZ;
            axis[(int)Controller_Input_Enum.AS0] = state.GetAccelerationSliders()[0];
            axis[(int)Controller_Input_Enum.AS1] = state.GetAccelerationSliders()[1];

            axis[(int)Controller_Input_Enum.FX] = state.ForceX;
            axis[(int)Controller_Input_Enum.FY] = state.ForceY;
            axis[(int)Controller_Input_Enum.FZ] = state.ForceZ;
            axis[(int)Controller_Input_Enum.FRX] = state.TorqueX;
            axis[(int)Controller_Input_Enum.FRY] = state.TorqueY;
            axis[(int)Controller_Input_Enum.FRZ] = state.TorqueZ;
            axis[(int)Controller_Input_Enum.FS0] = state.GetForceSliders()[0];
            axis[(int)Controller_Input_Enum.FS1] = state.GetForceSliders()[1];

            // scale the reutrn to -1.0 to 1.0
            for (int i = 0; i < MAX_AXIS; i++)
                if (axis[i] != 0)
                    axis[i] /= AXIS_NORMALIZE;
        }

        /// <summary>
        /// buttons processings, with up/down timers
        /// </summary>
        private void GetButtons()
        {
            // this only re-writes the internat buttons to 128, so it is slow but works.
            // in the future a routine should allow for acquisition of what we need
            bool[] temp = state.GetButtons();

            // transfer button state in the directx call to dsij button instancess (timer and pressed locked bool);
            for (int i = 0; i < button.Length; i++)
            {
                // temp holds the device's full button array; only the first button.Length entries,
                // as counted by Capabilities, are copied.
                button[i].Pressed = temp[i];
            }
        }

        /// <summary>
        /// pov for the joystick (POV switches)
        /// </summary>
        private void GetPOV()
        {
            // Values are in hundredths of a degree. Only exact multiples of the 45-degree step
            // press an entry. Any other reading, such as a centred hat, releases all eight.
            int[] arrPOV = state.GetPointOfViewControllers();

            for (int i = 0; i < hat.Length / MAX_POV_ANGLES; i++)
            {
                int target = arrPOV[i];
                // 36000 / 8 = 4500, so direction j matches j * 4500. A reading of 9000 presses
                // entry i * 8 + 2.
                int delta = 36000 / MAX_POV_ANGLES;  // in 100th of a degree
                int val = 0;

                for (int j = 0; j < MAX_POV_ANGLES; j++)
                {
                    if (target == val)
                    {
                        hat[i * MAX_POV_ANGLES + j].Pressed = true;
                    }
                    else
                    {
                        hat[i * MAX_POV_ANGLES + j].Pressed = false;
                    }
                    val += delta;
                }
            }
        }

        /// <summary>
        /// Time to wait on acquiring the device from directx overlay
        /// </summary>
        private System.Timers.Timer AcquisitionTimer = null;

        private Object Lock;

        /// <summary>
        /// Auto acquisition of data started
        /// </summary>
        /// <param name="window">full screen window handle</param>
        /// <param name="updateInterval">update rate in milliseconds</param>
        /// <returns>true if auto acquisition of data activated properly</returns>
        public bool Activate(Window window, double updateInterval)
        {
            // Null after Deactivate, so a deactivated joystick cannot be restarted.
            if (controller == null)
                return false;

            try
            {
                // A failed Acquire only shows a message. The timer still starts, and ticks whose
                // Poll fails are skipped.
                if (controller.Acquire().IsFailure)
                    System.Windows.MessageBox.Show("Could Not Acquire Joystick", "Error", MessageBoxButton.OK, MessageBoxImage.Error);

                // Do a timer and global event
                AcquisitionTimer = new System.Timers.Timer();
                // System.Timers.Timer raises Elapsed on thread-pool threads, so overrides and
                // actions run off the UI thread.
                AcquisitionTimer.Interval = updateInterval;
                AcquisitionTimer.Elapsed += AcquisitionTimer_Elapsed;
                AcquisitionTimer.Start();
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Pause the acquisition of drivers
        /// </summary>
        private void AcquisitionTimer_Pause()
        {
            // Taking the lock makes this wait for a running device read to finish before stopping.
            lock (Lock)
            {
                AcquisitionTimer.Stop();
            }
        }

        /// <summary>
        /// auto acquisition of data started
        /// </summary>
        private void AcquisitionTimer_Start()
        {
            AcquisitionTimer.Start();
        }

        public List<IOverrideBase> overrides { get; set; }

        /// <summary>
        /// polling of device, when auto acquisition is on
        /// </summary>
        /// <param name="sender">system calling parameter</param>
        /// <param name="e">system elapsed time event parameter</param>
        private void AcquisitionTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // Serialises the device read and the writes to state, axis, button and hat when ticks
            // overlap.
            lock (Lock)
            {
                try
                {
                    // Returning here also skips overrides and actions for this tick.
                    if (controller.Poll().IsFailure)
                        return;

                    state = controller.GetCurrentState(); //this is all one big call with a state pass by value

                    GetAxis();
                    GetButtons();
                    GetPOV();
                }
                catch (System.NullReferenceException)
                {
                    // occurs when the controller is unplugged
                }
            }

            // Runs after the lock is released. A tick that hit a NullReferenceException still runs
            // overrides and actions on the previous values. overrides is null until assigned.
            if (overrides != null)
                foreach (IOverrideBase b in overrides)
                {
                    // Overrides that do not implement IOverride<Joystick> are ignored.
                    if (b is IOverride<Joystick>)
                    {
                        IOverride<Joystick> c = (IOverride<Joystick>)b;
                        c.Control(this);
                    }
                }

            // look for actions
            foreach (Controller_Action a in this.ControllerAction.Values)
            {
                a.Process(this);
            }

        }

        /// <summary>
        /// deactivation of the joystick driver
        /// </summary>
        public void Deactivate()
        {
            // The timer is stopped and the handler detached before the device is released. Setting
            // controller to null makes a later Activate return false.
            AcquisitionTimer.Stop();
            AcquisitionTimer.Elapsed -= AcquisitionTimer_Elapsed;
            controller.Unacquire();
            controller.Dispose();
            controller = null;
        }

        /// <summary>
        /// Joystick constructor
        ///     finds the SolviVia Controller
        /// </summary>
        public Joystick()
            : this("SolviVia Controller")
        {
            // access the solvivia controller; the named constructor also sizes axis, button and hat
        }

        /// <summary>
        /// enumeration of the attached controlers, and returns their string identifider
        /// </summary>
        /// <returns>string array full of the attached controllers</returns>
        public static string[] EnumerateControllers()
        {
            DirectInput directInput = new DirectInput();
            int nDevices = 0;

            // count the number of joysticks attached
            foreach (DeviceInstance device in directInput.GetDevices(DeviceClass.GameControl, DeviceEnumerationFlags.AttachedOnly))
            {
                nDevices++;
            }

            // Returns null, not an empty array, when nothing is attached, so callers must check
            // for null.
            if (nDevices == 0)
            {
                // no joystick found
                directInput.Dispose();
                return null;
            }

            // The devices are enumerated twice, once to size the array and once to fill it.
            string[] name = new string[nDevices];

            // find the joysticks
            int i = 0;
            foreach (DeviceInstance device in directInput.GetDevices(DeviceClass.GameControl, DeviceEnumerationFlags.AttachedOnly))
            {
                System.Console.WriteLine(device.ProductName);
                System.Console.WriteLine(device.InstanceGuid);

                name[i++] = device.ProductName;
            }
            directInput.Dispose();

            return name;
        }

        /// the mapping of the AXIS + buttons comes from the first element of the axis instance.

        /// <summary>
        /// get the double value of the integer AXIS+ID passed in
        /// </summary>
        /// <param name="InputId">AXIS+ID reading</param>
        /// <returns>@AXIS+ID reading from the device</returns>
        public override double Get(int InputId)
        {
            // Ids run axes 0..31, then buttons, then hat entries. With 12 buttons and 1 hat, ids
            // 32..43 are buttons, 44..51 are hat directions, and 52 and above return 0. A negative
            // id indexes axis directly and throws.
            if (InputId < MAX_AXIS)
                return axis[InputId];
            // if greater than AXIS, then take away the axis from the ID -- it is a button reading at this point
            InputId -= MAX_AXIS;

            // get a button
            if (InputId < (button.Length))
            {
#pragma warning disable 1690
                // The implicit conversion returns held milliseconds for a pressed button and 0 for
                // a released one, not 1 or 0.
                return button[InputId];
#pragma warning restore 1690
            }
            // remove the button count -- it is a hat instance
            InputId -= button.Length;

            if (InputId < (hat.Length))
            {
#pragma warning disable 1690
                return hat[InputId];
#pragma warning restore 1690
            }

            // ID outside of range -- return 0
            return 0;
        }

    }
}
