// U2: joystick input with mappings and definition files, through Joystick / Controller_Action / Controller_DefinitionFile.
// The gauges and Axis_Round, the masked text boxes (TextBoxMaskBehavior) and CheckList are WPF classes that cannot load
// under Mono; their jobs are followed through the code (scale -> angle, IsAllowed on typed/pasted text, SetState/SaveList).
// The SlimDX stand-in reports no controller attached, so Joystick's constructor throws (tested); the poll tests build a
// Joystick without it, and the poll then takes its own "controller unplugged" path, which still runs overrides and actions.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using SolviVia;
using SolviVia.UI;
using Xunit;

namespace ixriTo.Tests.UI
{
    public class JoystickInputTests
    {
        /// <summary>
        /// Builds a Joystick without its constructor, which throws when no controller is attached.
        /// GetUninitializedObject runs neither the constructor nor field initializers, so every
        /// field that the poll, Get and the actions touch is set by hand. That includes the private
        /// Lock object, which would otherwise stay null. With the defaults, Get numbers the 32 axes
        /// 0-31, the 12 buttons 32-43 and the 8 entries of one hat 44-51.
        /// </summary>
        static Joystick Unplugged(int buttons = 12, int hats = 1)
        {
            Joystick j = (Joystick)FormatterServices.GetUninitializedObject(typeof(Joystick));
            j.MAX_AXIS = 32;
            j.MAX_POV_ANGLES = 8;
            j.axis = new double[j.MAX_AXIS];
            j.button = new Controller_Button[buttons];
            for (int i = 0; i < buttons; i++) j.button[i] = new Controller_Button();
            j.hat = new Controller_Button[hats * j.MAX_POV_ANGLES];
            for (int i = 0; i < j.hat.Length; i++) j.hat[i] = new Controller_Button();
            j.ControllerAction = new ControllerDefinitionDictionary();
            typeof(Joystick).GetField("Lock", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(j, new object());
            return j;
        }

        /// <summary>
        /// Calls the private timer handler with a null sender and null arguments, so one
        /// acquisition cycle runs synchronously on the test thread and can be asserted on right
        /// after.
        /// </summary>
        static void Poll(Joystick j)
        {
            typeof(Joystick).GetMethod("AcquisitionTimer_Elapsed", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(j, new object[] { null, null });
        }

        /// <summary>
        /// Collects what actions deliver: Set appends, so each Process call leaves one entry in
        /// order, and Set2 keeps the last pair from a two-input action.
        /// </summary>
        public class Target
        {
            public List<double> Got = new List<double>();
            public double X, Y;
            public void Set(double v) { Got.Add(v); }
            public void Set2(double x, double y) { X = x; Y = y; }
        }

        /// <summary>
        /// An override that is not IOverride&lt;Joystick&gt;; it is listed first in the poll test,
        /// and it must not stop the poll from reaching the joystick override behind it.
        /// </summary>
        class OtherOverride : IOverrideBase
        {
            public bool Start() { return true; }
            public bool RequestOff() { return true; }
            public bool End() { return true; }
            public bool IsOn { get { return true; } }
            public string LastErrorMessage { get { return ""; } }
        }

        /// <summary>
        /// Counts its calls and forces the Y axis to 1.0, so an action that reads HandleY in the
        /// same poll sees 1.0 only if this override ran before it.
        /// </summary>
        class JoystickOverride : OtherOverride, IOverride<Joystick>
        {
            public int Calls;
            public bool Control(Joystick j) { Calls++; j.axis[(int)Controller_Input_Enum.Y] = 1.0; return true; }
        }

        [Fact]
        public void ExponentialAction_ShapesInputIntoDelegateArgument()
        {
            Joystick j = Unplugged();
            Target t = new Target();
            Controller_Action a = new Controller_Action((int)MonitorableJoystickState.HandleY,
                new Controller_Mapping_Exponential(1, 3, 0.01), (Action<double>)t.Set, "Target.Set");

            // The expected values treat the mapping arguments as gain 1, exponent 3 and deadband
            // 0.01. For 0.5: (0.5 - 0.01) / (1 - 0.01) = 0.4949..., cubed to about 0.1213. -0.5
            // keeps its sign, and 0.005 falls inside the deadband and gives 0.
            j.axis[(int)Controller_Input_Enum.Y] = 0.5;
            a.Process(j);
            j.axis[(int)Controller_Input_Enum.Y] = -0.5;
            a.Process(j);
            j.axis[(int)Controller_Input_Enum.Y] = 0.005;   // inside the deadband
            a.Process(j);

            double expected = Math.Pow(0.49 / 0.99, 3);
            Assert.Equal(new[] { expected, -expected, 0.0 }, t.Got.ToArray(), new Tolerance());

            // two inputs: InputId[i] goes through mapping[i] into parameter i (surge, yaw order of the default mappings)
            Controller_Action two = new Controller_Action((int)MonitorableJoystickState.HandleRX, (int)MonitorableJoystickState.HandleRY,
                new Controller_Mapping_Identity(), new Controller_Mapping_Exponential(2, 1, 0),
                (Action<double, double>)t.Set2, "Target.Set2");
            // Identity passes 0.25 through to X, while gain 2 with exponent 1 and no deadband
            // turns 0.5 into 1.0 for Y.
            j.axis[(int)Controller_Input_Enum.RX] = 0.25;
            j.axis[(int)Controller_Input_Enum.RY] = 0.5;
            two.Process(j);
            Assert.Equal(0.25, t.X, 9);
            Assert.Equal(1.0, t.Y, 9);
        }

        [Fact]
        public void Get_NumbersAxesThenButtonsThenHats()
        {
            // RY reads back exactly as written. Index 32 + 12 + 2 = 46 is hat entry 2, and 32 + 12
            // + 8 = 52 lies one past the last hat entry (51), where Get gives 0 rather than
            // throwing.
            Joystick j = Unplugged(buttons: 12, hats: 1);
            j.axis[(int)Controller_Input_Enum.RY] = -0.75;
            j.button[1].Pressed = true;
            j.hat[2].Pressed = true;

            Assert.Equal(-0.75, j.Get((int)MonitorableJoystickState.HandleRY));
            Assert.True(j.Get((int)MonitorableJoystickState.VK1) > 0);    // pressed: held milliseconds
            Assert.Equal(0.0, j.Get((int)MonitorableJoystickState.VK0));  // released
            Assert.True(j.Get(32 + 12 + 2) > 0);                          // hats follow the buttons
            Assert.Equal(0.0, j.Get(32 + 12 + 8));                        // past the last hat entry
        }

        [Fact]
        public void NoControllerAttached_ConstructorThrowsAndEnumerationIsNull()
        {
            // With no controller attached, enumeration gives null rather than an empty list, and
            // the constructor reports the missing device as InvalidOperationException.
            Assert.Null(Joystick.EnumerateControllers());
            Assert.Throws<InvalidOperationException>(() => new Joystick("SolviVia Controller"));
        }

        [Fact]
        public void Poll_RunsJoystickOverridesBeforeActions()
        {
            Joystick j = Unplugged();
            JoystickOverride ov = new JoystickOverride();
            j.overrides = new List<IOverrideBase> { new OtherOverride(), ov };
            Target t = new Target();
            j.ControllerAction_Add("Vertical Thruster", new Controller_Action((int)MonitorableJoystickState.HandleY,
                new Controller_Mapping_Identity(), (Action<double>)t.Set, "Target.Set"));

            // One poll on the unplugged path runs the overrides and then the action registered
            // under "Vertical Thruster".
            Poll(j);

            Assert.Equal(1, ov.Calls);
            Assert.Equal(new[] { 1.0 }, t.Got.ToArray());   // the action saw the value the override wrote
        }

        [Fact]
        public void DefinitionFile_SavesAndLoadsActionsThatRebindAndRun()
        {
            // The GUID in the name keeps repeated runs from sharing a definition file, and the
            // finally block deletes it even when an assertion fails.
            string path = Path.Combine(Path.GetTempPath(), "ui_test_" + Guid.NewGuid().ToString("N") + ".con");
            try
            {
                Joystick j = Unplugged();
                Target first = new Target();
                j.ControllerAction_Add("Vertical Thruster", new Controller_Action((int)MonitorableJoystickState.HandleY,
                    new Controller_Mapping_Exponential(-1, 1, 0.025), (Action<double>)first.Set, "Target.Set"));
                // A separate Controller_DefinitionFile reads the saved file back, so only what the
                // file holds survives; the input id, the mapping type and the deadband are
                // checked.
                j.ControllerAction_Save(path);

                Controller_DefinitionFile f = new Controller_DefinitionFile();
                Assert.True(f.Load(path));
                Controller_Action loaded = f.controllerConfig["Vertical Thruster"];
                Assert.Equal(new[] { (int)MonitorableJoystickState.HandleY }, loaded.InputId);
                Controller_Mapping_Exponential m = Assert.IsType<Controller_Mapping_Exponential>(loaded.mapping[0]);
                Assert.Equal(0.025, m.deadband);

                // rebinding as the cockpit does: delegate type and method name from the file
                Target second = new Target();
                // The stored name is "Target.Set". Its last dotted part is looked up on the new
                // Target, and the stored delegate type name is resolved with Type.GetType. The
                // variable is named path_ because path is already taken.
                string[] path_ = loaded.UpdateFunctionCompleteMethodName.Split('.');
                Delegate d = Delegate.CreateDelegate(Type.GetType(loaded.UpdateFunctionDelegateType), second, path_[path_.Length - 1]);
                loaded.SetDelegate(d, loaded.UpdateFunctionCompleteMethodName);
                j.axis[(int)Controller_Input_Enum.Y] = 0.5;
                loaded.Process(j);
                // Gain -1, exponent 1 and deadband 0.025 give -(0.5 - 0.025) / 0.975 = -0.4872 to
                // the rebound Target, which shows that both the loaded mapping and the new
                // delegate took effect.
                Assert.Equal(-(0.5 - 0.025) / (1 - 0.025), second.Got[0], 9);

                // A missing file makes Load return false rather than throw.
                Assert.False(new Controller_DefinitionFile().Load(path + ".missing"));
            }
            finally
            {
                File.Delete(path);
            }
        }

        /// <summary>
        /// Compares doubles within 1e-9 for the sequence assertion; the constant hash code puts
        /// every value in one bucket, so equality always falls to Equals.
        /// </summary>
        class Tolerance : IEqualityComparer<double>
        {
            public bool Equals(double x, double y) { return Math.Abs(x - y) < 1e-9; }
            public int GetHashCode(double d) { return 0; }
        }
    }
}
