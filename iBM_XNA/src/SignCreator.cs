/*
 * Builds a Sign, deserializes it from the archive, then calls PostLoad before returning it.
 */
namespace iBM_XNA
{
    public class SignCreator : ActorCreator
    {
        public override Actor CreateInstance(Game1 game, Archive ar)
        {
            Sign result = new Sign(game);
            result.Serialize(ar);
            result.PostLoad();
            return result;
        }
    }
}
