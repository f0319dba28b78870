// Stand-in for SlimDX (DirectInput part): the game-controller device layer. No device is ever
// reported attached, so callers take their "no controller" paths. Only the members the suite calls.
using System;
using System.Collections.Generic;

namespace SlimDX
{
    /// <summary>Outcome of a device call.</summary>
    public struct Result
    {
        public int Code { get; private set; }
        public Result(int code) : this() { Code = code; }
        public bool IsFailure { get { return Code < 0; } }
        /// <summary>DIERR_NOTACQUIRED / DIERR_INPUTLOST family: the device is not there.</summary>
        public static readonly Result Unplugged = new Result(unchecked((int)0x8007001E));
    }

    public abstract class ComObject : IDisposable
    {
        public void Dispose() { }
    }
}

namespace SlimDX.DirectInput
{
    public enum DeviceClass { GameControl = 4 }

    [Flags]
    public enum DeviceEnumerationFlags { AttachedOnly = 1 }

    [Flags]
    public enum ObjectDeviceType { Axis = 3 }

    public class DeviceInstance
    {
        public Guid InstanceGuid { get; set; }
        public string ProductName { get; set; }
    }

    public class DeviceObjectInstance
    {
        public ObjectDeviceType ObjectType { get; set; }
    }

    public class ObjectProperties
    {
        public void SetRange(int lowerRange, int upperRange) { }
    }

    public class Capabilities
    {
        public int ButtonCount { get; set; }
        public int PovCount { get; set; }
    }

    /// <summary>The DirectInput root object: enumerates attached devices (none here).</summary>
    public class DirectInput : ComObject
    {
        public IList<DeviceInstance> GetDevices(DeviceClass deviceClass, DeviceEnumerationFlags flags)
        {
            return new List<DeviceInstance>();
        }
    }

    /// <summary>A game controller opened by instance guid. With nothing attached it has no objects
    /// and every acquire/poll fails as for an unplugged device.</summary>
    public class Joystick : ComObject
    {
        public Joystick(DirectInput directInput, Guid instanceGuid)
        {
            Capabilities = new Capabilities();
        }
        public Capabilities Capabilities { get; private set; }
        public IList<DeviceObjectInstance> GetObjects() { return new List<DeviceObjectInstance>(); }
        public ObjectProperties GetObjectPropertiesById(int objectId) { return new ObjectProperties(); }
        public Result Acquire() { return Result.Unplugged; }
        public Result Unacquire() { return new Result(0); }
        public Result Poll() { return Result.Unplugged; }
        public JoystickState GetCurrentState() { return new JoystickState(); }
    }

    /// <summary>One reading of every axis, slider, button and hat of a controller.</summary>
    public class JoystickState
    {
        int[] sliders = new int[2], velocitySliders = new int[2], accelerationSliders = new int[2], forceSliders = new int[2];
        bool[] buttons = new bool[128];
        int[] povs = new int[] { -1, -1, -1, -1 };

        public int X { get; set; }
        public int Y { get; set; }
        public int Z { get; set; }
        public int RotationX { get; set; }
        public int RotationY { get; set; }
        public int RotationZ { get; set; }
        public int VelocityX { get; set; }
        public int VelocityY { get; set; }
        public int VelocityZ { get; set; }
        public int AngularVelocityX { get; set; }
        public int AngularVelocityY { get; set; }
        public int AngularVelocityZ { get; set; }
        public int AccelerationX { get; set; }
        public int AccelerationY { get; set; }
        public int AccelerationZ { get; set; }
        public int AngularAccelerationX { get; set; }
        public int AngularAccelerationY { get; set; }
        public int AngularAccelerationZ { get; set; }
        public int ForceX { get; set; }
        public int ForceY { get; set; }
        public int ForceZ { get; set; }
        public int TorqueX { get; set; }
        public int TorqueY { get; set; }
        public int TorqueZ { get; set; }

        public int[] GetSliders() { return sliders; }
        public int[] GetVelocitySliders() { return velocitySliders; }
        public int[] GetAccelerationSliders() { return accelerationSliders; }
        public int[] GetForceSliders() { return forceSliders; }
        public bool[] GetButtons() { return buttons; }
        public int[] GetPointOfViewControllers() { return povs; }
    }
}
