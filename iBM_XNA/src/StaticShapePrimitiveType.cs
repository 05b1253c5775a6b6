/*
 * Primitive kinds for static shapes: Lines is 0, Triangles is 1.
 */
namespace iBM_XNA
{
    public enum StaticShapePrimitiveType
    {
        Lines		= 0,
        Triangles	= 1
    }
}
