/*
 * Shows an ROV's umbilical turn state as a WPF instrument. Each call to Update keeps the ROV,
 * feeds its total degrees and initial yaw to the turns dial, shows the yaw heading, shows the
 * capped turn count, sets the dial alarm, and lights the arrow for the suggested unwinding
 * direction. The reset button sets a flag on the kept ROV's turns data and redraws. The button
 * does nothing until Update has run at least once.
 */
#region Using directives

using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using SolviVia;
using SolviVia.Device;
using SolviVia.UI;

#endregion

namespace SolviVia.UI.Instrument
{
    public partial class vrUmbilicalTurns : InstrumentBase, IInstrumentROV
    {
        /// <summary>
        /// Set by each Update call; ResetTurns_Click returns early while it is still null.
        /// </summary>
        SolviVia.ROV _rov = null;

        public vrUmbilicalTurns()
        {
            InitializeComponent();
        }


        public string InstrumentName
        {
            get
            {
                return "Umbilical Turns";
            }
        }

        public string LongDescription
        {
            get
            {
                return "Umbilical Turns Counter";
            }
        }

        public void Action()
        {
            // Not used for now 
        }

        public override Rect? DefaultLocation
        {
            get
            {
                return new Rect(0, 0, this.Width, this.Height);
            }
        }
        #region Update
        public void Update(SolviVia.ROV rov)
        {
            _rov = rov;

            TurnsDisplay.UpdateAngle(rov.umbilicalTurns.totalDegrees, rov.umbilicalTurns.initialYaw);

            // The "000" format pads the yaw to three digits, so a yaw of 7.4 shows as "007".
            Yaw.Content = rov.navigation.Yaw.ToString("000") + SolviVia.Util.PhysicalUnits.DegreeSymbol;

            // Caps the shown count at 99, so 150 turns shows 99.
            int tcount = Math.Min(99, rov.umbilicalTurns.count);
            TurnsCount.Content = tcount;
            // Three or more turns sets the alarm; counts of 0 to 2 clear it.
            if (tcount > 2)
            {
                TurnsDisplay.Alarm = true;
            }
            else
            {
                TurnsDisplay.Alarm = false;
            }

            // Within 15 degrees either way, both arrows stay dimmed; for example, -14 dims both
            // while -20 lights the clockwise arrow.
            if (Math.Abs(rov.umbilicalTurns.totalDegrees) < 15)
            {
                SuggestClockwise.Fill = System.Windows.Media.Brushes.Silver;
                SuggestClockwise.Opacity = 0.2;
                SuggestCounterClockwise.Fill = System.Windows.Media.Brushes.Silver;
                SuggestCounterClockwise.Opacity = 0.2;
            }
            else
            {
                // A negative total suggests clockwise; a total of 15 or more suggests
                // counter-clockwise.
                if (rov.umbilicalTurns.totalDegrees < 0)
                {
                    SuggestClockwise.Fill = System.Windows.Media.Brushes.GreenYellow;
                    SuggestClockwise.Opacity = 1;

                    SuggestCounterClockwise.Fill = System.Windows.Media.Brushes.Silver;
                    SuggestCounterClockwise.Opacity = 0.2;
                }
                else
                {
                    SuggestCounterClockwise.Fill = System.Windows.Media.Brushes.GreenYellow;
                    SuggestCounterClockwise.Opacity = 1;

                    SuggestClockwise.Fill = System.Windows.Media.Brushes.Silver;
                    SuggestClockwise.Opacity = 0.2;
                }
            }

        }
        #endregion


        private void ResetTurns_Click(object sender, RoutedEventArgs e)
        {
            if (_rov == null)
                return;

            _rov.umbilicalTurns.resetFlag = true;

            // Redraws from the same ROV, so the display shows its turns values as they stand once
            // the flag is set.
            Update(_rov);
        }

        /// <summary>
        /// Explicit interface member that forwards both get and set to the base class property.
        /// </summary>
        string IInstrument.ApplicationName
        {
            get
            {
                return base.ApplicationName;
            }
            set
            {
                base.ApplicationName = value;
            }
        }

        /// <summary>
        /// Forwards the interface event to the control's own IsVisibleChanged event.
        /// </summary>
        event System.Windows.DependencyPropertyChangedEventHandler IInstrument.IsVisibleChanged
        {
            add
            {
                this.IsVisibleChanged += value;
            }
            remove
            {
                this.IsVisibleChanged -= value;
            }
        }
    }
}
