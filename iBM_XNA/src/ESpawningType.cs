/*
 * Spawning modes: Default is 0, Circular is 1.
 */
namespace iBM_XNA
{
    public enum ESpawningType
    {
         Default  = 0,
         Circular = 1
    }
}
