/*
 * Strips control markup from an RTF character array by overwriting it in place with '~'. It then
 * turns the array into a string and removes two strings looked up in StringTable. Both public
 * passes reset the shared cursor and scan the whole array. _ReturnHTML also masks HYPERLINK
 * keywords and their quoted targets wherever they appear. Because the array is changed in place, a
 * second pass works on text that is already masked.
 */
using StringResources;
using OSTRepairWizard;
using System;


namespace OSTRepairWizard.RTFConversion
{
	public class HTMLManipulator
	{
		/// <summary>
		/// This is the caller's own array, not a copy, so the caller sees every masked character.
		/// </summary>
		private char[] rtf;

		/// <summary>
		/// The helpers advance this cursor, and the scan loops add one more after each step.
		/// </summary>
		private int position = 0;

		public HTMLManipulator(char[] _rtf)
		{
			rtf = _rtf;
		}

		private string BuildResult()
		{
			string text = ConstantFunctions._ConvertToString(rtf);
			text = text.Replace(StringTable.GetString(19248), "");
			return text.Replace(StringTable.GetString(17832), "");
		}

		/// <summary>
		/// Expects position at an 'H'; matches only where all nine characters lie in the buffer.
		/// </summary>
		private void RemoveHyperlink()
		{
			if (position + 8 < rtf.Length && rtf[position] == 'H' && rtf[position + 1] == 'Y' && rtf[position + 2] == 'P' && rtf[position + 3] == 'E' && rtf[position + 4] == 'R' && rtf[position + 5] == 'L' && rtf[position + 6] == 'I' && rtf[position + 7] == 'N' && rtf[position + 8] == 'K')
			{
				rtf[position] = '~';
				rtf[position + 1] = '~';
				rtf[position + 2] = '~';
				rtf[position + 3] = '~';
				rtf[position + 4] = '~';
				rtf[position + 5] = '~';
				rtf[position + 6] = '~';
				rtf[position + 7] = '~';
				rtf[position + 8] = '~';
				// After masking the keyword, masks everything through the second double quote,
				// covering the quoted link target, and leaves position just past it (or at the end of
				// the buffer when fewer than two quotes follow).
				int quotes = 0;
				while (quotes < 2 && position < rtf.Length)
				{
					if (rtf[position] == '"')
					{
						quotes++;
					}
					rtf[position] = '~';
					position++;
				}
			}
		}

		/// <summary>
		/// If the next character is a brace, this masks the current character and steps onto the
		/// brace, and the caller's increment then skips it. For example, with "\{" the '\' is
		/// masked and the '{' is kept. Otherwise it returns true for a lone brace, which is left
		/// unmasked, and false for a backslash. A read past the end at the last character is caught
		/// and returns false.
		/// </summary>
		private bool RemoveEscapedBrace()
		{
			try
			{
				if (rtf[position + 1] != '{' && rtf[position + 1] != '}')
				{
					if (rtf[position] != '{' && rtf[position] != '}')
					{
						return false;
					}
					return true;
				}
				rtf[position] = '~';
				position++;
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		private bool IsControlCharacter()
		{
			if (position >= rtf.Length || rtf[position] != '{' && rtf[position] != '}' && rtf[position] != '\\')
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Masks characters up to the next space, '&lt;' or '/', which is itself left alone. It
		/// also checks for a hyperlink at each step. An exception is shown through
		/// Constants.ShowExceptionMessage rather than thrown.
		/// </summary>
		private void RemoveControlWord()
		{
			try
			{
				if (position < rtf.Length)
				{
					while (rtf[position] != ' ' && rtf[position] != '<' && rtf[position] != '/')
					{
						RemoveHyperlink();
						rtf[position] = '~';
						position++;
						if (position >= rtf.Length)
						{
							break;
						}
					}
					rtf[position - 1] = '~';
				}
			}
			catch (Exception ex)
			{
				Constants.ShowExceptionMessage(ex);
			}
		}

		public string _ReturnHTML()
		{
			position = 0;
			while (position < rtf.Length)
			{
				RemoveHyperlink();
				if (IsControlCharacter() && !RemoveEscapedBrace())
				{
					RemoveControlWord();
				}
				position++;
			}
			return BuildResult();
		}

		public string _ReturnStylePortion()
		{
			position = 0;
			while (position < rtf.Length)
			{
				if (IsControlCharacter() && !RemoveEscapedBrace())
				{
					RemoveControlWord();
				}
				position++;
			}
			return BuildResult();
		}
	}
}
