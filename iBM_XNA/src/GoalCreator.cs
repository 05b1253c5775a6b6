/*
 * Builds a Goal, deserializes it from the archive, then calls PostLoad before returning it.
 */
namespace iBM_XNA
{
    public class GoalCreator : ActorCreator
    {
        public override Actor CreateInstance(Game1 game, Archive ar)
        {
            Goal result = new Goal(game);
            result.Serialize(ar);
            result.PostLoad();
            return result;
        }
    }
}
