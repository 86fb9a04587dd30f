using System;
using System.Linq;

using Microsoft.Xna.Framework;

namespace Sol
{
    public static class Vector2P
    {
        /// <summary>
        /// Gets the right normal of a 2D vector
        /// </summary>
        public static Vector2 RightNormal(Vector2 a)
        {
            return new Vector2(-a.Y, a.X);
        }

        /// <summary>
        /// Gets the left normal of a 2D vector
        /// </summary>
        public static Vector2 LeftNormal(Vector2 a)
        {
            return new Vector2(a.Y, -a.X);
        }

        /// <summary>
        /// Projects a vector onto a direction
        /// </summary>
        public static Vector2 Project(Vector2 v, Vector2 a)
        {
            // Gives the true projection only when a is a unit vector; otherwise it is scaled by
            // |a|².
            return Vector2.Dot(v, a) * a;
        }

        public static Vector2 Min(Vector2 a, Vector2 b)
        {
            return a.LengthSquared() < b.LengthSquared() ? a : b;
        }

        public static Vector2 Max(Vector2 a, Vector2 b)
        {
            return a.LengthSquared() > b.LengthSquared() ? a : b;
        }

        public static Vector2 InvProject(Vector2 v, Vector2 a)
        {
            float d = Vector2.Dot(v, a);
            if (d == 0) return Vector2.Zero;
            // Finds the multiple of a whose projection onto v equals v; if v is perpendicular to
            // a, it returns zero.
            return Vector2.Dot(v, v) / d * a;
        }

        /// <summary>
        /// Calculates the perpendicular dot product
        /// </summary>
        public static float Perp(Vector2 a, Vector2 b)
        {
            // This is the 2D cross product in the form b.X*a.Y - b.Y*a.X. For a=(1,0) and b=(0,1),
            // it gives -1.
            return Vector2.Dot(a, LeftNormal(b));
        }

        /// <summary>
        /// Gets the angle of a vector a from the x-axis.
        /// </summary>
        /// <param name="a">The vector to get the angle of</param>
        /// <returns>The angle in radians</returns>
        public static float Angle(Vector2 a)
        {
            return (float)Math.Atan2(a.Y, a.X);
        }

        /// <summary>
        /// Gets the angle between two vectors a from the x-axis.
        /// </summary>
        /// <param name="a">One vector.</param>
        /// <param name="b">Another vector.</param>
        /// <returns>The angle in radians between the two vectors.</returns>
        public static float Angle(Vector2 a, Vector2 b)
        {
            // Undefined (NaN) if either vector is zero, and rounding can push the argument just
            // outside -1..1.
            return (float)Math.Acos(Vector2.Dot(a, b) / (a.Length() * b.Length()));
        }

        /// <summary>
        /// Gets a unit vector at an angle a from the x-axis.
        /// </summary>
        /// <param name="a">The angle of the unit vector.</param>
        /// <returns>The unit vector.</returns>
        public static Vector2 Angle(float a)
        {
            return new Vector2((float)Math.Cos(a), (float)Math.Sin(a));
        }

        /// <summary>
        /// Gets the clockwise angle between two input angles
        /// </summary>
        public static float Angle(float a, float b)
        {
            // The result is wrapped into -pi..pi; a positive value means b lies counterclockwise
            // of a in standard axes.
            float ab = (b - a) % MathHelper.TwoPi;
            if (Math.Abs(ab) > MathHelper.Pi)
            {
                ab -= Math.Sign(ab) * 2 * MathHelper.Pi;
            }
            return ab;
        }

        /// <summary>
        /// Rotates a Vector
        /// </summary>
        /// <param name="v">The Vector</param>
        /// <param name="a">The amount in radians to rotate it</param>
        /// <returns>The rotated vector</returns>
        public static Vector2 Rotate(Vector2 v, float a)
        {
            Vector2 f = new Vector2((float)Math.Cos(a), (float)Math.Sin(a));
            // A complex multiplication by (cos a, sin a).
            return new Vector2(v.X * f.X - v.Y * f.Y, v.X * f.Y + v.Y * f.X);
        }

        /// <summary>
        /// Breaks down the vector to the x axis
        /// </summary>
        public static Vector2 XPart(Vector2 a)
        {
            a.Y = 0;
            return a;
        }

        /// <summary>
        /// Breaks down the vector to the y axis
        /// </summary>
        public static Vector2 YPart(Vector2 a)
        {
            a.X = 0;
            return a;
        }

        /// <summary>
        /// Reduces a vector by an amount
        /// </summary>
        public static Vector2 Reduce(Vector2 v, float amt)
        {
            float l = v.Length();
            // Shortens by amt but never flips direction; lengths of amt or less go to zero.
            return (l > amt ? v * ((l - amt) / l) : Vector2.Zero);
        }

        /// <summary>
        /// Adjusts a vector by an amount (same as reduce but can be negative)
        /// </summary>
        public static Vector2 Adjust(Vector2 v, float amt)
        {
            float l = v.Length();
            if (l == 0)
            {
                // A zero vector has no direction, so +X is used.
                return new Vector2(amt, 0);
            }
            return v * ((l + amt) / l);
        }

        /// <summary>
        /// Reins in a vector to have a length within bounds
        /// </summary>
        public static Vector2 LenCrop(Vector2 v, float minlen, float maxlen)
        {
            float l = v.Length();
            if (l == 0)
            {
                // A zero vector becomes minlen along +X; maxlen wins if minlen exceeds it.
                return new Vector2(minlen, 0);
            }
            return v * (Math.Min(Math.Max(l, minlen), maxlen) / l);
        }

        /// <summary>
        /// Takes the absolute value of a complex number
        /// </summary>
        public static Vector2 Abs(Vector2 a)
        {
            a.X = Math.Abs(a.X);
            a.Y = Math.Abs(a.Y);
            return a;
        }
    }
}
