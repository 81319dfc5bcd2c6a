/*
 * Lists Outlook task statuses 0 through 4 as an embedded interop enum; the default zero is not
 * started, and the values must match Outlook's.
 */
namespace Microsoft.Office.Interop.Outlook {
	[System.Runtime.InteropServices.TypeIdentifierAttribute("00062fff-0000-0000-c000-000000000046", "Outlook.OlTaskStatus")]
	public enum OlTaskStatus {
		
		olTaskNotStarted = 0,
		
		olTaskInProgress = 1,
		
		olTaskComplete = 2,
		
		olTaskWaiting = 3,
		
		olTaskDeferred = 4,
	}
}
