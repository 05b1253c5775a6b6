/*
 * Loads a bitmap-font description from a text file into a table of glyph rectangles, then lays out
 * and draws strings inside a rectangle with word wrapping and horizontal and vertical alignment.
 * ParseStreamFont reads the file line by line and hands "common", "chars" and "char" lines to
 * their interpreters. The "chars" line allocates the glyph table, so it has to come before any
 * "char" line, and the whole load has to happen before Render. Render picks a starting Y,
 * measuring first with CountNumberOfLines when the text is not top-aligned; GenerateBuffer then
 * walks the string, wraps words and calls GenerateChar for each glyph. The measuring and drawing
 * passes share the _adjustedRect and _bDoNotRender fields.
 */
using System;
using System.IO;
using Microsoft.Xna.Framework;


namespace iBM_XNA
{
    public class Font
    {
        Game1 _game;
        Charset _charset;

        /// <summary>
        /// Upper limit on how many characters of one string GenerateBuffer and ComputeLineWidth
        /// process; anything past index 511 is neither measured nor drawn.
        /// </summary>
        int _maxDisplayCharacters;
        /// <summary>
        /// Size of the glyph table, fixed at 640 by Initialize; a character code at or above this
        /// ends layout early.
        /// </summary>
        int _maxCharacters;
        /// <summary>
        /// Copy of the line height taken after loading; the layout code reads _charset.LineHeight
        /// directly instead.
        /// </summary>
        float _lineHeight;
        /// <summary>
        /// GenerateBuffer takes its starting Y from this rectangle but its X bounds from its rect
        /// argument, so Render must set this field before calling it.
        /// </summary>
        Rect2 _adjustedRect;
        /// <summary>
        /// When true, GenerateBuffer runs the full layout without drawing, which is how
        /// CountNumberOfLines measures text.
        /// </summary>
        bool _bDoNotRender;
        /// <summary>
        /// Extra pixels added after every glyph's advance and between lines; it also widens every
        /// measured word.
        /// </summary>
        public float _spacing;
        /// <summary>
        /// Texture id, cast to ETextures when each glyph is drawn.
        /// </summary>
        public int _texture;

        /// <summary>
        /// Allocates a fresh, empty glyph table, dropping any glyphs loaded before. The table
        /// always has 640 slots, so char ids 0 through 639 can be stored; the count argument does
        /// not change the size.
        /// </summary>
        void Initialize(int numCharacters)
        {

            _maxCharacters = 640;
            _charset._chars = new CharDescriptor[_maxCharacters];
        }
        /// <summary>
        /// The glyph table stays unallocated until a "chars" line is parsed, so ParseStreamFont
        /// must succeed before Render or any measuring call.
        /// </summary>
        public Font(Game1 game)
        {
            _game = game;
            _charset = new Charset();
            _maxDisplayCharacters = 512;
        }
        /// <summary>
        /// One enum serves both axes: GenerateBuffer treats Center and Right horizontally and
        /// anything else as left, while Render treats Top and Bottom vertically and anything else
        /// as centered.
        /// </summary>
        public enum Alignment
        {
            Left,
            Center,
            Right,
            Top,
            Bottom,

        }
        
        /// <summary>
        /// A null string draws nothing. For Top the text starts at rect's own Y; for the other
        /// modes the start Y moves down by spare height computed from the number of wrapped lines.
        /// </summary>
        public void Render(Rect2 rect, string str, Alignment alignmentHorizontal, Color color, Alignment alignmentVertical)
        {

            if (str == null)
                return;
            _adjustedRect = new Rect2(rect);

            int numLines;
            if (alignmentVertical == Alignment.Top)
            {

                GenerateBuffer(_adjustedRect, str, alignmentHorizontal, color, out numLines);
            }
            else if (alignmentVertical == Alignment.Bottom)
            {

                int numLinesRender = CountNumberOfLines(_adjustedRect, str, alignmentHorizontal);
                // Bottom reserves room for one line more than the counted lines. Example: height
                // 200, LineHeight 30, _spacing 2 and 3 lines give 200 - 32 * 4 = 72, so the first
                // line starts 72 pixels below the top.
                float dY = rect._size.Y - (_charset.LineHeight + _spacing) * (numLinesRender + 1);
                _adjustedRect._origin.Y += (float)Math.Floor(dY);
                GenerateBuffer(_adjustedRect, str, alignmentHorizontal, color, out numLinesRender);

            }
            else
            {
                int numLinesRender = CountNumberOfLines(rect, str, alignmentHorizontal);
                // Centered text splits the spare height evenly: height 200, a line step of 32 and
                // 3 lines give (200 - 96) * 0.5 = 52; Math.Floor keeps the origin on a whole
                // pixel.
                float dY = (rect._size.Y - (_charset.LineHeight + _spacing) * numLinesRender) * 0.5f;
                _adjustedRect._origin.Y += (float)Math.Floor(dY);
                GenerateBuffer(_adjustedRect, str, alignmentHorizontal, color, out numLinesRender);
            }
        }
        private void Render3D(Rect2 rect, string str, float depth, Alignment alignment, Color color, Alignment alignmentVertical)
        {

        }

        private bool ParseFont(string str)
        {
            return false;
        }
        /// <summary>
        /// Returns how many lines str wraps into at this width by running GenerateBuffer with
        /// drawing suppressed, then clears the flag again. It also sets _adjustedRect to rect, so
        /// the measuring pass starts at rect's own Y.
        /// </summary>
        public int CountNumberOfLines(Rect2 rect, string str, Alignment alignmentHorizontal)
        {
            _bDoNotRender = true;
            _adjustedRect = rect;
            int numLines;
            GenerateBuffer(rect, str, alignmentHorizontal, Color.White, out numLines);
            _bDoNotRender = false;
            return numLines;
        }
        /// <summary>
        /// Draws one glyph: the destination is the pen position plus the glyph's offsets, sized
        /// like the glyph, and the source is the glyph's rectangle in the font texture. A code with
        /// no glyph is drawn with the glyph for 'X' instead.
        /// </summary>
        private void GenerateChar(int c, int index, Vector2 cur, Color color)
        {
            CharDescriptor charDesc = _charset._chars[c];
            if (charDesc == null)
            {
                charDesc = _charset._chars['X'];
            }

            short rx = charDesc.X;
            short ry = charDesc.Y;
            short rw = charDesc._width;
            short rh = charDesc._height;

            short ox = charDesc.XOffset;
            short oy = charDesc.YOffset;

            Rect2 charRect = new Rect2(cur.X + ox, oy + cur.Y, rw, rh);
            Rectangle rectTex = new Rectangle(rx, ry, rw, rh);
            // The source rectangle starts one pixel above the stored glyph y.
            rectTex.Y -= 1;
            _game._renderUtils.DrawTextureRect(charRect, (ETextures)_texture, rectTex, color);

        }

        /// <summary>
        /// Returns the UTF-16 code unit at pos and sets nextPos to pos + 1, so a surrogate pair
        /// comes back as two separate codes.
        /// </summary>
        private int GetTextChar(string text, int pos, out int nextPos)
        {
            int c;
            int numBytes = 1;
            //for a very simple charset (i.e. no wack characters) just use the contents of the text rather than decoding the UTF
            c = text[pos];
            if( c == -1)
            {
                numBytes = 1;
            }
            nextPos = pos + numBytes;

            return c;
        
        }
        /// <summary>
        /// Measures the word starting at pos by summing XAdvance plus _spacing for each character
        /// up to the next separator; characters without a glyph add nothing. endWordIndex receives
        /// the separator's index, or the string length. Example: "ab cd" from 0 with advances of 10
        /// and _spacing 1 gives 22 and endWordIndex 2.
        /// </summary>
        private float ComputeWordWidth(string str, int pos, out int endWordIndex)
        {
            float wordWidth = 0;
            int index;
            int numChars = str.Length;
            for (index = pos; index < numChars && !IsWordSeparator(str[index]); )
            {
              
                int nextPos;

                int c = GetTextChar(str, index, out nextPos);
                index = nextPos;
                // A code beyond the glyph table ends the word early; index has already moved past
                // that code, so endWordIndex points after it.
                if (c >= _charset._chars.Length)
                {
                    break;
                }
                if (_charset._chars[c] != null)
                {
                    wordWidth += _charset._chars[c].XAdvance + _spacing;
                }
            }
            endWordIndex = index;
            return wordWidth;
        }
        /// <summary>
        /// Greedily measures how much of the text from pos fits on one line. The first word always
        /// counts, even when wider than maxLineWidth. Each later word is added with one space
        /// advance and _spacing, and measuring stops at the first word that would make the sum
        /// reach maxLineWidth. Example: maxLineWidth 100, space advance 10, _spacing 0, words 40,
        /// 45 and 20: 40 + 45 + 10 = 95 fits, 95 + 20 + 10 = 125 does not, so the result is 95.
        /// </summary>
        private float ComputeLineWidth(string str, int pos, float maxLineWidth)
        {

            float lineWidth = 0;
            int index;
            int numChars = str.Length;

            // first word on line 
            lineWidth += ComputeWordWidth(str, pos, out index);

            pos = index;

            // get remaining words until 
            while ((pos < numChars) && (pos < _maxDisplayCharacters))
            {
                int nextPos;
                int c = GetTextChar(str, pos, out nextPos);
                pos = nextPos;
                // A separator that is the last character has no word after it, so measuring ends.
                if (nextPos >= numChars)
                {
                    break;
                }
                if (IsWordSeparator((char)c) && (str[nextPos] != 0))
                {
                    float WordWidth = ComputeWordWidth(str, nextPos, out index);
                    pos = index;
                    // The sum is truncated to whole pixels, so fractional advances and _spacing
                    // lose their fractions here.
                    int ComposedWidth = ((int)lineWidth + (int)WordWidth + _charset._chars[(int)' '].XAdvance + (int)_spacing);
                    if (ComposedWidth < maxLineWidth)
                    {
                        lineWidth = ComposedWidth;
                    }
                    else
                    {
                        return lineWidth;
                    }
                }
            }
            return lineWidth;
        }
        /// <summary>
        /// Space, tab, newline and NUL split words; a carriage return does not, so it is measured
        /// as part of a word.
        /// </summary>
        private bool IsWordSeparator(char c)
        {
            return c == ' ' || c == '\t' || c == '\n' || c == 0;
        }

        /// <summary>
        /// Lays out str from its first character. It places the pen by alignment and advances it by
        /// each glyph. At a separator it wraps when it meets a newline or when the next word would
        /// cross the right edge, and it re-aligns each new line. numLines gets the line count and
        /// the return value is the number of characters processed; the callers in this class use
        /// only numLines.
        /// </summary>
        private int GenerateBuffer(Rect2 rect, string str, Alignment alignmentHorizontal, Color color, out int numLines)
        {
            // X comes from rect but Y from _adjustedRect, which carries Render's vertical offset.
            Vector2 pos = new Vector2(0, _adjustedRect._origin.Y);
            float width = 0;
            if (alignmentHorizontal == Alignment.Center)
            {
                width = ComputeLineWidth(str, 0, rect._size.X);
                pos.X = (float)Math.Floor(rect._origin.X + (rect._size.X - width) * 0.5f);
            }
            else if (alignmentHorizontal == Alignment.Right)
            {
                width = ComputeLineWidth(str, 0, rect._size.X);
                // Right alignment example: the same rect and line give floor(10 + 50) = 60, so the
                // line ends at the right edge.
                pos.X = (float)Math.Floor(rect._origin.X + (rect._size.X - width));
            }
            else
            {
                pos.X = (float)Math.Floor(rect._origin.X);
            }

            // Counting starts at one, so an empty string still reports one line.
            int lines = 1;
            int nextPos;
            int textPos = 0;
            int index = 0;
            int numChars = str.Length;

            while (str != null && textPos < numChars && textPos < _maxDisplayCharacters)
            {
                int c = GetTextChar(str, textPos, out nextPos);
                textPos = nextPos;
                // A code past the glyph table stops layout at once and reports zero lines, leaving
                // the rest unrendered.
                if (c >= _charset._chars.Length)
                {
                    numLines = 0;
                    return index;
                }
                // Characters without a glyph are neither drawn nor given any width, though they
                // still count toward index.
                if (_charset._chars[c] != null)
                {
                    if (!_bDoNotRender)
                    {
                        GenerateChar(c, index, pos, color);
                    }
                    pos.X += (_charset._chars[c].XAdvance + _spacing);
                }

                index++;
                // if next char is space or tab then check how wide is next world
                if (IsWordSeparator((char)c) && nextPos < numChars && (str[nextPos] != 0))
                {
                    // The next word is measured only after a separator, so a single word wider
                    // than the rectangle is never split and runs past the edge.
                    int endWordIndex;
                    float newWidth = ComputeWordWidth(str, nextPos, out endWordIndex);

                    // detect end of line and break
                    if (c == '\n' || (((pos.X - rect._origin.X) + newWidth) > rect._size.X))
                    {
                        // The line step is LineHeight plus _spacing, the same step Render uses for
                        // its vertical offset.
                        pos.Y += (_charset.LineHeight + _spacing);
                        lines++;
                        if (alignmentHorizontal == Alignment.Center)
                        {
                            // Each wrapped line is measured from the word after the separator, so
                            // it can be centered or right-aligned on its own.
                            width = ComputeLineWidth(str, nextPos, rect._size.X);
                            pos.X = (float)Math.Floor(rect._origin.X + (rect._size.X - width) * 0.5f);
                        }
                        else if (alignmentHorizontal == Alignment.Right)
                        {
                            width = ComputeLineWidth(str, nextPos, rect._size.X);
                            pos.X = (float)Math.Floor(rect._origin.X + (rect._size.X - width));
                        }
                        else
                        {
                            pos.X = (float)Math.Floor(rect._origin.X);
                        }
                    }
                }
            }

            numLines = lines;
            return index;
        }

        /// <summary>
        /// Loads the font description named by fileName through TitleContainer. The first token of
        /// each line selects its handler, and lines with other keys are skipped. Parse errors
        /// surface as exceptions from Convert or from array indexing; otherwise the method returns
        /// true.
        /// </summary>
        public bool ParseStreamFont(string fileName)
        {
            Charset charset = _charset;

            StreamReader sr = new StreamReader(TitleContainer.OpenStream(fileName));

            string line = null;

            while ((line = sr.ReadLine()) != null)
            {

                int startWord = SkipWhiteSpace(line, 0);
                int endOfWord = FindEndOfToken(line, startWord);
                string key = line.Substring(startWord, endOfWord - startWord);
                if (key == "common")
                {
                    InterpretCommon(charset, line, endOfWord);
                }
                else if (key == "chars")
                {
                    InterpretChars(charset, line, endOfWord);
                }
                else if (key == "char")
                {
                    InterpretChar(charset, line, endOfWord);

                }



            }
            _lineHeight = charset.LineHeight;
            sr.Close();

            return true;
        }

        /// <summary>
        /// Returns the index of the first character at or after start that is not a space, tab, CR
        /// or LF, or str.Length when none is left.
        /// </summary>
        private int SkipWhiteSpace(string str, int start)
        {
            int current = start;
            for (; current < str.Length; ++current)
            {
                char c = str[current];
                if (c != ' ' && c != '\t' && c != '\r' && c != '\n')
                    break;
            }
            return current;

        }

        /// <summary>
        /// Returns the index just past the token at start. A token opening with a double quote runs
        /// through its closing quote, which is included, or to the end of the line if the quote is
        /// never closed. Any other token stops at whitespace or '='. Example: in id=32 a token at 0
        /// ends at 2, before the '='.
        /// </summary>
        private int FindEndOfToken(string str, int start)
        {
            int current = start;
            if (current < str.Length && str[current] == '\"')
            {
                ++current;
                for (; current < str.Length; ++current)
                {
                    char c = str[current];
                    if (c == '\"')
                    {
                        current++;
                        break;
                    }
                }
                return current;
            }
            else
            {
                for (; current < str.Length; ++current)
                {
                    char c = str[current];
                    if (c == ' ' || c == '\t' || c == '\r' || c == '\n' || c == '=')
                        break;
                }
                return current;
            }

        }

        /// <summary>
        /// Reads key=value pairs after the "common" keyword and stores line height, base, texture
        /// size and page count in the charset. Unknown keys are skipped, and any of the five keys
        /// that are missing are stored as 0 because all five fields are written at the end.
        /// </summary>
        private void InterpretCommon(Charset charsetDesc, string str, int start)
        {
            int LineHeight = 0;
            int Base = 0;
            int ScaleW = 0;
            int ScaleH = 0;
            int Pages = 0;
            int tokenStart;
            int current = start;

            do
            {

                tokenStart = SkipWhiteSpace(str, current);
                if (tokenStart == str.Length)
                {
                    break;
                }
                current = FindEndOfToken(str, tokenStart);
                string key = str.Substring(tokenStart, current - tokenStart);

                tokenStart = SkipWhiteSpace(str, current);
                // A key not followed by '=' ends parsing of this line; the values read so far are
                // still stored.
                if (tokenStart == str.Length || str[tokenStart] != '=')
                {
                    break;
                }
                // Whitespace is allowed on both sides of '='.
                tokenStart = SkipWhiteSpace(str, tokenStart + 1);
                current = FindEndOfToken(str, tokenStart);
                string value = str.Substring(tokenStart, current - tokenStart);

                if (key == "lineHeight")
                {
                    // Convert.ToInt32 with base 10 throws FormatException for a non-numeric value,
                    // including a quoted one.
                    LineHeight = Convert.ToInt32(value, 10);
                }
                else if (key == "base")
                {
                    Base = Convert.ToInt32(value, 10);
                }
                else if (key == "scaleW")
                {
                    ScaleW = Convert.ToInt32(value, 10);
                }
                else if (key == "scaleH")
                {
                    ScaleH = Convert.ToInt32(value, 10);
                }
                else if (key == "pages")
                {
                    Pages = Convert.ToInt32(value, 10);
                }
                else if (key == "packed")
                {
                    int packed = Convert.ToInt32(value, 10);
                }

           
            } while (tokenStart != str.Length);

            charsetDesc.LineHeight=LineHeight;
            charsetDesc.Base=Base;
            charsetDesc._width=ScaleW; 
            charsetDesc._height=ScaleH;
            charsetDesc.Pages=Pages;

        }

        /// <summary>
        /// Reads the count from a "chars" line and allocates a new glyph table, so a second "chars"
        /// line discards every glyph loaded before it.
        /// </summary>
        private void InterpretChars(Charset charsetDesc, string str, int start)
        {
            //<chars count="88">
            //<char id="32"   x="569" y="1" width="0" height="0" xoffset="0" yoffset="25" xadvance="13" page="0" chnl="0" />
            int Count = 0;
            int tokenStart;
            int current = start;

            do
            {

                tokenStart = SkipWhiteSpace(str, current);
                if (tokenStart == str.Length)
                {
                    break;
                }
                current = FindEndOfToken(str, tokenStart);
                string key = str.Substring(tokenStart, current - tokenStart);

                tokenStart = SkipWhiteSpace(str, current);
                if (tokenStart == str.Length || str[tokenStart] != '=')
                {
                    break;
                }
                tokenStart = SkipWhiteSpace(str, tokenStart + 1);
                current = FindEndOfToken(str, tokenStart);
                string value = str.Substring(tokenStart, current - tokenStart);

                if (key == "count")
                {
                    Count = Convert.ToInt32(value, 10);
                }


            } while (tokenStart != str.Length);

            Initialize(Count);

        }

    
        /// <summary>
        /// Builds one glyph descriptor from a "char" line and stores it at its id. Keys missing
        /// from the line default to 0, so a line without an id overwrites slot 0, and a repeated id
        /// replaces the earlier glyph.
        /// </summary>
        private void InterpretChar(Charset charsetDesc, string str, int start)
        {
            /*
                 <char id="32" x="382" y="69" width="26" height="29" xoffset="3" yoffset="15" xadvance="19" page="0" chnl="0" />

             */
            int charId = 0;
            int x = 0;
            int y = 0;
            int width = 0;
            int height = 0;
            int xoffset = 0;
            int yoffset = 0;
            int xadvance = 0;
            int page = 0;
            int tokenStart;
            int current = start;
            string id = "id";
            string xStr = "x";
            string yStr = "y";
            string strWidth = "width";
            string strHeight = "height";
            string xOffset = "xoffset";
            string yOffset = "yoffset";
            string xadvanceStr = "xadvance";
            string pageStr = "page";
            string chnlStr = "chnl";
            do
            {
                string key="";
                string value="";
                tokenStart = SkipWhiteSpace(str, current);
                if (tokenStart == str.Length)
                {
                    break;
                }
                current = FindEndOfToken(str, tokenStart);
                key = str.Substring(tokenStart, current - tokenStart);

                tokenStart = SkipWhiteSpace(str, current);
                if (tokenStart == str.Length || str[tokenStart] != '=')
                {
                    break;
                }
                tokenStart = SkipWhiteSpace(str, tokenStart + 1);
                current = FindEndOfToken(str, tokenStart);
                value = str.Substring(tokenStart, current - tokenStart);

                if (key == id)
                {
                    charId = Convert.ToInt32(value, 10);
                }
                else if (key == xStr)
                {
                    x = Convert.ToInt32(value, 10);
                }
                else if (key == yStr)
                {
                    y = Convert.ToInt32(value, 10);
                }
                else if (key == strWidth)
                {
                    width = Convert.ToInt32(value, 10);
                }
                else if (key == strHeight)
                {
                    height = Convert.ToInt32(value, 10);
                }
                else if (key == xOffset)
                {
                    xoffset = Convert.ToInt32(value, 10);
                }
                else if (key == yOffset)
                {
                    yoffset = Convert.ToInt32(value, 10);
                }
                else if (key == xadvanceStr)
                {
                    xadvance = Convert.ToInt32(value, 10);
                }
                else if (key == pageStr)
                {
                    page = Convert.ToInt32(value, 10);
                }
                else if (key == chnlStr)
                {
                    int i=Convert.ToInt32(value, 10);
                }
                
            } while (tokenStart != str.Length);


            // Values are narrowed to short, so numbers outside -32768 to 32767 wrap around.
            CharDescriptor toAdd = new CharDescriptor();

            toAdd.X = (short)x;

            toAdd.Y = (short)y;

            toAdd._width = (short)width;

            toAdd._height = (short)height;

            toAdd.XOffset = (short)xoffset;

            toAdd.YOffset = (short)yoffset;

            toAdd.XAdvance = (short)xadvance;

            toAdd.Page = (short)page;

            // An id of 640 or more lies outside the table and throws IndexOutOfRangeException.
            charsetDesc._chars[charId] = toAdd;


        }
    }
}
