using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Sol.Body
{
    /// <summary>
    /// The Base for a Circle.
    /// Radius and Offset are the same for all instances.
    /// </summary>
    public class Circle
    {
        /// <summary>
        /// The center offset is shared by every instance that uses this base.
        /// </summary>
        public Vector2 cpt;         //center of mass
        /// <summary>
        /// Radius in the same units as cpt, before any scale is applied.
        /// </summary>
        public float r;             //radius

        /// <summary>
        /// Constructs the Circle.
        /// </summary>
        /// <param name="center">The offset of the Center of Mass</param>
        /// <param name="radius">The radius of the circle</param>
        public Circle(Vector2 center, float radius)
        {
            cpt = center;
            r = radius;
        }
    }
}
