/*
 * A segment between two points, with a test that finds where two segments cross. The test writes
 * each segment as a start point plus a parameter times its direction and solves both parameters
 * with 2D cross products.
 */
using OpenTK;

namespace PrettyCurves
{
    struct Line
    {
        public Vector2 p1;
        public Vector2 p2;

        /// <summary>
        /// Same test for callers that only need the yes or no answer.
        /// </summary>
        public static bool Intersects(Line l1, Line l2)
        {
            Vector2 dummy;
            return Intersects(l1, l2, out dummy);
        }

        public static bool Intersects(Line l1, Line l2, out Vector2 intersection)
        {
            Vector2 point1 = l1.p1;
            Vector2 direction1 = l1.p2 - l1.p1;
            Vector2 point2 = l2.p1;
            Vector2 direction2 = l2.p2 - l2.p1;

            // Catches parallel and collinear pairs and zero-length segments; collinear overlapping
            // segments are therefore reported as not crossing.
            if (Cross(direction1, direction2) == 0)
            {
                //Parallel
                intersection = Vector2.Zero;
                return false;
            }
            // Example: (0,0)-(2,0) against (1,-1)-(1,1) gives a cross product of 4, t = 2 / 4 =
            // 0.5 and u = 2 / 4 = 0.5, so they cross at (1, 0).
            float t = Cross(point2 - point1, direction2) / Cross(direction1, direction2);
            float u = Cross(point2 - point1, direction1) / Cross(direction1, direction2);
            // Inclusive bounds make touching endpoints count as a crossing.
            if (0 <= t && t <= 1 && 0 <= u && u <= 1)
            {
                //Intersept
                intersection = point1 + t * direction1;
                return true;
            }
            //Niets
            intersection = Vector2.Zero;
            return false;
        }

        public Line(Vector2 p1, Vector2 p2)
        {
            this.p1 = p1;
            this.p2 = p2;
        }

        /// <summary>
        /// The z part of the 3D cross product; its sign gives the turn direction from p1 to p2, and
        /// zero means the vectors are parallel.
        /// </summary>
        private static float Cross(Vector2 p1, Vector2 p2)
        {
            return p1.X * p2.Y - p1.Y * p2.X;
        }

    }
}
