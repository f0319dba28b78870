// Stand-in for OpenHardwareMonitorLib (hardware sensors): Computer, IHardware, ISensor and SensorType
// as the cockpit's ComputerDiagnostics uses them. It reads no sensors: Open lists a mainboard and a
// CPU (the cockpit reads Hardware[1] as the CPU), each with no sensors, and GetReport says so.
using System;
using System.Text;

namespace OpenHardwareMonitor.Hardware
{
    public enum SensorType { Voltage, Clock, Temperature, Load }

    public interface ISensor
    {
        string Name { get; }
        SensorType SensorType { get; }
        float? Value { get; }
        float? Min { get; }
        float? Max { get; }
        void ResetMin();
        void ResetMax();
    }

    public interface IHardware
    {
        string Name { get; }
        ISensor[] Sensors { get; }
        void Update();
    }

    class PlainHardware : IHardware
    {
        public PlainHardware(string name) { Name = name; }
        public string Name { get; private set; }
        public ISensor[] Sensors { get { return new ISensor[0]; } }
        public void Update() { }
    }

    public class Computer
    {
        public IHardware[] Hardware { get; private set; } = new IHardware[0];

        public void Open()
        {
            Hardware = new IHardware[] {
                new PlainHardware("Mainboard"),
                new PlainHardware("CPU (" + Environment.ProcessorCount + " logical processors)") };
        }

        public string GetReport()
        {
            StringBuilder s = new StringBuilder();
            s.AppendLine("Hardware sensors are not read on this computer.");
            foreach (IHardware h in Hardware)
                s.AppendLine(h.Name + ": no sensors");
            return s.ToString();
        }
    }
}
