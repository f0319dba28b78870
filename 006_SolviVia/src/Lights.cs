/*
 * Holds a light level as an integer percentage, Target, with a separate Actual field. Control sets
 * Target from a 0..1 fraction, and Control_Add nudges it by whole steps, always keeping it within
 * 0..100.
 */
namespace SolviVia
{
    public class Lights
    {
        public int Target { get; set; }
        public int Actual { get; set; }
        public void Control(double val)
        {
            val = System.Math.Max(val, 0); 
            val = System.Math.Min(val, 1);
            // Clamped to 0..1, then scaled and truncated. For example, 0.456 gives 45 and 1.7
            // gives 100.
            Target = (int)(val*100);
        }
        /// <summary>
        /// Steps by the integer part of val, clamped to 0..100. For example, Target 98 with val 5.7
        /// gives 100, while val 0.5 or -0.5 truncates to 0 and leaves Target unchanged.
        /// </summary>
        public void Control_Add(double val)
        {
            if (val == 0)
                return;
            if (val > 0)
            {
                if (Target < 100)
                    Target = System.Math.Min(Target + (int)val, 100);
            }
            else if (val < 0)
            {
                if (Target > 0)
                    Target = System.Math.Max(Target + (int)val, 0);
            }
        }
    }
}
