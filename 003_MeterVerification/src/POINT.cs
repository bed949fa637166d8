/*
 * Holds a pair of integer X and Y coordinates, both set by the constructor.
 */
namespace MeterVerification
{
    public struct POINT
    {
        public int X;
        public int Y;
        public POINT(int x, int y)
        {
            this.X = x;
            this.Y = y;
        }
    }
}
