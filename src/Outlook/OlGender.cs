/*
 * Lists Outlook gender values as an embedded interop enum; zero means unspecified, which is also
 * the default.
 */
namespace Microsoft.Office.Interop.Outlook {
	[System.Runtime.InteropServices.TypeIdentifierAttribute("00062fff-0000-0000-c000-000000000046", "Outlook.OlGender")]
	public enum OlGender {
		
		olUnspecified = 0,
		
		olFemale = 1,
		
		olMale = 2,
	}
}
