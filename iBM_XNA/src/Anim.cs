/*
 * Two enums, one naming animations and one naming animation states, where the same name carries
 * different numbers.
 */
namespace iBM_XNA
{
    public enum Anim
    {
        Idle = 0,
        LookRight  = 1,
        LookLeft   = 2,
        Blink      = 3,
        Shock      = 4,
        Scared     = 5,
        Happy      = 6,
    }

    /// <summary>
    /// Blink is 1 here but 3 in Anim, so the two enums' values are not interchangeable.
    /// </summary>
    public enum AnimState
    {
        Idle     = 0,
        Blink    = 1,
        Sleep    = 2,
        Shock    = 3,
        Happy    = 4,
        Scared   = 5,
    }
}
