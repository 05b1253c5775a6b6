/*
 * Builds a Balloon, deserializes it from the archive, then calls PostLoad before returning it.
 */
namespace iBM_XNA
{
    public class BalloonCreator : ActorCreator
    {
        public override Actor CreateInstance(Game1 game, Archive ar)
        {
            Balloon result = new Balloon(game);
            result.Serialize(ar);
            result.PostLoad();
            return result;
        }
    }
}
