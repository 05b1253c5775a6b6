/*
 * Two modes stored as int: Edit is 0 and Simulation is 1.
 */
namespace iBM_XNA
{
    public enum GameMode : int
    {
        Edit   = 0,
        Simulation = 1
    }
}
