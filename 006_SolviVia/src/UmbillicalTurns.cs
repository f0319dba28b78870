using System;
using SolviVia.Mathematics.Geometry;

namespace SolviVia
{
    /// <summary>
    /// This class helps to determine the turns in the umbillical between the 
    /// surface electronics and vehicle.
    /// </summary>
    public class UmbillicalTurns
    {
        /// <summary>
        /// The first Update after a reset only records a baseline. Turning is counted from the next
        /// reading on.
        /// </summary>
        private double previousYaw;

        /// <summary>
        /// The starting yaw angle in degrees.
        /// </summary>
        public double initialYaw { get; set; }


        /// <summary>
        /// Set this to reset the counter
        /// </summary>
        public bool resetFlag { get; set; }

        /// <summary>
        /// The number of degrees that the vehicle has made since the resetFlag was
        /// set.
        /// </summary>
        public double totalDegrees { get; set; }


        /// <summary>
        /// Constructor.
        /// </summary>
        public UmbillicalTurns()
        {
            previousYaw = initialYaw = 0;
            resetFlag = true;
        }


        /// <summary>
        /// Calculate the number of times the vehicle has made a complete turn, regardless of direction.
        /// </summary>
        public int count
        {
            get
            {
                // The magnitude is truncated, so turns in either direction count the same.
                // Example: 719 degrees gives 1, and -725 gives 2.
                return (int)System.Math.Abs(totalDegrees / 360.0);
            }
        }


        /// <summary>
        /// This function updates the the UmbillicalTurns class with a yaw reading.
        /// </summary>
        /// <param name="heading">degrees inclusive of magnetic declination</param>

        public void Update(double heading)
        {
            if (resetFlag)
            {
                totalDegrees = 0;
                initialYaw = previousYaw = heading;
                resetFlag = false;
                return;
            }

            // The total grows only by the change between consecutive readings, so readings must be
            // fed in the order they were taken.
            totalDegrees += Angle.NormalizedSubtraction_deg(heading, previousYaw);
            previousYaw = heading;
        }
    }
}
