/*
 * Groups shared enums for control subsystems, directions, limits, linear motion and rotations. The
 * values are implicit and start at 0. Pitch is 3 in AutoControlSubsystems but 1 in Rotations, so
 * the two must not be mixed.
 */
namespace SolviVia
{
    public static class Standards
    {
        public enum AutoControlSubsystems
        {
            Depth,
            Heading,
            Altitude,
            Pitch
        }

        public enum Directions
        {
            Port,
            Starboard,
            Vertical
        }

        public enum Limits
        {
            Min,
            Max
        }

        public enum MotionDirection
        {
            Surge,
            Sway,
            Heave
        }

        public enum Rotations
        {
            Roll,
            Pitch,
            Yaw
        }
    }
}
