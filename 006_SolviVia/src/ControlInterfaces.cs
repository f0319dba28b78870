/*
 * Declares contracts for overrides that take control of a device object, and for thruster
 * settings. IOverrideBase gives the start, off-request, status and end lifecycle. IOverride_ref
 * passes the device object by ref, so an implementation can replace the caller's object; IOverride
 * passes it by value.
 */
namespace SolviVia
{
    // common life cycle of an override that can take control of a device object
    public interface IOverrideBase
    {
        bool Start();

        bool RequestOff();

        bool IsOn { get; }

        string LastErrorMessage { get; }

        bool End();
    }

    public interface IOverride_ref<T> : IOverrideBase
    {
        bool Control(ref T deviceObject);
    }

    public interface IOverride<T> : IOverrideBase
    {
        bool Control(T deviceObject);
    }

    public interface IThruster
    {
        int Target { get; set; }

        int Actual { get; set; }

        double Deadband { get; set; }

        double Max_limit_set { get; set; }

        double Max_limit_actual { get; set; }

        double Slew_rate { get; set; }

        bool InvertThrusterRotation { get; set; }
    }
}
