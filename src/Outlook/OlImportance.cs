/*
 * Lists Outlook importance levels as an embedded interop enum; the default zero is low, not
 * normal.
 */
namespace Microsoft.Office.Interop.Outlook {
	[System.Runtime.InteropServices.TypeIdentifierAttribute("00062fff-0000-0000-c000-000000000046", "Outlook.OlImportance")]
	public enum OlImportance {
		
		olImportanceLow = 0,
		
		olImportanceNormal = 1,
		
		olImportanceHigh = 2,
	}
}
