/*
 * Describes a drawable shape: its vertex array, texture index, tint, primitive type and
 * byte-valued flags.
 */
using Microsoft.Xna.Framework;

namespace iBM_XNA
{
    public class StaticShapeDef
    {
        public Vector2[] _vertices;

        public int _texture;
        public Color _color;

        public int _vertexCount;
        public uint _primitiveType;

        public byte _isALoop;
        public byte _bIsDynamic;
        public byte _bOwnVertices;

        /// <summary>
        /// Defaults are opaque white, a closed loop, static, no owned vertices and zero vertices,
        /// while _vertices stays null.
        /// </summary>
        public StaticShapeDef()
        {
            _bIsDynamic = 0;
            _vertexCount = 0;
            _color = new Color(255,255,255,255);
            _isALoop = 1;
            _bOwnVertices = 0;
        }

        ~StaticShapeDef()
        {
        }
    }
}
