/*
 * A minimal three-component vector used for great-circle distance. It provides length, dot
 * product, subtraction and negation, and computes the angle between two vectors from chord lengths
 * rather than from an arc cosine.
 */
namespace LanvoRa.TrafficCams.Helpers
{
    using System;

    public struct Vector3D
    {
        public Vector3D(double x, double y, double z)
            : this()
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; set; }

        public double Y { get; set; }

        public double Z { get; set; }

        public double Length
        {
            get
            {
                return Math.Sqrt((X * X) + (Y * Y) + (Z * Z));
            }
        }

        public static double DotProduct(Vector3D vector1, Vector3D vector2)
        {
            return (vector1.X * vector2.X) + (vector1.Y * vector2.Y) + (vector1.Z * vector2.Z);
        }

        /// <summary>
        /// Assumes unit vectors, whose chord is 2·sin(θ/2). For obtuse angles it measures the chord
        /// to the opposite vector and subtracts the result from π, which keeps precision near π.
        /// Example: for orthogonal unit vectors the dot product is 0 and the difference has length
        /// √2, so the angle is 2·asin(0.707) = π/2.
        /// </summary>
        public static double AngleBetween(Vector3D vector1, Vector3D vector2)
        {
            if (DotProduct(vector1, vector2) < 0)
            {
                Vector3D sum = -vector1 - vector2;

                return Math.PI - (2 * Math.Asin(sum.Length / 2));
            }
            else
            {
                Vector3D difference = vector1 - vector2;
                return 2 * Math.Asin(difference.Length / 2);
            }
        }

        public static Vector3D operator -(Vector3D vector1, Vector3D vector2)
        {
            return new Vector3D(vector1.X - vector2.X, vector1.Y - vector2.Y, vector1.Z - vector2.Z);
        }

        public static Vector3D operator -(Vector3D vector)
        {
            return new Vector3D(-vector.X, -vector.Y, -vector.Z);
        }
    }
}
