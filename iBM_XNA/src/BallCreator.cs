/*
 * Builds a Ball for the game, reads its state from the archive, then runs PostLoad.
 */
namespace iBM_XNA
{
    public class BallCreator : ActorCreator
    {
        public override Actor CreateInstance(Game1 game, Archive ar)
        {
            Ball result = new Ball(game);
            result.Serialize(ar);
            result.PostLoad();
            return result;
        }
    }
}
