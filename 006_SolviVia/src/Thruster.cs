/*
 * Holds thruster settings as plain properties, and setting Thrust also sets Target from it.
 */
using SolviVia.Communication;

namespace SolviVia
{
	public class Thruster : IThruster
	{
		double _thrust;

		public double Thrust
		{
			get { return _thrust; }
			set
			{
				_thrust = value;
				// Scales by 100 and truncates toward zero: 0.5 gives 50, -0.257 gives -25.
				Target = (int)(_thrust * 100);
			}
		}

		public int Target { get; set; }
		public int Actual { get; set; }
		public double Deadband { get; set; }

		public double Max_limit_set { get; set; }
		public double Max_limit_actual { get; set; }
		public double Slew_rate { get; set; }
		public bool InvertThrusterRotation { get; set; }

		public Thruster()
		 : base()
		{ }
	}

}
