/*
 * Holds one layout text and, when the convert flag is set, resolves it through VariableConvert on
 * every read of Text, so values such as times or GUIDs can differ between reads.
 */
namespace VelveTia.Logging.Layout
{
    public class LayoutRenderer
    {
        private string _txt;
        private bool _wantConvert;

        public LayoutRenderer(string txt, bool wantConvert)
        {
            _txt = txt;
            _wantConvert = wantConvert;
        }

        public string Text
        {
            get
            {
                if (_wantConvert)
                {
                    return VariableConvert.ConvertVariable(_txt);
                }
                else
                {
                    return _txt;
                }
            }
            set
            {
                _txt = value;
            }
        }

    }
}
