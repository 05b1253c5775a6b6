/*
 * Builds a Bonus, deserializes it from the archive, then calls PostLoad before returning it.
 */
namespace iBM_XNA
{
    public class BonusCreator : ActorCreator
    {
        public override Actor CreateInstance(Game1 game, Archive ar)
        {
            Bonus result = new Bonus(game);
            result.Serialize(ar);
            result.PostLoad();
            return result;
        }
    }
}
