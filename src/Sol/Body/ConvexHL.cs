using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Sol.Body
{
    /// <summary>
    /// A shape which applies its transformations to a base Convex Shape for each test.
    /// A Body wraps a ConvexHL to give it velocities and positions.
    /// </summary>
    public class ConvexHL
    {
        public const float r2Pi = 1f / (2f * (float)Math.PI);
        public Convex shape;    //the convex shape to apply the transformations in the HL to
        public Vector2 pos;     //the position
        public float rot;       //the rotation
        public float scale;     //the scale
        /// <summary>
        /// With no parent, local and world are the same; Transform composes the parent onto world.
        /// </summary>
        public Matrix local;    //local transformation matrix
        public Matrix world;    //world transformation matrix
        public Quaternion lrot;
        public Quaternion wrot;

        public Vector2 Position     //return the transformed center of mass
        {
            get
            {
                return Vector2.Transform(shape.cpt, world);
            }
        }

        public Vector2 Vertex(int i)    //returns one of the vertices transformed by the world transform
        {
            return Vector2.Transform(shape.vx[i], world);
        }

        public Vector2 Axis(int i)  //returns one of the shape's axes transformed by the world transform.
        {
            // Axes are directions, so only the rotation is applied; scale and translation would
            // distort them.
            return Vector2.Transform(shape.axes[i], wrot);
        }

        public float LocalAngle(Vector2 angle) //returns the angle transformed by the inverse quarternion
        {
            // Turns a world direction into the shape's local frame, so it can be compared with the
            // shape's precomputed max angles.
            return Vector2P.Angle(Vector2.Transform(angle, Quaternion.Conjugate(wrot)));
        }

        public Vector2 LocalAngleV(Vector2 angle) //returns the angle transformed by the inverse quarternion
        {
            return Vector2.Transform(angle, Quaternion.Conjugate(wrot));
        }

        public float Max(int i)     //returns one of the shape's axis angles
        {
            return shape.max[i];
        }

        /// <summary>
        /// Recalculates the transformation matrix to update positions.
        /// </summary>
        public void UpdateLocal()
        {
            // Scale first, then rotation, then translation, the usual row-vector order in XNA.
            local = world = Matrix.CreateScale(scale) * Matrix.CreateRotationZ(rot) * Matrix.CreateTranslation(pos.X, pos.Y, 0);
            // Roll about Z matches the Z rotation of the matrix.
            lrot = wrot = Quaternion.CreateFromYawPitchRoll(0, 0, rot);
        }

        /// <summary>
        /// Applies a parent transformation to the local transformation matrix
        /// </summary>
        /// <param name="parent">The parent Matrix</param>
        public void Transform(Matrix parent, Quaternion prot)
        {
            world = local * parent;
            wrot = lrot * prot;
        }

        /// <summary>
        /// Constructs a new Hit Logic object with the specified transformational dofs.
        /// </summary>
        /// <param name="body">The Convex Shape obj.</param>
        /// <param name="position">The initial position</param>
        public ConvexHL(Convex body, Vector2 position)
        {
            shape = body; pos = position; rot = 0; scale = 1;
            UpdateLocal();
        }

        /// <summary>
        /// Calculates the projection of the corners of a shape onto a normal.
        /// Because the corners are tracked as angles, raising 2PI and lowering 2PI does not matter due to the properties of sin/cos.
        /// </summary>
        /// <param name="angle">The normal angle to project on.</param>
        /// <returns>A real number that represents the length of the vector projected onto the axis</returns>
        public float ProjLen(Vector2 angle)
        {
            // Brought into 0..2pi so that it can be compared with the max table, whose values are
            // at least -pi.
            float la = LocalAngle(angle);
            if (la < 0)
                la += MathHelper.TwoPi;

            // Starts from an estimate of the sector, as if the sides were evenly spaced, then
            // walks to the true vertex.
            int i = (int)(la * r2Pi * shape.n) % shape.n;

            if (la > Max(i))          //costs more for clockwise
            {
                // Past the last edge angle, the angle wraps around to vertex 0.
                if (la > Max(shape.n - 1))
                    return Vector2P.Project(Vertex(0) - Position, angle).Length();
                while (i < shape.n && la > Max(i))
                    i++;
                return Vector2P.Project(Vertex(i) - Position, angle).Length();
            }
            else if (la < Max(0))
                return Vector2P.Project(Vertex(0) - Position, angle).Length();
            else
            {
                while (i > 0 && la < Max(i - 1))
                    i--;
                return Vector2P.Project(Vertex(i) - Position, angle).Length();
            }
        }

        /// <summary>
        /// Gets the point that is the most extreme on the projection axis.
        /// </summary>
        /// <param name="angle">The normal angle to project on.</param>
        /// <returns>A point that is the furthest in the direction of the axis.</returns>
        public Vector2 MaxProjPt(Vector2 angle)
        {
            float la = LocalAngle(angle);
            if (la < 0)
            {
                la += MathHelper.TwoPi;
            }

            // Same vertex search as ProjLen, but it returns the world vertex instead of its
            // projected length.
            int i = (int)(la * r2Pi * shape.n) % shape.n;

            if (la > Max(i))          //costs more for clockwise
            {
                if (la > Max(shape.n - 1))
                    return Vertex(0);
                while (i < shape.n && la > Max(i))
                    i++;
                return Vertex(i);
            }
            else if (la < Max(0))
                return Vertex(0);
            else
            {
                while (i > 0 && la < Max(i - 1))
                    i--;
                return Vertex(i);
            }
        }

        /// <summary>
        /// Gets the point on the convex shape that is closest to another position.
        /// </summary>
        /// <param name="pt">The specified position to get the closest point to.</param>
        /// <returns>The point on the convex shape closest to the offset.</returns>
        public Vector2 ClosestPt(Vector2 pt)
        {
            float la = LocalAngle(pt - Position);
            if (la < 0)
            {
                la += MathHelper.TwoPi;
            }

            // Starts near the vertex whose sector faces pt, then climbs toward nearer neighbours;
            // returns a vertex, never a point on an edge.
            int i = (int)(la * r2Pi * shape.n) % shape.n;

            int j;
            float x, y, z;
            x = (Vertex(i) - pt).LengthSquared();
            y = (Vertex((i + 1) % shape.n) - pt).LengthSquared();
            z = (Vertex((i + shape.n - 1) % shape.n) - pt).LengthSquared();

            // Each loop is bounded by n steps, so ties in distance cannot loop forever.
            for (j = 0; y <= x && j < shape.n; j++)
            {
                i = (i + 1) % shape.n;
                z = x;
                x = y;
                y = (Vertex((i + 1) % shape.n) - pt).LengthSquared();
            }
            for (j = 0; z <= x && j < shape.n; j++)
            {
                i = (i + shape.n - 1) % shape.n;
                y = x;
                x = z;
                z = (Vertex((i + shape.n - 1) % shape.n) - pt).LengthSquared();
            }

            return Vertex(i);
        }


        /// <summary>
        /// Determines what projection is the furthest away from causing a collison with another shape.
        /// </summary>
        public Vector2? Collide(ConvexHL hit)
        {
            int i;
            float lj, l1;
            float min = float.MaxValue;
            Vector2 cangle = Vector2.UnitX;
            Vector2 op, forward;
            Vector2 self = Position;
            Vector2 other = hit.Position;
            // Only axes that face from the other shape toward this one are kept, so the push-out
            // vector points away from hit.
            Vector2 bkward = self - other;

            //hit other on their axes
            for (i = 0; i < hit.shape.n; i++)
            {
                forward = hit.Axis(i);
                // Projects the distance between centers onto the axis; l1 is the gap between the
                // centers along it.
                op = Vector2P.Project(other - self, forward);
                l1 = op.Length();
                if (op.X != 0 || op.Y != 0)
                    op.Normalize();
                else
                    op = forward;
                // The overlap equals the sum of the half-extents minus the gap between centers.
                // For example, 3 + 2 - 4 = 1 overlap; a value of zero or below means this axis
                // separates the shapes.
                lj = ProjLen(op) + hit.ProjLen(-op) - l1;
                if (lj <= 0)
                {
                    return null; //no collision (no more needs to be tested)
                }
                else if (lj < min && Vector2.Dot(forward, bkward) > 0)
                {
                    min = lj;
                    cangle = forward;
                }
            }

            //backwards
            for (i = 0; i < shape.n; i++)
            {
                // Own axes are negated so that they point toward hit, matching the direction of
                // hit's axes.
                forward = -Axis(i);
                op = Vector2P.Project(other - self, forward);
                l1 = op.Length();
                if (op.X != 0 || op.Y != 0)
                    op.Normalize();
                else
                    op = forward;
                lj = ProjLen(op) + hit.ProjLen(-op) - l1;
                if (lj <= 0)
                {
                    return null; //no collision (no more needs to be tested)
                }
                else if (lj < min && Vector2.Dot(forward, bkward) > 0)
                {
                    min = lj;
                    cangle = forward;
                }
            }
            // The smallest overlap times its axis gives the push-out vector; it is zero if no
            // axis faced backward, as when the centres coincide.
            return min == float.MaxValue ? Vector2.Zero : min * cangle;
        }

        public Vector2? Collide(CircleHL hit)
        {
            Vector2? c = hit.Collide(this);
            // Reverses the result so that it is given from this shape's side.
            return c.HasValue ? -c : null;
        }

        public bool Inside(Vector2 pt)
        {
            for (int i = 0; i < shape.n; i++)
            {
                Vector2 dir = Axis(i);
                // Outside if pt lies beyond any edge on the side its normal points to; a point on
                // an edge counts as inside.
                if (Vector2.Dot(dir, Vertex(i) - pt) < 0)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Returns a multiple of dir at the nearest edge hit, or float.MaxValue if the ray misses.
        /// </summary>
        public float Raycast(Vector2 pt, Vector2 dir)
        {
            float min = float.MaxValue;
            Vector2 lt, next;
            next = Vertex(0);
            // Walks the edges backwards, pairing each vertex with the next one, with a wrap to
            // vertex 0 first.
            for (int i = shape.n - 1; i >= 0; i--)
            {
                lt = Vertex(i);
                min = Math.Min(min, HitSide(lt, next, pt, dir));
                next = lt;
            }
            return min;
        }

        private float HitSide(Vector2 sa, Vector2 sb, Vector2 r, Vector2 dir)
        {
            Vector2 p = sb - sa;
            // A zero perpendicular product means the ray and edge are parallel and are counted as
            // a miss.
            float denom = Vector2P.Perp(dir, p);
            if (!denom.Equals(0))
            {
                Vector2 rp = r - sa;
                float numer = Vector2P.Perp(dir, rp);
                // t1 is the position along the edge, from 0 at sa to 1 at sb; t2 is the position
                // along the ray in units of dir.
                float t1 = numer / denom;
                if (t1 >= 0 && t1 <= 1)
                {
                    float t2 = Vector2P.Perp(p, rp) / denom;
                    if (t2 >= 0)
                        return t2;
                }
            }
            return float.MaxValue;
        }
    }
}
