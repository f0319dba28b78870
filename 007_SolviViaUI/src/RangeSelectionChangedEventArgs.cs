/*
 * Carries the start and stop of a range selection as the data of a routed event.
 */
using System.Windows.Controls;


namespace SolviVia.UI
{
    public class RangeSelectionChangedEventArgs : System.Windows.RoutedEventArgs
    {
        double newRangeStart;
        double newRangeStop;

        #region Properties
        public double NewRangeStart
        {
            get { return newRangeStart; }
            set { newRangeStart = value; }
        }

        public double NewRangeStop
        {
            get { return newRangeStop; }
            set { newRangeStop = value; }
        }
        #endregion

        internal RangeSelectionChangedEventArgs(double newRangeStart, double newRangeStop)
        {
            this.newRangeStart = newRangeStart;
            this.newRangeStop = newRangeStop;
        }

        /// <summary>
        /// Copies the slider's selected start and stop at the moment of construction. Both
        /// constructors are internal, so only this assembly creates these arguments.
        /// </summary>
        internal RangeSelectionChangedEventArgs(RangeSlider slider) : this(slider.RangeStartSelected, slider.RangeStopSelected)
        {
        }

    }
}
