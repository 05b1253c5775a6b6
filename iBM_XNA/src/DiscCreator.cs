/*
 * Deserializes a Disc, then calls CreateBodyFromType with its loaded _type instead of PostLoad.
 */
namespace iBM_XNA
{
    public class DiscCreator : ActorCreator
    {
        public override Actor CreateInstance(Game1 game, Archive ar)
        {
            Disc result = new Disc(game);
            result.Serialize(ar);
            result.CreateBodyFromType(result._type);
            return result;
        }
    }
}
