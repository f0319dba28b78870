namespace SolviVia.UI
{
    /// <summary>
    /// Controller_Input:  Base class
    /// 
    /// This class is a generic input to the SolviVia ConUI's.  It's existance allows common input 
    /// sources such as joysticks, mice, hardware controllers etc.
    /// 
    /// Control attributes are accessed symbolically by their input id.  User's of the class
    /// assign usages by assigning the input source to the control panel.  (i.e. rotation of the controller to YAW, 
    /// or HAT Thrust up/down to surge)
    /// 
    /// </summary>
    public abstract class Controller_Input
    {
        /// <summary>
        /// Returns the reading for an input id. Joystick maps ids to axes, then buttons, then hat
        /// directions, and returns 0 outside that range.
        /// </summary>
        public abstract double Get(int InputId);
    }
}
