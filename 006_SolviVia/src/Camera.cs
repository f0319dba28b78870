using System;
using System.Collections.Generic;
using System.Linq;
using SolviVia.Util;

namespace SolviVia
{
    /// <summary>
    /// Represents a SolviVia Camera object.
    /// </summary>
    public class Camera
    {
        /// <summary>
        /// Each button is a separate bit. RESET is zero, meaning no button is pressed.
        /// </summary>
        public enum CameraButtonCommands
        {
            RESET = 0, //none
            MENU = 0x01,
            UP = 0x02,
            DOWN = 0x04,
            LEFT = 0x08,
            RIGHT = 0x10
        }

        public class QuickCommand
        {
            public string ShortName;
            public string Description;
            public string Command;
            /// <summary>
            /// Letters other than M, D, L, U, R and X are ignored. X adds a neutral step, which
            /// acts as an extra pause. If no letter is recognised, the result is null rather than
            /// an empty list.
            /// </summary>
            public List<CameraButtonCommands> GetMenuCommands()
            {
                List<CameraButtonCommands> l = new List<CameraButtonCommands>();
                foreach (char c in Command)
                {
                    switch (c)
                    {
                    case 'M':
                        l.Add(CameraButtonCommands.MENU);
                        break;
                    case 'D':
                        l.Add(CameraButtonCommands.DOWN);
                        break;
                    case 'L':
                        l.Add(CameraButtonCommands.LEFT);
                        break;
                    case 'U':
                        l.Add(CameraButtonCommands.UP);
                        break;
                    case 'R':
                        l.Add(CameraButtonCommands.RIGHT);
                        break;
                    case 'X':
                        l.Add(CameraButtonCommands.RESET);
                        break;
                    }
                }
                if (l.Count == 0)
                {
                    return null;
                }
                return l;
            }
        }

        /// <summary>
        /// Contains user specified camera (+ lasers and lights) commands, each with a short descriptive name.
        /// </summary>
        public List<QuickCommand> QuickCommands;
        
        
        DateTime last_quick_menu_command_time;
        List<CameraButtonCommands> working_quick_menu_command;

        // Public Properties
        /// <summary>
        /// Gets or sets the focus.
        /// </summary>
        public int Focus { get; set; }
        public int[] Focus_Limit { get; set; }

        /// <summary>
        /// Gets or sets the zoom.
        /// </summary>
        public int Zoom { get; set; }
        public int[] Zoom_Limit { get; set; }

        /// <summary>
        /// Gets or sets the iris.
        /// </summary>
        public int Iris { get; set; }
        public int[] Iris_Limit { get; set; }

        /// <summary>
        /// Gets or sets the pan.
        /// </summary>
        public int Pan { get; set; }
        public int[] Pan_Limit { get; set; }

        /// <summary>
        /// Gets or sets the tilt.
        /// </summary>
        public int Tilt { get; set; }
        public int[] Tilt_Limit { get; set; }

        /// <summary>
        /// Gets or sets the control states.
        /// </summary>
        public int ControlState { get; set; }


        /// <summary>
        /// allows manual button pressing from the gui
        /// </summary>
        public CameraButtonCommands ManualButtonState { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="Camera"/> class.
        /// </summary>
        public Camera()
        {
            // we must default these here, but we also set them in the
            // system controller
            Focus_Limit = new int[2];
            // Pan and zoom limits stay at {0, 0} unless they are set elsewhere.
            Pan_Limit = new int[2];
            Tilt_Limit = new int[2];
            Zoom_Limit = new int[2];

            Tilt_Limit[0] = -80;
            Tilt_Limit[1] = 80;

            Focus_Limit[0] = -100;
            Focus_Limit[1] = 100;
            // If the file cannot be loaded, QuickCommands keeps its previous value. The relative
            // file name is resolved against the current working directory.
            LoadQuickCommands();
        }

        public void SaveQuickCommands(string fname)
        {
            ConfigurationFile<List<QuickCommand>> cf = new ConfigurationFile<List<QuickCommand>>();
            cf.SaveFile(fname, QuickCommands, new Type[] { typeof(QuickCommand) });
        }
        public void SaveQuickCommands()
        {
            SaveQuickCommands("cameraQuickMenu.config");
        }
        public bool LoadQuickCommands(string fname)
        {
            ConfigurationFile<List<QuickCommand>> cf = new ConfigurationFile<List<QuickCommand>>();
            if (cf.Load(fname, new Type[] { typeof(QuickCommand) }))
            {
                QuickCommands = cf.Data;
                return true;
            }
            return false;
        }

        public bool LoadQuickCommands()
        {
            return LoadQuickCommands("cameraQuickMenu.config");
        }

        /// <summary>
        /// Controls the cameras focus.
        /// </summary>
        /// <param name="val">The VAL.</param>
        public void Control_Focus(double val)
        {
            // Both bounds are exclusive. A value equal to or outside a limit is ignored, and the
            // stored value is the value truncated toward zero.
            if (val > Focus_Limit[0] && val < Focus_Limit[1])
                Focus = (int)val;
        }

        /// <summary>
        /// Controls the cameras focus offsetting from curren value.
        /// </summary>
        /// <param name="val">The VAL.</param>
        public void Control_Focus_Add(double val)
        {
            // The step is applied only while the current value has not reached the limit in the
            // step's direction, and stops at that limit. A zero step does nothing, and a step of
            // 0.7 truncates to 0.
            if (val > 0)
            {
                if (Focus < Focus_Limit[1])
                    Focus = Math.Min(Focus + (int)val, Focus_Limit[1]);
            }
            else if (val < 0)
            {
                if (Focus > Focus_Limit[0])
                    Focus = Math.Max(Focus + (int)val, Focus_Limit[0]);
            }
        }

        /// <summary>
        /// Controls the tilt of the camera view
        /// </summary>
        /// <param name="val">The VAL.</param>
        public void Control_Tilt(double val)
        {
            if (val > Tilt_Limit[0] && val < Tilt_Limit[1])
                Tilt = (int)val;
        }

        public void Control_Tilt_Add(double val)
        {
            if (val > 0)
            {
                if (Tilt < Tilt_Limit[1])
                    Tilt = Math.Min(Tilt + (int)val, Tilt_Limit[1]);
            }
            else if (val < 0)
            {
                if (Tilt > Tilt_Limit[0])
                    Tilt = Math.Max(Tilt + (int)val, Tilt_Limit[0]);
            }
        }

        /// <summary>
        /// Executes a sequence of button presses by the user specified by the index that refers to a sequence stored in a config file
        /// </summary>
        /// <param name="index"></param>
        public void InvokeCameraQuickCommand(int index)
        {
            // The index must be valid for QuickCommands. Resetting the timer here makes the first
            // press come at least 200 ms later.
            working_quick_menu_command = QuickCommands[index].GetMenuCommands();
            last_quick_menu_command_time = DateTime.Now;
        }

        /// <summary>
        /// True if the vehicle is executing a camera quick command
        /// </summary>
        public bool CameraQuickCommandRunning
        {
            get
            {
                if (working_quick_menu_command != null && working_quick_menu_command.Count > 0) return true;
                return false;
            }
        }


        /// <summary>
        /// Called once per GUI update, this runs the next part of the commands
        /// sequence for the camera menu system.
        /// </summary>
        /// <returns>True when the command is complete</returns>
        public bool RunQuickCommand()
        {
            // No list (none invoked, or the last one finished) or an empty list counts as finished.
            if (working_quick_menu_command == null || working_quick_menu_command.Count == 0) return true;

            // One press is issued per call, and only once more than 200 ms have passed since the
            // previous press. Example: "MDD" gives MENU, then DOWN, then DOWN, each at least 200
            // ms apart, with the third press returning true.
            if ((((DateTime.Now - last_quick_menu_command_time).TotalMilliseconds)) > 200)
            {

                ManualButtonState = working_quick_menu_command[0];
                working_quick_menu_command.RemoveAt(0);
                // Returns true on the call that issues the last press. Clearing the list makes
                // CameraQuickCommandRunning report false.
                if (working_quick_menu_command.Count == 0)
                {
                    working_quick_menu_command = null;
                    return true;
                }
                last_quick_menu_command_time = DateTime.Now;
            }
            else
            {
                // Holding the neutral state between presses lets the camera see each press as
                // separate.
                ManualButtonState = CameraButtonCommands.RESET; // must be neutral while we wait for the proper time
            }
            return false;
        }


    }
}
