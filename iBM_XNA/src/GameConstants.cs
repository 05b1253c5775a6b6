/*
 * Shared tuning constants: medal width and height, restitution, density and friction values for
 * the ball and for light and dark bodies, and the fill and border colors used for light and dark
 * shapes.
 */
using Microsoft.Xna.Framework;

namespace iBM_XNA
{
    public class GameConstants
    {
        public const float kMedal_Width = 72.0f;
        public const float kMedal_Height = 102.0f;

        public const float kBall_Restitution = 0.6f;
        public const float kBall_Density = 1.0f;
        public const float kBall_Friction = 0.05f;

        public const float kLight_Restitution = 0.3f;
        public const float kLight_Density = 0.8f;

        public const float kDark_Restitution = 0.3f;
        public const float kDark_Density = 3.0f;
        public const float kDark_WaterDensity = 3.0f;

        public static readonly Color kLightFill = new Color(216, 208, 174);
        public static readonly Color kLightBorder = new Color(188, 156, 129);
        public static readonly Color kDarkFill = new Color(128, 112, 104);
        public static readonly Color kDarkBorder = new Color(100, 84, 80);
    }
}
