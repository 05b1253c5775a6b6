/*
 * Brick kinds: Static is 0, Heavy is 1, Light is 2.
 */
namespace iBM_XNA
{
    public enum EBrickType
    {
        Static = 0,
        Heavy  = 1,
        Light  = 2,
    }
}
