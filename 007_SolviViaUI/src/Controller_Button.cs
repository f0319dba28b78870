using System;

namespace SolviVia.UI
{
    /// <summary>
    /// Controller_Button
    ///     A container for a controller's button state
    ///     This can be used for a joystick or a HOTAS
    /// </summary>
    public class Controller_Button
    {
        /// <summary>
        /// Pressed state is returned as a bool, or valid track with direct call
        /// </summary>
        private Boolean pressed;

        /// <summary>
        /// getter and setter for the button state
        /// </summary>
        public Boolean Pressed
        {
            get { return pressed; }

            set
            {
                // The timer restarts only on a transition, so writing the same state on every poll
                // keeps the hold time growing.
                if (pressed != value)
                {
                    // button state changed
                    eventTime = DateTime.Now;
                }
                pressed = value;
            }
        }

        /// <summary>
        /// The time of the last button state change (hold down event)
        /// </summary>
        private DateTime eventTime;

        /// <summary>
        /// Duration of the button held state in milliseconds.
        /// </summary>
        public double Duration
        {
            // This measures time since the last change in either direction. Before any change,
            // eventTime is DateTime.MinValue, so the value is very large.
            get
            {
                // return the time difference in milliseconds
                return (DateTime.Now - eventTime).TotalMilliseconds;
            }
        }

        /// <summary>
        /// double typecast of the duration in milliseconds.  Used by client routines for easy
        /// interaction with joystick return values.
        /// </summary>
        /// <param name="a">Button instance to convert to double</param>
        /// <returns>converts the duration of the button down state to milliseconds</returns>
        public static implicit operator double(Controller_Button a)
        {
            // A released button reads 0 and a pressed one reads its hold time, so a button held
            // 250 ms converts to 250.0.
            if (a.Pressed)
                return a.Duration;
            return 0;
        }
    }
}
