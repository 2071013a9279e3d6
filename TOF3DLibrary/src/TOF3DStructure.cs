/*
 * Defines mutable integer points in two and three dimensions, exposed as public fields.
 */
namespace TOF3DLibrary
{
    public class Integer2DPoint
    {
        public int X;
        public int Y;

        public Integer2DPoint()
        {
        }

        public void Copy(Integer2DPoint other)
        {
            this.X = other.X;
            this.Y = other.Y;
        }

        /// <summary>
        /// Compares X and Y only, so 3D points that differ just in Z still match; Copy likewise
        /// leaves Z unchanged.
        /// </summary>
        public bool DoesMatch(Integer2DPoint other)
        {
            if (X == other.X && Y == other.Y)
                return true;
            return false;
        }
    }
    public class Integer3DPoint : Integer2DPoint
    {
        public int Z;

        public Integer3DPoint() :
            base()
        {
        }
    }
}
