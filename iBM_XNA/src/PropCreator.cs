/*
 * Builds a Prop, deserializes it from the archive, then calls PostLoad before returning it.
 */
namespace iBM_XNA
{
    public class PropCreator : ActorCreator
    {
        public override Actor CreateInstance(Game1 game, Archive ar)
        {
            Prop result = new Prop(game);
            result.Serialize(ar);
            result.PostLoad();
            return result;
        }
    }
}
