/*
 * Keeps a registry of action and mapping types, and turns controller input values into calls on a
 * stored delegate. Controller_SerializableTypes holds the type list; each
 * ControllerDefinitionDictionary copies it when it is built. On each Process call, a
 * Controller_Action reads one value per input id and passes it through the matching
 * Controller_Mapping. It then invokes the delegate with the mapped values as arguments. The
 * delegate itself is not serialized, so its method name, signature and delegate type are recorded
 * as strings alongside it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SolviVia.Util;
using System.Xml.Serialization;

namespace SolviVia.UI
{
    public static class Controller_SerializableTypes
    {
        /// <summary>
        /// Starts with the three built-in types; AddTypes appends with no duplicate check.
        /// </summary>
        private static List<Type> types;
        static Controller_SerializableTypes()
        {
            types = new List<Type>();
            types.Add(typeof(Controller_Action));
            types.Add(typeof(Controller_Mapping_Identity));
            types.Add(typeof(Controller_Mapping_Exponential));
        }
        /// <summary>
        /// Returns a copy, so types added later do not reach arrays already handed out.
        /// </summary>
        public static Type[] List { get { return types.ToArray(); } }
        public static void AddTypes(Type t) { types.Add(t); }
    }
    public class ControllerDefinitionDictionary : SerializableDictionary<string, Controller_Action>
    {
        public ControllerDefinitionDictionary()
        {
            // The list is copied here, so any AddTypes call must come before the dictionary is
            // constructed.
            AdditionalTypes = Controller_SerializableTypes.List;
        }
    }
    public abstract class Controller_Mapping
    {
        public abstract double map(double input);
    }
    [Serializable]
    [XmlRoot("Controller_Action_Base")]
    public abstract class Controller_Action_Base
    {
        public abstract string UpdateFunctionCompleteMethodName { get; set; } // CLASS.METHOD PARAMS
        public abstract string UpdateFunctionFullName { get; set; }           // COMPLETE SIGNATURES
        public abstract string UpdateFunctionDelegateType { get; set; }       // DELEGATE TYPE
        public abstract void Process(Controller_Input input);
    }
    [Serializable]
    [XmlRoot("Controller_Mapping_Identity")]
    public class Controller_Mapping_Identity : Controller_Mapping
    {
        public override double map(double input)
        {
            return input;
        }
    }
    [Serializable]
    [XmlRoot("Controller_Mapping_Exponential")]
    public class Controller_Mapping_Exponential : Controller_Mapping
    {
        private double _deadband;
        /// <summary>
        /// The setter also recomputes the scale factor, so every assignment keeps the two values in
        /// step, including one made by the XML serializer, which does not store the private field.
        /// </summary>
        public double deadband
        {
            get { return _deadband; }
            set
            {
                _deadband = value;
                // Rescales what is left after the deadband back to a full range, so an input of
                // 1.0 still maps to 1.0 before the power is applied: with 0.01, the factor is
                // about 1.0101.
                deadbanded_input_range = 1.0 / (1.0 - _deadband);
            }
        }
        /// <summary>
        /// The output is a times the deadbanded input raised to the power b; the defaults give a
        /// cubic curve.
        /// </summary>
        public double a = 1.0, b = 3.0; // coefficients
        public Controller_Mapping_Exponential()
        {
            deadband = 0.01;
        }
        public Controller_Mapping_Exponential(double _a, double _b, double _deadband)
        {
            a = _a;
            b = _b;
            deadband = _deadband;
        }
        private double deadbanded_input_range;
        /// <summary>
        /// Worked example with the defaults (deadband 0.01): an input of 0.005 gives 0. An input of
        /// 0.5 becomes 0.49, then about 0.495, then about 0.121 after cubing. An input of 1.0 gives
        /// exactly a. Negative inputs are mirrored, so the sign is kept even for even powers.
        /// </summary>
        public override double map(double input)
        {
            if (Math.Abs(input) < deadband)
                return 0.0;
            if (input > 0)
                input -= deadband;
            else
                input += deadband;
            input *= deadbanded_input_range;
            if (input < 0)
                return -a * Math.Pow(-input, b);
            else
                return a * Math.Pow(input, b);
        }
    }
    [Serializable]
    [XmlRoot("Controller_Action")]
    public class Controller_Action : Controller_Action_Base
    {
        /// <summary>
        /// This field is not serialized, so after loading it stays null until SetDelegate is
        /// called.
        /// </summary>
        private Delegate Update = null;
        public Controller_Mapping[] mapping;
        public int[] InputId;
        public override string UpdateFunctionFullName
        {
            get;
            set;
        }
        public override string UpdateFunctionDelegateType
        {
            get;
            set;
        }
        public override string UpdateFunctionCompleteMethodName
        {
            get;
            set;
        }
        public Controller_Action() { }

        /// <summary>
        /// Reads Update, so the delegate must be assigned before this is called.
        /// </summary>
        public void SetUpdateNames(string fullName)
        {
            UpdateFunctionCompleteMethodName = fullName; // this is how you find method again in instance
            UpdateFunctionFullName = Update.Method.ToString(); // "Void MethodName(arg1 type, arg2 type)"
            UpdateFunctionDelegateType = Update.GetType().AssemblyQualifiedName;
        }

        public Controller_Action(int _InputId, Controller_Mapping _mapping, Delegate UpdateFunction, string fullMethodInstanceName)
        {
            Update = UpdateFunction;

            mapping = new Controller_Mapping[] {_mapping};
            InputId = new int[] {_InputId};

            SetUpdateNames(fullMethodInstanceName);
        }
        public Controller_Action(int _InputId1, int _InputId2, Controller_Mapping _mapping1, Controller_Mapping _mapping2, Delegate UpdateFunction, string fullMethodInstanceName)
        {
            Update = UpdateFunction;

            mapping = new Controller_Mapping[] {_mapping1,_mapping2};
            InputId = new int[] {_InputId1,_InputId2};

            SetUpdateNames(fullMethodInstanceName);
        }

        public void SetDelegate(Delegate UpdateFunction, string fullMethodInstanceName)
        {
            Update = UpdateFunction;
            SetUpdateNames(fullMethodInstanceName);
        }

        /// <summary>
        /// Builds one argument per input id, in order: value i comes from input id InputId[i] and
        /// goes through mapping[i]. The delegate must therefore take InputId.Length parameters that
        /// accept the double values. mapping must be at least as long as InputId.
        /// </summary>
        public override void Process(Controller_Input input)
        {
            if (Update == null || mapping == null)
                throw new System.InvalidOperationException("Controller Action requires a Controller Mapping and an Update delegate"); 

            object[] data = new Object[InputId.Length];
            for (int i = 0; i < InputId.Length; i++)
                data[i] = mapping[i].map(input.Get(InputId[i]));

            Update.DynamicInvoke(data);
        }
    }
    [Serializable]
    [XmlRoot("Instrument_Settings_Data")]
    public class InstrumentConfigData
    {
        /// <summary>
        /// Built fresh from the four fields on each read.
        /// </summary>
        public System.Windows.Rect DisplayRect { get { return new System.Windows.Rect(Left, Top, Width, Height); } }
        public double Left, Top, Width, Height;
        public double Opacity = 1.0;
        public bool Visible = true;
        public SerializableDictionary<string, Object> CustomConfig;
        public InstrumentConfigData()
        {
            CustomConfig = new SerializableDictionary<string, Object>();
        }
    }
}
