/*
 * Motion kinds start at 1, so the default zero value matches no member.
 */
namespace iBM_XNA
{
    public enum EMotionType
    {
        Gravity			            = 1,
        GravityFollowDir            = 2,
        Oscilating                  = 3
    }
}
