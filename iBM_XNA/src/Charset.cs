using System.Xml.Serialization;

namespace iBM_XNA
{
    /// <summary>
    /// Per-glyph data: X, Y, size, draw offsets, advance and page index.
    /// </summary>
    public class CharDescriptor
    {
        public short X;

        public short Y;

        public short _width;

        public short _height;

        public short XOffset;

        public short YOffset;

        public short XAdvance;

        public short Page;

        public CharDescriptor() { }
    }

    /// <summary>
    /// Font-wide metrics plus the glyph table. XmlSerializer needs these public fields and the
    /// parameterless constructor to fill it.
    /// </summary>
    public class Charset
    {
        // Text line height in pixels
        public int LineHeight;

        // number of pixels from the absolute top of the line to the base of the characters.
        public int Base;

        public int _width;

        public int _height;

        public int Pages;

        // Character data array
        public CharDescriptor[] _chars;

        public Charset() { }
    }
}
