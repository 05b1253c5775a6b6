/*
 * Builds a Bomb, deserializes it from the archive, then calls PostLoad before returning it.
 */
namespace iBM_XNA
{
    public class BombCreator : ActorCreator
    {
        public override Actor CreateInstance(Game1 game, Archive ar)
        {
            Bomb result = new Bomb(game);
            result.Serialize(ar);
            result.PostLoad();
            return result;
        }
    }
}
