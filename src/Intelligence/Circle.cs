/*
 * Tests a circle, held as a centre and radius, against an axis-aligned rectangle by finding the
 * rectangle's point nearest the centre and comparing squared distances.
 */
using Microsoft.Xna.Framework;

namespace Intelligence {
    struct Circle {
        public Vector2 Center;
        public float Radius;

        public Circle(Vector2 position, float radius) {
            Center = position;
            Radius = radius;
        }

        public bool Intersects(Rectangle rectangle) {

            // Clamping finds the rectangle's nearest point: with centre (0,0), radius 5 and a
            // rectangle whose top-left is (3,4), that point is (3,4), the squared distance is 25,
            // which is not below 25, so touching returns false.
            Vector2 v = new Vector2(MathHelper.Clamp(Center.X, rectangle.Left, rectangle.Right),
                                    MathHelper.Clamp(Center.Y, rectangle.Top, rectangle.Bottom));
            Vector2 direction = Center - v;
            float distanceSquared = direction.LengthSquared();

            // A centre on or inside the rectangle gives distance 0, which counts as overlap too.
            return (distanceSquared < Radius * Radius);
        }
    }
}
