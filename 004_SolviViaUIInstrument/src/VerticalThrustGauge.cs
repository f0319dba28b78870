/*
 * Shows a signed thrust command as two level bars, with positive values on the up bar and negative
 * values on the down bar, each scaled by 1/100; for example -50 gives a down level of 0.5. At zero
 * the control fades to 0.3 opacity over one second, and a nonzero value cancels the fade.
 */
using System;
using System.Windows.Controls;
using System.Windows.Media.Animation;


namespace SolviVia.UI.Instrument
{
    public partial class VerticalThrustGauge : UserControl
    {

        /// <summary>
        /// Non-null once a fade has started, so repeated zero values do not restart it.
        /// </summary>
        DoubleAnimation fade;

        public VerticalThrustGauge()
        {
            InitializeComponent();
        }

        public void Set(double value)
        {
            if (value == 0)
            {
                if (fade == null)
                {
                    fade = new DoubleAnimation();
                    fade.From = 1.0;
                    fade.To = 0.3;
                    fade.Duration = new System.Windows.Duration(TimeSpan.FromMilliseconds(1000));
                    this.BeginAnimation(OpacityProperty, fade);


                }
            }
            else
            {
                // Passing null removes the running animation, so the local Opacity value set below
                // takes effect.
                this.BeginAnimation(OpacityProperty, null);
                fade = null;
                this.Opacity = 1;

            }

            if (value > 0)
            {
                VerticalUp.Level = value / 100;
                VerticalDown.Level = 0;
            }
            else
            {
                VerticalUp.Level = 0;
                VerticalDown.Level = -value / 100;
            }
        }

    }
}
