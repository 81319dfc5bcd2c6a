using System.Collections.Generic;
using System.Linq;

namespace OSTRepairWizard.RTFConversion
{
    /// <summary>
    /// Finds each style element in the raw bytes, cuts it out up to its closing '&gt;', and keeps
    /// the joined style text plus the byte span it covered.
    /// </summary>
    public class StylePortionManipulator
    {
        byte[] _rtf;
        char[] _html;
        public string _styleString;
        public int _styleStart = 0, _styleEnd = 0;
        /// <summary>
        /// Custom Constructor for the Style manipulator
        /// </summary>
        /// <param name="rtf"></param>
        public StylePortionManipulator(byte[] rtf)
        {
            _rtf = rtf;
            #region Handle Style Portions
            // Style elements and stylesheet markers are paired by index, so the loop stops at the
            // shorter list; a style element past the last marker stays in the text after the styles.
            List<int> _styleLocations = ConstantFunctions._PatternMatch(_rtf, Constants.StyleElement);
            List<int> _stylesheet = ConstantFunctions._PatternMatch(_rtf, Constants.stylesheet);
            if (_styleLocations.Count > 0 && _stylesheet.Count > 0)
            {
                // The span ends at the last stylesheet's closing '>', so every style block lies
                // between _styleStart and _styleEnd.
                _styleEnd = _EndOfStyles(_stylesheet[_stylesheet.Count - 1]);
                for (int i = 0; i < _styleLocations.Count && i < _stylesheet.Count; i++)
                {
                    // A result of 0 here means no '>' was found, and _StyleString then loops zero
                    // times unless the start is also 0.
                    int styleEnd = _EndOfStyles(_stylesheet[i]);
                    string styleString = _StyleString(_styleLocations[i], styleEnd);
                    _html = styleString.ToCharArray();
                    HTMLManipulator _manipulator = new HTMLManipulator(_html);
                    _styleString += _manipulator._ReturnStylePortion();
                }
                // The first style element marks where the text before the styles stops being
                // copied.
                _styleStart = _styleLocations[0];
            }
            #endregion
        }//End Constructor
        /// <summary>
        /// Position of the first '>' from the given start, 0 if none
        /// </summary>
        /// <param name="start"></param>
        /// <returns></returns>
        private int _EndOfStyles(int start)
        {
            int index = 0;
            // The scan runs until it finds '>' or passes the end of the buffer, and it returns 0
            // in the second case.
            for (int i = start; ; i++)
                if (i < _rtf.Length)
                {
                    if (_rtf[i] != '>')
                        continue;
                    else
                    {
                        index = i;
                        break;
                    }
                }
                else
                {
                    index = 0;
                    break;
                }
            return index;
        }//End Function
        /// <summary>
        /// STYLE
        /// </summary>
        /// <param name="start"></param>
        /// <param name="end"></param>
        /// <returns></returns>
        private string _StyleString(int start, int end)
        {
            string styleString = string.Empty;
            // Both ends are inclusive, so the closing '>' at end is part of the result.
            for (int i = start; i <= end; i++)
            {
                // Each byte is widened to a char one by one, which suits single-byte text only.
                styleString += (char)_rtf[i];
            }
            return styleString;
        }//End Function
    }//End Class
}//End Namespace
