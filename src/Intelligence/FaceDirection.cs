/*
 * Horizontal facing, with values -1 and 1 matching the sign of direction.
 */
namespace Intelligence
{
    internal enum FaceDirection
    {
        Left = -1,
        Right = 1
    }
}
