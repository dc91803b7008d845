/*
 * Provides a forward-only character cursor over a string. Peek and Read return the next character
 * as an int, or -1 at the end. Only Read advances the position.
 */
namespace VelveTia.Logging.Layout
{
    public class Token
    {
        string _text;
        int _pos;

        public Token(string text)
        {
            _text = text;
            _pos = 0;
        }

        public int Peek()
        {
            if (_pos < _text.Length) return _text[_pos];
            return -1;
        }

        public int Read()
        {
            if (_pos < _text.Length) return _text[_pos++];
            return -1;
        }

        public int Position
        {
            get { return _pos; }
        }

        public string Substring(int p0, int p1)
        {
            // Takes an end-exclusive range, so Substring(2, 5) returns the three characters at
            // positions 2 to 4.
            return _text.Substring(p0, p1 - p0);
        }

    }

}
