/*
 * Lists Outlook busy-status values as an embedded interop enum; the numbers must stay as listed to
 * match the COM enum.
 */
namespace Microsoft.Office.Interop.Outlook {
	/// <summary>
	/// Lets the runtime treat this local enum as equivalent to Outlook's enum by the scope GUID and
	/// name.
	/// </summary>
	[System.Runtime.InteropServices.TypeIdentifierAttribute("00062fff-0000-0000-c000-000000000046", "Outlook.OlBusyStatus")]
	public enum OlBusyStatus {
		
		olFree = 0,
		
		olTentative = 1,
		
		olBusy = 2,
		
		olOutOfOffice = 3,
	}
}
