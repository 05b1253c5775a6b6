/*
 * Builds a Bar with a true second argument, deserializes it, then calls PostLoad.
 */
namespace iBM_XNA
{
    public class BarCreator : ActorCreator
    {
        public override Actor CreateInstance(Game1 game, Archive ar)
        {
            Bar result = new Bar(game, true);
            result.Serialize(ar);
            result.PostLoad();
            return result;
        }
    }
}
