using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Sol.Body
{
    /// <summary>
    /// The location-independent base of a polygon.
    /// Provides its vertices and precalculates its axes for collision detection.
    /// Separated from a Body because one can optimize by only using one base instance for each constantly used shape.
    /// </summary>
    public class Convex
    {
        /// <summary>
        /// Converts radians to turns: angle * r2Pi * n gives the index of the side whose sector the
        /// angle lies in.
        /// </summary>
        public const float r2Pi = 1f / (2f * (float)Math.PI);
        public Vector2 cpt; //the weighted centerpoint
        public Vector2[] vx; //the vertices of the shape (starting on the right)
        public Vector2[] axes;   //the normals of the lines of the shape. (seperate axis theorem says if no lines from box A can be put between box B, they aren't intersecting)
        /// <summary>
        /// Holds the edge normal angles in increasing order; an angle that wraps past pi gets 2pi
        /// added, so the list stays monotonic for searches.
        /// </summary>
        public float[] max; //the maximum angle to best signify that a part generates the axis (overlap causes some at nearly the same angle)
        public int n;   //the number of sides on the shape.

        /// <summary>
        /// Polygon Constructor.  Accepts the offset as well as the vertices.
        /// Automatically calculates the center of mass.
        /// </summary>
        /// <param name="offset">The displacement of the constructed shape from its vertices</param>
        /// <param name="vertices">The vertices of the shape</param>
        public Convex(Vector2 offset, Vector2[] vertices)
        {
            // Needs at least one vertex; the vertices are taken to be convex and in a consistent
            // winding order.
            cpt = new Vector2();
            n = vertices.Length;
            int i;
            int r = 0;
            float maxX = vertices[0].X;
            for (i = 0; i < n; i++)
            {
                cpt += vertices[i];
                if (vertices[i].X > maxX)
                {
                    r = i; maxX = vertices[i].X;
                }
            }
            cpt /= n;
            // Moves the shape so that its centroid lands at the given offset; a vertex average
            // with equal weights, not an area centroid.
            offset -= cpt;
            cpt += offset;
            vx = new Vector2[n];
            int j;
            // Rotates the list so that it starts at the rightmost vertex. For vertices 0..4 with
            // r=2, the order becomes 2,3,4,0,1.
            for (i = 0, j = r; j < n; j++, i++)
            {
                vx[i] = vertices[j] + offset;
            }
            for (j = 0; i < n; i++, j++)
            {
                vx[i] = vertices[j] + offset;
            }
            axes = new Vector2[n];
            max = new float[n];
            for (i = 0; i < n - 1; i++)
            {
                // Each axis is the unit normal of the edge from vx[i] to vx[i+1].
                axes[i] = Vector2.Normalize(Vector2P.LeftNormal(vx[i + 1] - vx[i]));
                max[i] = Vector2P.Angle(axes[i]);
                if (i > 0 && max[i] < max[i - 1]) { max[i] += MathHelper.TwoPi; }
            }
            // The closing edge runs from the last vertex back to the first.
            axes[i] = Vector2.Normalize(Vector2P.LeftNormal(vx[0] - vx[i]));
            max[i] = Vector2P.Angle(axes[i]);
            // With n of 1 this reads max[-1] and throws.
            if (max[i] < max[i - 1]) { max[i] += MathHelper.TwoPi; }
        }

        /// <summary>
        /// Polygon Constructor.
        /// Automatically calculates the center of mass.
        /// </summary>
        /// <param name="vertices">The vertices of the shape</param>
        public Convex(Vector2[] vertices)
        {
            cpt = new Vector2();
            n = vertices.Length;
            int i;
            int r = 0;
            float maxX = vertices[0].X;
            for (i = 0; i < n; i++)
            {
                cpt += vertices[i];
                if (vertices[i].X > maxX)
                {
                    r = i; maxX = vertices[i].X;
                }
            }
            cpt /= n;
            vx = new Vector2[n];
            int j;
            for (i = 0, j = r; j < n; i++, j++)
            {
                vx[i] = vertices[j];
            }
            for (j = 0; i < n; i++, j++)
            {
                vx[i] = vertices[j];
            }
            axes = new Vector2[n];
            max = new float[n];
            for (i = 0; i < n - 1; i++)
            {
                axes[i] = Vector2.Normalize(Vector2P.LeftNormal(vx[i + 1] - vx[i]));
                max[i] = Vector2P.Angle(axes[i]);
                if (i > 0 && max[i] < max[i - 1]) { max[i] += MathHelper.TwoPi; }
            }
            axes[i] = Vector2.Normalize(Vector2P.LeftNormal(vx[0] - vx[i]));
            max[i] = Vector2P.Angle(axes[i]);
            if (max[i] < max[i - 1]) { max[i] += MathHelper.TwoPi; }
        }
    }
}
