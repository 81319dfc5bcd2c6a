using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace OSTRepairWizard.RTFConversion
{
    /// <summary>
    /// Rebuilds the HTML as the text before the styles, then the cleaned style text, then
    /// everything after _styleEnd. It falls back to the bodyElement marker when no html element is
    /// found.
    /// </summary>
    public class SmartRTFToHTML
    {
        byte[] _rtf;
        /// <summary>
        /// HTMLBODY
        /// </summary>
        public string htmlBody = "";
        /// <summary>
        /// Custom Constructor for SmartRTFConvert
        /// </summary>
        /// <param name="_rtf"></param>
        public SmartRTFToHTML(byte[] _rtf)
        {
            // Any failure is reported through ShowExceptionMessage and leaves htmlBody as it was,
            // which may be empty.
            try
            {
                this._rtf = _rtf;
                int htmlStart = -1;
                StylePortionManipulator _styleManipulator = new StylePortionManipulator(_rtf);
                List<int> _htmlLocations = ConstantFunctions._PatternMatch(_rtf, Constants.htmlElement);
                char[] topArray = null, bottomArray = null;
                if (_htmlLocations.Count > 0)
                {
                    #region HTML HAS STYLE + RTFBODY PROPERTIES
                    if (!string.IsNullOrEmpty(_styleManipulator._styleString))//Style HTML
                    {
                        htmlStart = _htmlLocations[0];
                        // This copies from the html start up to the first style element, leaving
                        // that element out; nothing when htmlStart comes after _styleStart.
                        topArray = _SubArrayFunc(htmlStart, _styleManipulator._styleStart);
                        // The +1 skips the '>' that closes the last style block.
                        bottomArray = _SubArrayFunc(_styleManipulator._styleEnd + 1);
                        string top = _HTMLString(topArray);
                        string bottom = _HTMLString(bottomArray);
                        htmlBody = top + _styleManipulator._styleString + bottom;
                        htmlBody = _ReplaceTable(htmlBody);
                    }
                    else
                    {
                        htmlStart = _htmlLocations[0];
                        htmlBody = _HTMLString(_SubArrayFunc(htmlStart));
                        htmlBody = _ReplaceTable(htmlBody);
                    }
                    #endregion
                }
                else
                {
                    #region HTML HAS STYLE PROPERTIES ALONE
                    // With neither an html element nor styles, the text is taken from the first
                    // bodyElement match to the end.
                    if (string.IsNullOrEmpty(_styleManipulator._styleString))
                    {
                        _htmlLocations = ConstantFunctions._PatternMatch(_rtf, Constants.bodyElement);//Top Values
                        if (_htmlLocations.Count > 0)
                        {
                            topArray = _SubArrayFunc(_htmlLocations[0]);
                            htmlBody = _HTMLString(topArray);//Pushing Top Array - Only Just Below HTML Body String
                            htmlBody = _HTMLString(topArray);
                            htmlBody = _ReplaceTable(htmlBody);
                        }
                    }
                    else
                    {
                        _htmlLocations = ConstantFunctions._PatternMatch(_rtf, Constants.bodyElement);//Style Properties + Top Values
                        if (_htmlLocations.Count > 0)
                        {
                            htmlStart = _htmlLocations[0];
                            topArray = _SubArrayFunc(htmlStart, _styleManipulator._styleStart);
                            bottomArray = _SubArrayFunc(_styleManipulator._styleEnd + 1);
                            string top = _HTMLString(topArray);
                            string bottom = _HTMLString(bottomArray);
                            htmlBody = top + _styleManipulator._styleString + bottom;
                            htmlBody = _ReplaceTable(htmlBody);
                        }
                    }
                    #endregion
                }
            }
            catch (Exception ex)
            {
                Constants.ShowExceptionMessage(ex);
            }
        }
        /// <summary>
        /// Returns Sub Array
        /// </summary>
        /// <param name="start">Starting Point</param>
        /// <param name="end">Ending Point</param>
        /// <returns></returns>
        char[] _SubArrayFunc(int start, int end)
        {
            char[] returnArray = null;
            // When start equals end, returnArray stays null and the Array.Copy below throws. The
            // constructor catches that exception.
            if (start < end)
                returnArray = new char[end - start];
            else if (start > end)
                returnArray = new char[0];
            // When start is greater than end (a start marker after the first style element), no
            // text runs from start up to end, so the array is empty.
            Array.Copy(_rtf, start, returnArray, 0, returnArray.Length);
            return returnArray;
        }
        /// <summary>
        /// Returns Sub Array till the end of byte passed
        /// </summary>
        /// <param name="start">Starting Point</param>
        /// <returns></returns>
        char[] _SubArrayFunc(int start)
        {
            // A start past _rtf.Length gives a negative size and throws.
            char[] returnArray = new char[_rtf.Length - start];
            Array.Copy(_rtf, start, returnArray, 0, returnArray.Length);
            return returnArray;
        }
        /// <summary>
        /// HTMLBODY
        /// </summary>
        /// <param name="_array"></param>
        /// <returns></returns>
        private string _HTMLString(char[] _array)
        {
            HTMLManipulator _manipulator = new HTMLManipulator(_array);
            string val = _manipulator._ReturnHTML();
            return _ReplaceLine(val);
        }
        /// <summary>
        /// Remove Specific Lines in HTML String
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        private string _ReplaceLine(string input)
        {
            // "REPLACE" is removed first, so it is not cut down to "RE" by the removal of "PLACE".
            input = input.Replace("REPLACE", "");
            input = input.Replace("PLACE", "");
            return input;
        }//End Function
        /// <summary>
        /// Replacing Table
        /// </summary>
        /// <param name="HTMLString"></param>
        /// <returns></returns>
        private string _ReplaceTable(string HTMLString)
        {
            List<int> table = ConstantFunctions._PatternMatch(HTMLString, Constants.table), tr = ConstantFunctions._PatternMatch(HTMLString, Constants.tr);
            if (table.Count > 0 && tr.Count > 0)
                HTMLString = HTMLString.Remove(table[0], tr[0] - table[0] + 9);
            return HTMLString;
        }
    }//End Class
}//End Namespace
