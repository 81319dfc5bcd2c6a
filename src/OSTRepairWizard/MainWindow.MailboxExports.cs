/*
 * Exports the selected source mailbox files (srcMboxFiles) to one of three targets: a Lotus
 * Notes/Domino NSF database, a folder in an Exchange/Office 365 mailbox reached through an EWS
 * client, or Outlook PST files. Each export loops over the sources, calls ConvertPstMails, derives
 * a name from the source file name, creates the destination, and then passes the source to
 * ReadFolderStructureAdvance with a mode number: 10 for NSF, 11 for Exchange and 0 for PST.
 * ConvertToPst sets outputPst and the path, display-name and source fields. CheckPstSize reads
 * them to roll over to a new PST when the current one grows too large. SaveEmailAsMsg builds a
 * single email from a reader and saves it as an MSG file.
 */
#region
using StringResources;
using Aspose.Email;
using Aspose.Email.Clients.Exchange;
using Aspose.Email.Clients.Exchange.WebService;
using Aspose.Email.Mapi;
using Aspose.Email.Storage.Pst;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using Domino;
#endregion

namespace OSTRepairWizard
{
	public partial class MainWindow : Form
	{
		/// <summary>
		/// Notes session opened at the start of ConvertToNsf and set to null once every source has
		/// been processed.
		/// </summary>
		private NotesSession dominoSession;
		/// <summary>
		/// NSF database being filled for the current source file; it is set to null before and
		/// after each file.
		/// </summary>
		private NotesDatabase dominoDatabase;
		private NotesDatabase dominoContactDatabase;
		/// <summary>
		/// Path of the contact database for the current source, built from the output folder and
		/// the source file name.
		/// </summary>
		private string strDominoContactFile;
		/// <summary>
		/// Name of the mailbox folder that ExportToExchange creates for the current source.
		/// </summary>
		private string strOffice365RootPath;
		/// <summary>
		/// Set by CheckPstSize to the per-source folder it recreates inside a newly created split
		/// PST.
		/// </summary>
		private FolderInfo rootFolderInfo;
		/// <summary>
		/// Source file name including its extension, kept by ExportToExchange.
		/// </summary>
		private string sourceFileName;
		/// <summary>
		/// Folder returned by the EWS client for the current source; it is passed to
		/// ReadFolderStructureAdvance as the destination.
		/// </summary>
		private ExchangeFolderInfo office365SourceFolder;
		// Output store of ConvertToPst and its split state, read by CheckPstSize.
		private PersonalStorage outputPst;
		/// <summary>
		/// Path of the first PST for the current output; split files are named from it with its
		/// last four characters removed.
		/// </summary>
		private string pstBasePath;
		/// <summary>
		/// PST file currently being written; CheckPstSize measures its size on disk.
		/// </summary>
		private string currentPstPath;
		private string pstBaseDisplayName;
		private string currentSourceFile;
		/// <summary>
		/// Incremented on each rollover and used as the number in the split file and display names.
		/// </summary>
		private int pstSplitCount;
		/// <summary>
		/// Set to true by CheckPstSize when a rollover happens.
		/// </summary>
		private bool pstWasSplit;

		/// <summary>
		/// Exports each source to a new NSF database created from a template in the output folder,
		/// then reports the results and opens the output folder.
		/// </summary>
		private void ConvertToNsf()
		{
			try
			{
				string bundle = string.Empty;
				try
				{
					UpdateProgress(-1);
					dominoSession = new NotesSession();
					// If initialisation or reading the version throws, the user sees a message and
					// the export ends before any source is touched.
					dominoSession.Initialize("");
					string version = dominoSession.NotesVersion;
					version = version.Replace(StringTable.GetString(11075), "");
					// Keeps the first three characters of the cleaned version string to build the
					// template name; a shorter string throws and takes the same message path.
					bundle = version.Substring(0, 3);
					if (bundle.Length > 0)
					{
						bundle = bundle.Replace(StringTable.GetString(141), "");
						bundle = bundle.Replace(StringTable.GetString(11092), "");
					}
				}
				catch
				{
					string Lotus_Notes_Message = (string.Concat(new string[]
					{
						StringTable.GetString(11095)
					}));
					DialogResult tupdate = TopMostMessageBox.Show(Lotus_Notes_Message, messageCaption, MessageBoxButtons.OK);
					ResetControls();
					return;
				}
				string failedFiles = string.Empty;
				// A failure in conversion or name parsing is added to failedFiles and the loop
				// moves on, but a failure creating or filling the database shows a message and
				// stops all remaining sources.
				for (int jj = 0; jj < srcMboxFiles.Count; jj++)
				{
					try
					{
						ConvertPstMails(srcMboxFiles[jj].ToString());
						// In restore mode the loop stops after converting the first source, and no
						// database is created.
						if (isRestore)
						{
							break;
						}
						string fileName = string.Empty;
						int filenameindex = srcMboxFiles[jj].ToString().LastIndexOf('\\');
						if (filenameindex != -1)
						{
							fileName = srcMboxFiles[jj].ToString().Substring(filenameindex + 1);
							// Removes the last four characters, assuming a dot plus a three-letter
							// extension: "C:\in\box.ost" gives "box". A path with no backslash
							// leaves the name empty.
							fileName = fileName.Substring(0, fileName.Length - 4);
						}
						try
						{
							dominoContactDatabase = null;
							dominoDatabase = null;
							strDominoContactFile = (OutputTextBox.Text + StringTable.GetString(706) + fileName + StringTable.GetString(11243));
							string sbText1 = (OutputTextBox.Text + StringTable.GetString(706) + fileName + StringTable.GetString(7884));
							string sbText2 = (StringTable.GetString(11264) + bundle + StringTable.GetString(11273));
							// Opens the template database named from the version and creates the
							// new database from it at sbText1, then grants access at reader level.
							NotesDatabase dtempdb = dominoSession.GetDatabase("", sbText2, true);
							dominoDatabase = dtempdb.CreateFromTemplate("", sbText1, true, 0);
							// ReadFolderStructureAdvance receives no destination folder in mode
							// 10, and the fields set above describe the target database.
							dominoDatabase.GrantAccess(StringTable.GetString(11282), ACLLEVEL.ACLLEVEL_READER);
							//source file 
							ReadFolderStructureAdvance(10, parentFormController._PstObj.PstTree, null, null, "", srcMboxFiles[jj].ToString(), "", null, srcMboxFiles[jj].ToString());
							dominoContactDatabase = null;
							dominoDatabase = null;
							dtempdb = null;
						}
						catch
						{
							string ErrorMessage = (string.Concat(new string[]
							{
								StringTable.GetString(11297)
							}));
							DialogResult dialogResult = TopMostMessageBox.Show(ErrorMessage, messageCaption, MessageBoxButtons.OK);
							break;
						}
					}
					catch (Exception ex)
					{
						failedFiles += Environment.NewLine + srcMboxFiles[jj] + " (" + ex.Message + ")";
					}
				}
				try
				{
					dominoSession = null;
				}
				catch
				{
				}
				string delete;
				if (isRestore)
				{
					delete = (StringTable.GetString(11422));
				}
				else
				{
					delete = (StringTable.GetString(11459));
				}
				string toput = this.OutputTextBox.Text.Trim();
				delete += string.Concat(StringTable.GetString(11526), toput) + failedFiles;
				string text = this.OutputTextBox.Text;
				ResetControls();
				DialogResult dialogResult2 = TopMostMessageBox.Show(delete, messageCaption);
				if (this.blNewName)
				{
					delete = (StringTable.GetString(11593));
					DialogResult dialogResult3 = TopMostMessageBox.Show(delete, messageCaption);
				}
				// Opens the output folder with the program named by string 11831, only if that
				// folder exists.
				if (Directory.Exists(text))
				{
					Process process = Process.Start(StringTable.GetString(11831), text);
				}
			}
			catch
			{
				ResetControls();
			}
		}


		/// <summary>
		/// Copies each source into a new folder under the mailbox root, using the EWS client in
		/// Client and the root URI from mailboxInfo.
		/// </summary>
		private void ExportToExchange()
		{
			try
			{
				// Any exception for a source resets the controls and returns at once, so no
				// summary is shown and later sources are skipped.
				for (int jj = 0; jj < srcMboxFiles.Count; jj++)
				{
					try
					{
						ConvertPstMails(srcMboxFiles[jj].ToString());
						if (isRestore)
						{
							break;
						}
						string fileName = string.Empty;
						int filenameindex = srcMboxFiles[jj].ToString().LastIndexOf('\\');
						if (filenameindex != -1)
						{
							fileName = srcMboxFiles[jj].ToString().Substring(filenameindex + 1);
							sourceFileName = fileName;
							fileName = fileName.Substring(0, fileName.Length - 4);
						}
						// Folder name is the output text, string 138 and the source name without
						// its extension.
						string folderToCreate = (OutputTextBox.Text.ToString() + StringTable.GetString(138) + fileName);
						strOffice365RootPath = folderToCreate;
						IEWSClient iewsClient = Client;
						string rootUri = mailboxInfo.RootUri;
						office365SourceFolder = iewsClient.CreateFolder(rootUri, folderToCreate);
						// Records the source so CheckPstSize can name a folder from it, then reads
						// the source in mode 11 into the new mailbox folder.
						currentSourceFile = srcMboxFiles[jj].ToString();
						//source file
						ReadFolderStructureAdvance(11, parentFormController._PstObj.PstTree, null, null, "", srcMboxFiles[jj].ToString(), "", office365SourceFolder, srcMboxFiles[jj].ToString());
					}
					catch
					{
						ResetControls();
						return;
					}
				}
				// Disposes any PST store still held in outputPst before reporting.
				if (outputPst != null)
				{
					outputPst.Dispose();
				}
				string delete;
				if (isRestore)
				{
					delete = (StringTable.GetString(11422));
				}
				else
				{
					delete = (StringTable.GetString(11459));
				}
				string toput = this.OutputTextBox.Text.Trim();
				delete += string.Concat(StringTable.GetString(11856), toput);
				ResetControls();
				DialogResult dialogResult = TopMostMessageBox.Show(delete, messageCaption);
				if (this.blNewName)
				{
					delete = (StringTable.GetString(11593));
					DialogResult dialogResult2 = TopMostMessageBox.Show(delete, messageCaption);
				}
			}
			catch
			{
				ResetControls();
			}
		}


		/// <summary>
		/// Writes the sources into PST output: either one PST with a subfolder per source, or one
		/// PST per source when filePerSourceCheckBox is checked.
		/// </summary>
		private void ConvertToPst()
		{
			try
			{
				// Single-file mode creates one Unicode PST at the output path up front, and its
				// display name comes from saveDialog.FileName.
				if (!this.filePerSourceCheckBox.Checked)
				{
					this.pstBasePath = this.OutputTextBox.Text;
					this.currentPstPath = this.pstBasePath;
					this.pstBaseDisplayName = this.saveDialog.FileName;
					this.outputPst = PersonalStorage.Create(this.OutputTextBox.Text.Trim(), FileFormatVersion.Unicode);
					this.outputPst.Store.ChangeDisplayName(this.pstBaseDisplayName);
				}
				string failedFiles = string.Empty;
				for (int jj = 0; jj < srcMboxFiles.Count; jj++)
				{
					try
					{
						ConvertPstMails(srcMboxFiles[jj].ToString());
						if (isRestore)
						{
							break;
						}
						string fileName = string.Empty;
						int filenameindex = srcMboxFiles[jj].ToString().LastIndexOf('\\');
						if (filenameindex != -1)
						{
							fileName = srcMboxFiles[jj].ToString().Substring(filenameindex + 1);
							fileName = fileName.Substring(0, fileName.Length - 4);
						}
						// In per-source mode the previous PST is disposed and a new one is created
						// for each source, and messages go straight into its root folder.
						FolderInfo folderInfo_Write = null;
						//destination file
						if (this.filePerSourceCheckBox.Checked)
						{
							if (this.outputPst != null)
							{
								this.outputPst.Dispose();
							}
							string namepath = this.OutputTextBox.Text.Substring(0, this.OutputTextBox.Text.Length - 4);
							namepath = namepath + StringTable.GetString(578) + fileName + StringTable.GetString(7844);
							string baseFileName = fileName;
							// Tries numbers 0 to 99 and keeps the first path that does not exist.
							// For output "D:\out.pst" and source "box.ost", the candidate is
							// "D:\out", string 578, "box", string 578, the number, then string
							// 7844. If all 100 exist, the number 99 is kept.
							for (int i = 0; i < 100; i++)
							{
								namepath = this.OutputTextBox.Text.Substring(0, this.OutputTextBox.Text.Length - 4);
								fileName = baseFileName + StringTable.GetString(578) + i.ToString();
								namepath = namepath + StringTable.GetString(578) + fileName + StringTable.GetString(7844);
								if (!File.Exists(namepath))
								{
									break;
								}
							}
							string newDisplayName = this.saveDialog.FileName + StringTable.GetString(578) + fileName;
							// Resets the split base to this source's file, so its splits are
							// numbered from it.
							this.pstBasePath = namepath;
							this.currentPstPath = this.pstBasePath;
							this.pstBaseDisplayName = newDisplayName;
							this.outputPst = PersonalStorage.Create(namepath.Trim(), FileFormatVersion.Unicode);
							this.outputPst.Store.ChangeDisplayName(newDisplayName);
							folderInfo_Write = this.outputPst.RootFolder;
						}
						else
						{
							// If adding a subfolder with the plain name fails, the source index is
							// appended and the add is retried once; a second failure marks the
							// source as failed.
							try
							{
								folderInfo_Write = this.outputPst.RootFolder.AddSubFolder(fileName);
							}
							catch
							{
								fileName = fileName + StringTable.GetString(578) + jj.ToString();
								folderInfo_Write = this.outputPst.RootFolder.AddSubFolder(fileName);
							}
						}
						// currentSourceFile lets CheckPstSize rebuild this source's folder if a
						// split occurs; the source is then read in mode 0 into folderInfo_Write.
						currentSourceFile = srcMboxFiles[jj].ToString();
						//source file
						ReadFolderStructureAdvance(0, parentFormController._PstObj.PstTree, null, folderInfo_Write, "", srcMboxFiles[jj].ToString(), "", null, srcMboxFiles[jj].ToString());
					}
					catch (Exception ex)
					{
						failedFiles += Environment.NewLine + srcMboxFiles[jj] + " (" + ex.Message + ")";
					}
				}
				if (outputPst != null)
				{
					outputPst.Dispose();
				}
				string delete;
				if (isRestore)
				{
					delete = (StringTable.GetString(11422));
				}
				else
				{
					delete = (StringTable.GetString(11459));
				}
				string toput = this.OutputTextBox.Text.Trim();
				// When several files may have been produced, the reported path loses its last four
				// characters and gets string 11998 appended.
				if (this.filePerSourceCheckBox.Checked || this.splitBySizeCheckBox.Checked)
				{

					toput = toput.Substring(0, toput.Length - 4);
					toput += StringTable.GetString(11998);
				}
				delete += string.Concat(StringTable.GetString(11526), toput) + failedFiles;
				string dirNameonly = string.Empty;
				// Keeps the output directory with its trailing backslash: "D:\exports\out.pst"
				// gives "D:\exports\".
				int lastindex = this.OutputTextBox.Text.LastIndexOf('\\');
				if (lastindex != -1)
				{
					dirNameonly = this.OutputTextBox.Text.Substring(0);
					dirNameonly = dirNameonly.Remove(lastindex + 1);
				}
				ResetControls();
				TopMostMessageBox.Show(delete, messageCaption);
				if (this.blNewName)
				{
					delete = (StringTable.GetString(11593));
					DialogResult dialogResult = TopMostMessageBox.Show(delete, messageCaption);
				}
				if (Directory.Exists(dirNameonly))
				{
					Process process = Process.Start(StringTable.GetString(11831), dirNameonly);
				}
			}
			catch
			{
				ResetControls();
			}
		}





		/// <summary>
		/// Rolls the PST over when the file on disk passes the chosen limit, and re-points
		/// folderInfo_Write through ref at the matching folder in the new file; any exception is
		/// swallowed.
		/// </summary>
		public void CheckPstSize(ref FolderInfo folderInfo_Write, string strTreePath, string strCurrentFolder, int iImageIndex)
		{
			try
			{
				long fileSize = new FileInfo(currentPstPath).Length;
				// The default is 2147483648 bytes (2 GiB); index 1 gives 5 GiB and index 2 gives
				// 10 GiB, and any other index keeps 2 GiB.
				long maxSize = 2147483648;
				if (splitSizeIndex == 0)
				{
					maxSize = 2147483648;
				}
				else
				{
					if (splitSizeIndex == 1)
					{
						maxSize = 5368709120;
					}
					else
					{
						if (splitSizeIndex == 2)
						{
							maxSize = 10737418240;
						}
					}
				}
				// Only a size strictly above the limit triggers a split, and the check happens
				// only when this method is called.
				if (fileSize > maxSize)
				{
					pstWasSplit = true;
					pstSplitCount++;
					this.outputPst.Dispose();
					string NewPstName = pstBasePath;
					NewPstName = NewPstName.Remove(NewPstName.Length - 4, 4);
					// For the first split, the name is pstBasePath minus four characters, then
					// string 11069, "1" and string 7844; the display name follows the same
					// pattern.
					NewPstName = NewPstName + StringTable.GetString(11069) + pstSplitCount.ToString() + StringTable.GetString(7844);
					currentPstPath = NewPstName;
					this.outputPst = PersonalStorage.Create(NewPstName, FileFormatVersion.Unicode);
					string NewDisplayName = pstBaseDisplayName + StringTable.GetString(11069) + pstSplitCount.ToString();
					this.outputPst.Store.ChangeDisplayName(NewDisplayName);
					string fileName = string.Empty;
					int filenameindex = currentSourceFile.LastIndexOf('\\');
					if (filenameindex != -1)
					{
						fileName = currentSourceFile.Substring(filenameindex + 1);
						fileName = fileName.Substring(0, fileName.Length - 4);
					}
					try
					{
						// Recreates the source's folder at the root of the new PST; an error here
						// is ignored.
						FolderInfo folderInfo = this.outputPst.RootFolder.AddSubFolder(fileName);
						folderInfo_Write = folderInfo;
						this.rootFolderInfo = folderInfo_Write;
					}
					catch
					{
					}
					try
					{
						// Walks strCurrentFolder one backslash-separated segment at a time,
						// reusing existing subfolders and creating missing ones. For
						// "Inbox\Projects\Old", Inbox and Projects are matched or created, then
						// Old is handled as the last segment.
						string StrPath = strCurrentFolder;
						int iIndex2 = 1;
						while (iIndex2 != -1)
						{
							iIndex2 = StrPath.IndexOf('\\');
							if (iIndex2 != -1)
							{
								string strNewFolder = StrPath.Substring(0, iIndex2);
								FolderInfo folderInfo_Search = folderInfo_Write.GetSubFolder(strNewFolder);
								if (folderInfo_Search == null)
								{

									folderInfo_Write = folderInfo_Write.AddSubFolder(strNewFolder);
								}
								else
								{
									folderInfo_Write = folderInfo_Search;
								}
								StrPath = StrPath.Remove(0, iIndex2 + 1);
							}
							else
							{
								FolderInfo folderInfo_Search = folderInfo_Write.GetSubFolder(StrPath);
								if (folderInfo_Search == null)
								{
									// Only a newly created last segment gets a folder class: one
									// for image index 3, another for index 2, and none otherwise.
									if (iImageIndex == 3)
									{
										FolderInfo folderInfo = folderInfo_Write.AddSubFolder(StrPath, StringTable.GetString(12013));
										folderInfo_Write = folderInfo;
									}
									else
									{
										if (iImageIndex == 2)
										{
											FolderInfo folderInfo = folderInfo_Write.AddSubFolder(StrPath, StringTable.GetString(12036));
											folderInfo_Write = folderInfo;
										}
										else
										{
											FolderInfo folderInfo = folderInfo_Write.AddSubFolder(StrPath);
											folderInfo_Write = folderInfo;
										}
									}
								}
								else
								{
									folderInfo_Write = folderInfo_Search;
								}
							}
						}
					}
					catch
					{
					}
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Returns the body unchanged; all three body candidates pass through it.
		/// </summary>
		private string FormatBody(string body)
		{
			return body;
		}

		/// <summary>
		/// Builds a MailMessage from the reader and saves it as an MSG file marked as read.
		/// </summary>
		private void SaveEmailAsMsg(PSTRepairEmailItemsReader emailReader, string msgFilePath)
		{
			MailMessage mailMessage = new MailMessage();
			// Each field is read in its own try, so a getter that throws leaves only that field
			// unset.
			try
			{
				try
				{
					mailMessage.Bcc = (MailAddressCollection)emailReader.GetBCC();
				}
				catch
				{
				}
				try
				{
					mailMessage.CC = (MailAddressCollection)emailReader.GetCC();
				}
				catch
				{
				}
				// HTML body is preferred, with the text body alongside it. Otherwise the RTF
				// result is placed in HtmlBody. The trimmed text body with one replacement is used
				// only when both are empty.
				try
				{
					string text = FormatBody(emailReader.GetHTMLBody());
					if (!string.IsNullOrEmpty(text))
					{
						mailMessage.HtmlBody = text;
						mailMessage.Body = emailReader.GetTextBody();
					}
					if (string.IsNullOrEmpty(text))
					{
						text = FormatBody(emailReader.GetRTFBody());
						if (text != null)
						{
							mailMessage.HtmlBody = text;
						}
					}
					if (string.IsNullOrEmpty(text))
					{
						text = FormatBody(emailReader.GetTextBody());
						if (text != null)
						{
							text = text.Trim();
							text = text.Replace(StringTable.GetString(12067), StringTable.GetString(12076));
							mailMessage.Body = text;
						}
					}
				}
				catch
				{
				}
				try
				{
					mailMessage.From = (MailAddress)emailReader.GetFrom();
				}
				catch
				{
				}
				try
				{
					mailMessage.Subject = emailReader.GetEmailSubject();
				}
				catch
				{
				}
				try
				{
					mailMessage.To = (MailAddressCollection)emailReader.GetTo();
				}
				catch
				{
				}
				try
				{
					// Each attachment is written to a temporary file, attached from that path and
					// then deleted.
					List<PSTRepairEmailAttachments> attachments = emailReader.GetAttachments();
					for (int i = 0; i < attachments.Count; i++)
					{
						PSTRepairEmailAttachments pstrepairEmailAttachments = attachments[i];
						TemporaryFiles temporaryFiles = new TemporaryFiles();
						string fileName = temporaryFiles.CreateTemporaryFile(pstrepairEmailAttachments.GetAttachmentData(), pstrepairEmailAttachments.GetAttachmentFileName());
						try
						{
							if (File.Exists(fileName))
							{
								mailMessage.Attachments.Add(new Attachment(fileName));
							}
						}
						catch
						{
						}
						try
						{
							temporaryFiles.DeleteTemporaryFile(fileName);
						}
						catch
						{
						}
					}
				}
				catch
				{
				}
				try
				{
					// The sent time is parsed with Convert.ToDateTime; a value it cannot parse
					// leaves Date unset.
					string sentDate = emailReader.GetSentTime();
					mailMessage.Date = Convert.ToDateTime(sentDate);
				}
				catch
				{
				}
				try
				{
					// Converts the message to a Unicode MapiMessage before saving; if saving
					// fails, no file is written and no error reaches the caller.
					MapiMessage mm = MapiMessage.FromMailMessage(mailMessage, MapiConversionOptions.UnicodeFormat);
					mm.SetMessageFlags(MapiMessageFlags.MSGFLAG_READ);
					mm.Save(msgFilePath);
				}
				catch
				{
				}
			}
			catch
			{
			}
		}
	}
}
