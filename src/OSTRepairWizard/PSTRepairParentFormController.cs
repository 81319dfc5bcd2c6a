/*
 * Opens a file chosen by its index in _FilesList as a PSTRepairReader, hands its folder tree to
 * the caller, and turns folder contents and email parts into list rows and display strings.
 * _PstObj is the shared state: _GetPSTItemsFromFile replaces it, _PSTNodeClickDisplay reads it by
 * ref through PSTRepairMessageItems, and _CloseFileHandles disposes it. A file therefore has to be
 * loaded before its nodes are shown. Errors while loading or closing are reported through
 * Constants.ShowExceptionMessage and are not thrown on to the form.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using OSTRepairWizard;
using OSTRepairWizard.RawReader;
using System.Linq;
using OSTRepairWizard.GUI;

// Class that controls the entire functionality of the main form

namespace OSTRepairWizard
{
	public class PSTRepairParentFormController
	{
		/// <summary>
		/// all file(os/both/windows) bytes are stored
		/// </summary>
		public List<PSTRepairFileStructure> _FilesList;
		/// <summary>
		/// initial tree node value. This was used when we are using NAPItems instead of BTH tree items
		/// </summary>
		public TreeNode _PstTreeNode;
		/// <summary>
		/// Pst low level API object
		/// </summary>
		public PSTRepairReader _PstObj;
		/// <summary>
		/// Passed unchanged to PSTRepairParentFormSubController, which builds the binary reader for
		/// the selected entry.
		/// </summary>
		public object _ObjFS;
		public string _driveName;
		public string _partitionName;
		public string _machineName;
		public bool _readDiskFlag;
		/// <summary>
		/// Assigned as the Name of every list row built in _PSTNodeClickDisplay.
		/// </summary>
		string pstItemName = "pst";
		/// <summary>
		/// Returned by _GetPSTEmailBody when no HTML, RTF or text body exists, so that method never
		/// returns null or an empty string.
		/// </summary>
		public string emptyHTMLString = "<html>empty body</html>";

		public PSTRepairParentFormController()
		{
		}

		/// <summary>
		/// Disposes the current reader if one is loaded. The switch has only a default case, so
		/// every file type takes the same path. The field still holds its reference after disposal.
		/// </summary>
		public void _CloseFileHandles()
		{
			try
			{
				if(_PstObj != null)
				{
					switch(Constants.FileType){
						default:
							_PstObj.DisposePSTObject();
							break;
					}
				}
			}
			catch(Exception ex)
			{
				Constants.ShowExceptionMessage(ex);
			}
		}

		/// <summary>
		/// Builds one display item per attachment by concatenating the name, a size label, the raw
		/// size value and " kB". For example, "report.pdf" with size 2048 gives "report.pdf
		/// Size:2048 kB". An attachment without a file name is labelled by its position, so a
		/// nameless third attachment becomes "2". Each item keeps its attachment object so that
		/// _LoadPSTAttachment can read the data later.
		/// </summary>
		public System.Collections.Generic.List<PSTRepairCustomAttachmentItem> _GetPSTEmailAttachments(PSTRepairEmailItemsReader pstEmail)
		{
			System.Collections.Generic.List<PSTRepairCustomAttachmentItem> AttachmentItems = new System.Collections.Generic.List<PSTRepairCustomAttachmentItem>();
			System.Collections.Generic.List<PSTRepairEmailAttachments> PstEmailAttachments = pstEmail.GetAttachments();

			for(int i = 0; i < PstEmailAttachments.Count; i++)
			{
				PSTRepairEmailAttachments attach = PstEmailAttachments[i];
				string attachFilename = attach.GetAttachmentFileName();
				if(attachFilename == null)
				{
					attachFilename = i.ToString();
				}

				long AttachSize = attach.GetAttachmentSize();
				object[] stringArray = new object[] {
						attachFilename,
						"   Size:",
						AttachSize,
						" kB"
					};
				PSTRepairCustomAttachmentItem item;
				item = new PSTRepairCustomAttachmentItem(string.Concat(stringArray));
				item.emailAttachment = attach;
				AttachmentItems.Add(item);
			}
			return AttachmentItems;
		}

		/// <summary>
		/// Tries HTML, then RTF, then plain text, and takes the first that is neither null nor
		/// empty. If all three are empty, it falls back to emptyHTMLString.
		/// </summary>
		public string _GetPSTEmailBody(PSTRepairEmailItemsReader email)
		{
			// Return email body (if any)
			string EmailBody = null;

			EmailBody = email.GetHTMLBody();
			if (string.IsNullOrEmpty(EmailBody))
			{
				EmailBody = email.GetRTFBody();
			}
			if (string.IsNullOrEmpty(EmailBody))
			{
				EmailBody = email.GetTextBody();
			}
			if (string.IsNullOrEmpty(EmailBody))
			{
				EmailBody = emptyHTMLString; //no email body found
			}

			return EmailBody;
		}


		/// <summary>
		/// Returns three lines joined by Environment.NewLine: sender, recipients and subject, each
		/// after its label.
		/// </summary>
		public string _GetPSTEmailHeader(PSTRepairEmailItemsReader pstEmail)
		{
			// Return email header for Email (if any)
			string fromLabel = "From: ";
			Font staticFont = new Font(fromLabel, 12, FontStyle.Bold);
			string toLabel = "to: ";
			string subjectLabel = "Subject: ";
			return fromLabel + pstEmail.GetFrom() + System.Environment.NewLine + toLabel + pstEmail.GetTo() + System.Environment.NewLine + subjectLabel + pstEmail.GetEmailSubject();
		}

		/// <summary>
		/// Returns null when loading failed or the entry was not a PST, because
		/// _GetPSTItemsFromFileParam clears _PstObj before it does anything else.
		/// </summary>
		public PSTRepairCustomTreeNode _GetPSTItemsFromFile(string clickedItemName)
		{
			_GetPSTItemsFromFileParam(clickedItemName);
			return _PstObj == null ? null : _PstObj.PstTree;
		}

		/// <summary>
		/// Only the file-name part of the stored name is kept. If the resulting full path does not
		/// start with the temp folder, the method returns without writing anything. FileMode.Create
		/// overwrites an existing temp file of the same name, and any failure is shown in a message
		/// box.
		/// </summary>
		public void _LoadPSTAttachment(PSTRepairCustomAttachmentItem attachmentItem)
		{
			byte[] attachData = attachmentItem.emailAttachment.GetAttachmentData();
			string attachFile = attachmentItem.emailAttachment.GetAttachmentFileName();
			try
			{
				MemoryStream attachStream = new MemoryStream(attachData);

				// Create the stream- Create file in Temp folder & move binary contents to it
				string tempFolder = Path.GetFullPath(Path.GetTempPath());
				attachFile = Path.GetFullPath(Path.Combine(tempFolder, Path.GetFileName(attachFile)));
				if (!attachFile.StartsWith(tempFolder, StringComparison.OrdinalIgnoreCase))
				{
					return;
				}
				FileStream newFileStream = new FileStream(attachFile, FileMode.Create, FileAccess.ReadWrite);
				newFileStream.Write(attachData, 0, attachData.Length);
				// Write the entire contents into file
				newFileStream.Flush();
				// Flush the binary data
				newFileStream.Close();
				newFileStream.Dispose();

				// Open the attachment -Launch the associated program to open the attachment
				Process exportedAttach = Process.Start(attachFile);
			}
			catch(Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
		}

		/// <summary>
		/// Because _PstObj is cleared first, any failure below leaves no reader behind. This covers
		/// a non-numeric name, an index outside _FilesList and a reader error. An entry whose type
		/// is not PST also leaves _PstObj null.
		/// </summary>
		private void _GetPSTItemsFromFileParam(string clickedItemName)
		{
			try
			{
				_PstObj = null;
				int Index = Convert.ToInt32(clickedItemName);

				PSTRepairFileStructure pstFileStructure = _FilesList[Index];
				if(pstFileStructure.pstFile.fileType == PSTRepairOutlookFileTypes.PST)
				{
					
					switch(Constants.FileType){
						default:
						{
							OSTRepairWizard.RawReader.PSTRepairFileReader objFileReader = null;
							PSTRepairParentFormSubController subController = new PSTRepairParentFormSubController(_ObjFS);
							// The sub-controller builds the binary reader for entry Index from the
							// shared list, using _ObjFS.
							objFileReader = subController.GetBinaryReaderFromFile(_FilesList, Index);
							_PstObj = new PSTRepairReader(objFileReader, pstFileStructure.pstFile.pstObj, PSTRepairOutlookFileTypes.PST);
							if(Constants.Storagefile)
							{
								_HandleStorageFilePST(pstFileStructure.RecordKey);
							}
							break;
						}
					}
				}
			}
			catch(Exception ex)
			{
				Constants.ShowExceptionMessage(ex);
			}
		}

		/// <summary>
		/// ReadRecord receives _PstObj by ref and may change it. SetEncryptionType then runs on
		/// whatever reference ReadRecord leaves in place.
		/// </summary>
		private void _HandleStorageFilePST(string readprofileRecordKey)
		{
			StorageFile.ReadRecord(readprofileRecordKey, ref _PstObj); //'1050 storage file fix
			_PstObj.SetEncryptionType();
		}

		/// <summary>
		/// Adds one row for each email, contact, appointment or task in the folder and reports
		/// through pstItemType which kind dominates. Items of any other type are counted in
		/// typesList but get no row. A null item gives null with type None. A folder with no items
		/// gives an empty list with type None.
		/// </summary>
		public System.Collections.Generic.List<PSTRepairCustomListItem> _PSTNodeClickDisplay(PSTRepairTreeItem item, out PSTRepairItemType pstItemType)
		{
			// Get the list items for PSTRepairTreeItem object
			pstItemType = PSTRepairItemType.None;

			if(item == null)
			{
				return null;
			}
			else
			{
				System.Collections.Generic.List<PSTRepairItemType> typesList = new System.Collections.Generic.List<PSTRepairItemType>();

				PSTRepairMessageItems pstFolderItems = new PSTRepairMessageItems(ref _PstObj, item);

				System.Collections.Generic.List<PSTRepairCustomListItem> listItemsAdd = new System.Collections.Generic.List<PSTRepairCustomListItem>();

				if(pstFolderItems.EmailItems != null)
				{
					for(int i = 0; i < pstFolderItems.EmailItems.Count; i++)
					{
						// Loop through all email items of a folder
						pstItemType = pstFolderItems.GetPSTObjectType(pstFolderItems.EmailItems[i]);
						// Until the vote below, pstItemType holds only the type of the last item
						// seen.
						typesList.Add(pstItemType);
						PSTRepairCustomListItem eachItem = null;

						if(pstItemType == PSTRepairItemType.Email)
						{
							// Email
							PSTRepairEmailItemsReader eMailItem = new PSTRepairEmailItemsReader(ref pstFolderItems, pstFolderItems.EmailItems[i]);
							long EmailSize = eMailItem.GetEmailSize();
							string subject = eMailItem.GetEmailSubject();
							string receivedTo = eMailItem.GetTo();
							string time = eMailItem.GetSentTime();
							string sender = eMailItem.GetFrom();
							eachItem = new PSTRepairCustomListItem(sender, receivedTo, subject, time, EmailSize.ToString(), PSTRepairItemType.Email);
							eachItem.Name = pstItemName;
							eachItem._EmailItem = eMailItem;
							listItemsAdd.Add(eachItem);
						}
						else if(pstItemType == PSTRepairItemType.Contact)
						{
							// Contact
							PSTRepairContactReader contact = new PSTRepairContactReader(pstFolderItems.EmailItems[i]);
							string name = contact.FullName;
							string email = contact.Email1Address;
							string workphone = contact.Business2TelephoneNumber;
							string homephone = contact.Home2TelephoneNumber;
							string creationTime = contact.CreationTime;
							eachItem = new PSTRepairCustomListItem(name, email, workphone, homephone, creationTime, PSTRepairItemType.Contact);
							eachItem.Name = pstItemName;
							eachItem._Contact = contact;
							listItemsAdd.Add(eachItem);
						}
						else if(pstItemType == PSTRepairItemType.Appointment)
						{
							// Appointment
							PSTRepairAppointmentReader appointment = new PSTRepairAppointmentReader(pstFolderItems.EmailItems[i]);
							string start = appointment.GetAppointmentStartDate;
							string end = appointment.GetAppointmentEndDate;
							string subject = appointment.GetAppointmentSubject;
							string location = appointment.GetAppointmentLocation;
							string modifiedDate = appointment.GetAppointmentModifiedDate;
							eachItem = new PSTRepairCustomListItem(start, end, subject, location, modifiedDate, PSTRepairItemType.Appointment);
							eachItem.Name = pstItemName;
							eachItem._Appointment = appointment;
							listItemsAdd.Add(eachItem);
						}
						else if(pstItemType == PSTRepairItemType.Task)
						{
							// Task
							PSTRepairTaskReader task = new PSTRepairTaskReader(pstFolderItems.EmailItems[i]);
							string start = task.TaskStartDate;
							string due = task.TaskDueDate;
							string subject = task.TaskSubject;
							string modifiedDate = task.TaskModifiedTime.ToString();
							eachItem = new PSTRepairCustomListItem(start.ToString(), due.ToString(), subject, modifiedDate, PSTRepairItemType.Task);
							eachItem.Name = pstItemName;
							eachItem._Task = task;
							listItemsAdd.Add(eachItem);
						}
					}
				}

				// /////////// check whether having for most email, contact, appointment, task. whoever having more will be the typeitem
				int emailCount = 0;
				int contactCount = 0;
				int taskCount = 0;
				int appointmentCount = 0;
				for(int i = 0; i < typesList.Count; i++)
				{
					if(typesList[i] == PSTRepairItemType.Email)
					{
						emailCount += 1;
					}
					else if(typesList[i] == PSTRepairItemType.Contact)
					{
						contactCount += 1;
					}
					else if(typesList[i] == PSTRepairItemType.Appointment)
					{
						appointmentCount += 1;
					}
					else if(typesList[i] == PSTRepairItemType.Task)
					{
						taskCount += 1;
					}
				}

				// A type wins only if its count is strictly greater than each of the other three.
				// On a tie no branch runs, and pstItemType keeps the last item's type. For
				// example, 3 emails and 1 contact give Email, while 2 emails and 2 contacts with a
				// contact last stay Contact.
				if((emailCount > contactCount) && (emailCount > taskCount) && (emailCount > appointmentCount))
				{
					pstItemType = PSTRepairItemType.Email;
				}
				else if((contactCount > emailCount) && (contactCount > taskCount) && (contactCount > appointmentCount))
				{
					pstItemType = PSTRepairItemType.Contact;
				}
				else if((taskCount > emailCount) && (taskCount > contactCount) && (taskCount > appointmentCount))
				{
					pstItemType = PSTRepairItemType.Task;
				}
				else if((appointmentCount > emailCount) && (appointmentCount > contactCount) && (appointmentCount > taskCount))
				{
					pstItemType = PSTRepairItemType.Appointment;
				}

				return listItemsAdd;
			}
		}
	}
}
