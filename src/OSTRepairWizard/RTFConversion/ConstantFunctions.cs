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
        /// Gets the index positions of the pattern in the given string.
        /// </summary>
        /// <param name="inputString"></param>
        /// <param name="patternString"></param>
        /// <returns></returns>
        public static List<int> _PatternMatch(string inputString, string patternString)
        {
            List<int> Index = new List<int>();
            int i = 0;
            inputString = inputString.ToLower();
            i = inputString.IndexOf(patternString, 0);
            if (i > 0)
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
