/*
 * Adds Rectangle helpers for collision work: a signed overlap depth between two rectangles, and
 * the float midpoint of a rectangle's bottom edge.
 */
using Microsoft.Xna.Framework;
using System;

namespace Intelligence {
    public static class RectangleExtensions {
        public static Vector2 GetIntersectionDepth(this Rectangle rectA, Rectangle rectB) {
            var halfWidthA = rectA.Width / 2.0f;
            var halfHeightA = rectA.Height / 2.0f;
            var halfWidthB = rectB.Width / 2.0f;
            var halfHeightB = rectB.Height / 2.0f;

            var centroidA = new Vector2(rectA.Left + halfWidthA, rectA.Top + halfHeightA);
            var centroidB = new Vector2(rectB.Left + halfWidthB, rectB.Top + halfHeightB);

            var distanceX = centroidA.X - centroidB.X;
            var distanceY = centroidA.Y - centroidB.Y;
            var minDistanceX = halfWidthA + halfWidthB;
            var minDistanceY = halfHeightA + halfHeightB;

            // Rectangles that are apart or only touching give zero, so a zero vector means there
            // is no overlap.
            if(Math.Abs(distanceX) >= minDistanceX || Math.Abs(distanceY) >= minDistanceY)
                return Vector2.Zero;

            // The sign gives the way to push A out. A at (0,0,10,10) and B at (5,0,10,10) give
            // distanceX -5, so depthX = -10 + 5 = -5 and A moves 5 left. Equal centres take the
            // negative branch, so depthY here is -10.
            var depthX = distanceX > 0 ? minDistanceX - distanceX : -minDistanceX - distanceX;
            var depthY = distanceY > 0 ? minDistanceY - distanceY : -minDistanceY - distanceY;

            return new Vector2(depthX, depthY);
        }

        public static Vector2 GetBottomCenter(this Rectangle rect) {
            return new Vector2(rect.X + rect.Width / 2.0f, rect.Bottom);
        }

    }
}
