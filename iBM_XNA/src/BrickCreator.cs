/*
 * Deserializes a Brick, then calls CreateBodyFromType with its loaded _type and false instead of
 * PostLoad.
 */
namespace iBM_XNA
{
    public class BrickCreator : ActorCreator
    {
        public override Actor CreateInstance(Game1 game, Archive ar)
        {
            Brick result = new Brick(game);
            result.Serialize(ar);
            result.CreateBodyFromType(result._type, false);
            return result;
        }
    }
}
