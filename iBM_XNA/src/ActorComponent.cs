/*
 * Declares an empty class with a parameterless constructor and no state.
 */
namespace iBM_XNA
{
    public class ActorComponent
    {
        public ActorComponent()
        {
        }
    }
}
