namespace SolviVia.UI
{
    /// <summary>
    /// The 32 axis slots of Joystick.axis, in the order GetAxis fills them: position, velocity,
    /// acceleration and force, each as X, Y, Z, rotations RX, RY, RZ and two sliders.
    /// </summary>
    public enum Controller_Input_Enum
    {
        X, Y, Z, RX, RY, RZ, S0, S1,
        VX, VY, VZ, VRX, VRY, VRZ, VS0, VS1,
        AX, AY, AZ, ARX, ARY, ARZ, AS0, AS1,
        FX, FY, FZ, FRX, FRY, FRZ, FS0, FS1
    }
}
