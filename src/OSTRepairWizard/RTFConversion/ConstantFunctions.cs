using System;
using System.Collections.Generic;

namespace OSTRepairWizard.RTFConversion
{
    public class ConstantFunctions
    {
        public ConstantFunctions()
        {

        }

        /// <summary>
        /// Makes a string of the given characters.
        /// </summary>
        public static string _ConvertToString(char[] input)
        {
            // A null input gives an empty string rather than an exception.
            if (input == null)
                return "";
            return new string(input);
        }

        /// <summary>
        /// Gets the index positions of the pattern in the given bytes, each byte read as one
        /// character.
        /// </summary>
        public static List<int> _PatternMatch(byte[] input, string patternString)
        {
            // Each byte maps to the char with the same code, so the indexes returned are byte
            // offsets.
            char[] chars = new char[input.Length];
            for (int i = 0; i < input.Length; i++)
                chars[i] = (char)input[i];
            return _PatternMatch(new string(chars), patternString);
        }

        /// <summary>
        /// Gets the index positions of the pattern in the given string.
        /// </summary>
        /// <param name="inputString"></param>
        /// <param name="patternString"></param>
        /// <returns></returns>
        public static List<int> _PatternMatch(string inputString, string patternString)
        {
            List<int> Index = new List<int>();
            inputString = inputString.ToLower();
            int i = inputString.IndexOf(patternString, 0);
            if (i >= 0)
            {
                Index.Add(i);
            }
            while (i != -1 && i + 8 < inputString.Length)
            {
                i = inputString.IndexOf(patternString, i + 8);
                if (i > 0)
                {
                    Index.Add(i);
                }
            }

            return Index;
        }
    }
}
