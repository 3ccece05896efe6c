/*
 * Holds a long time value T with X and Y doubles, all set by the constructor and still writable
 * through public setters.
 */
namespace MotorSkill
{
    class Point
    {
        public long T
        {
            get;
            set;
        }

        public double X
        {
            get;
            set;
        }

        public double Y
        {
            get;
            set;
        }

        public Point(long T, double X, double Y)
        {
            this.T = T;
            this.X = X;
            this.Y = Y;
        }
    }
}
