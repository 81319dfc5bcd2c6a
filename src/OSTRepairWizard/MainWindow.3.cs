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
		private void ConvertToNsf()
		{
			try
			{
				string bundle = string.Empty;
				try
				{
					UpdateProgress(-1);
					// The Notes session must be initialised before any database call. A failure
					// here goes to the catch below, which aborts the whole conversion.
					c8fed88cd9617e5cb68c704974beed061 = new NotesSession();
					c8fed88cd9617e5cb68c704974beed061.Initialize("");
					string version = c8fed88cd9617e5cb68c704974beed061.NotesVersion;
					version = version.Replace(StringTable.GetString(11075), "");
					// Substring(0, 3) throws if the version string is shorter than three
					// characters, and that also lands in the catch below.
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
					DialogResult tupdate = TopMostMessageBox.Show(Lotus_Notes_Message, c951619873a976c3a4d4c7109f67a1edb, MessageBoxButtons.OK);
					IntermediateError();
					return;
				}
				for (int jj = 0; jj < srcMboxFiles.Count; jj++)
				{
					try
					{
						ReadFolderStructure(srcMboxFiles[jj].ToString());
						// This flag is checked after each source file is read, and when it is set
						// the loop stops. The same flag later selects which final message is
						// shown.
						if (c1bf6f5b84477cb920ff52aebf213926c)
						{
							break;
						}
						string fileName = string.Empty;
						// The name is taken after the last backslash, and its last four characters
						// (the extension) are removed. With no backslash in the path, fileName
						// stays empty.
						int filenameindex = srcMboxFiles[jj].ToString().LastIndexOf('\\');
						if (filenameindex != -1)
						{
							fileName = srcMboxFiles[jj].ToString().Substring(filenameindex + 1);
							fileName = fileName.Substring(0, fileName.Length - 4);
						}
						try
						{
							cd62373cc5f5c47279dcd34918759f08e = null;
							c3b45625fca3b4739b4b7e5502d6aa562 = null;
							c392bd6f51c60dc128f2995e81d5309dc = (c4434a6ee421345ef19b8af3276a3240c.Text + StringTable.GetString(706) + fileName + StringTable.GetString(11243));
							string sbText1 = (c4434a6ee421345ef19b8af3276a3240c.Text + StringTable.GetString(706) + fileName + StringTable.GetString(7884));
							string sbText2 = (StringTable.GetString(11264) + bundle + StringTable.GetString(11273));
							NotesDatabase dtempdb = c8fed88cd9617e5cb68c704974beed061.GetDatabase("", sbText2, true);
							// A new database is created for each source file from the template
							// opened above. The template name includes the version fragment taken
							// from the session.
							c3b45625fca3b4739b4b7e5502d6aa562 = dtempdb.CreateFromTemplate("", sbText1, true, 0);
							c3b45625fca3b4739b4b7e5502d6aa562.GrantAccess(StringTable.GetString(11282), ACLLEVEL.ACLLEVEL_READER);
							//source file 
							ReadFolderStructureAdvance(10, c6fe3be8d7acf5b611e806a3879aa2cdc._PstObj.PstTree, null, null, "", srcMboxFiles[jj].ToString(), "", null, srcMboxFiles[jj].ToString());
							cd62373cc5f5c47279dcd34918759f08e = null;
							c3b45625fca3b4739b4b7e5502d6aa562 = null;
							dtempdb = null;
						}
						catch
						{
							string ErrorMessage = (string.Concat(new string[]
							{
								StringTable.GetString(11297)
							}));
							DialogResult dialogResult = TopMostMessageBox.Show(ErrorMessage, c951619873a976c3a4d4c7109f67a1edb, MessageBoxButtons.OK);
							// If database creation or writing fails, one error is shown and the
							// remaining source files are skipped.
							break;
						}
					}
					catch
					{
					}
				}
				try
				{
					// Dropping the reference lets the COM session be released once the loop is
					// done.
					c8fed88cd9617e5cb68c704974beed061 = null;
				}
				catch
				{
				}
				string delete;
				if (c1bf6f5b84477cb920ff52aebf213926c)
				{
					delete = (StringTable.GetString(11422));
				}
				else
				{
					delete = (StringTable.GetString(11459));
				}
				string toput = this.c4434a6ee421345ef19b8af3276a3240c.Text.Trim();
				delete += string.Concat(StringTable.GetString(11526), toput);
				string text = this.c4434a6ee421345ef19b8af3276a3240c.Text;
				IntermediateError();
				DialogResult dialogResult2 = TopMostMessageBox.Show(delete, c951619873a976c3a4d4c7109f67a1edb);
				if (this.c3a0ffe1e4144962d3ba35e08d66e45fc)
				{
					delete = (StringTable.GetString(11593));
					DialogResult dialogResult3 = TopMostMessageBox.Show(delete, c951619873a976c3a4d4c7109f67a1edb);
				}
				// The output folder is opened only if it exists.
				bool flag = Directory.Exists(text);
				if (flag)
				{
					Process process = Process.Start(StringTable.GetString(11831), text);
				}
			}
			catch
			{
				IntermediateError();
			}
		}


		private void ExportToExchange()
		{
			try
			{
				for (int jj = 0; jj < srcMboxFiles.Count; jj++)
				{
					try
					{
						ReadFolderStructure(srcMboxFiles[jj].ToString());
						if (c1bf6f5b84477cb920ff52aebf213926c)
						{
							break;
						}
						string fileName = string.Empty;
						int filenameindex = srcMboxFiles[jj].ToString().LastIndexOf('\\');
						if (filenameindex != -1)
						{
							fileName = srcMboxFiles[jj].ToString().Substring(filenameindex + 1);
							c596fb152415c8b0e42238610a8863871 = fileName;
							fileName = fileName.Substring(0, fileName.Length - 4);
						}
						string folderToCreate = (c4434a6ee421345ef19b8af3276a3240c.Text.ToString() + StringTable.GetString(138) + fileName);
						c5d0603c443badc529e5b3fd3955a59fe = folderToCreate;
						IEWSClient iewsClient = Client;
						string rootUri = c2f78446d72c09eb7b54529a8dcfbd81c.RootUri;
						// One server folder is created per source file, named after the file
						// without its extension. It is created under the root URI, and writes for
						// that file go into it.
						c97686077eccd77e2b9b122832bb9d348 = iewsClient.CreateFolder(rootUri, folderToCreate);
						cf52600e35630cbc143d3f251ff94819e = srcMboxFiles[jj].ToString();
						//source file
						ReadFolderStructureAdvance(11, c6fe3be8d7acf5b611e806a3879aa2cdc._PstObj.PstTree, null, null, "", srcMboxFiles[jj].ToString(), "", c97686077eccd77e2b9b122832bb9d348, srcMboxFiles[jj].ToString());
					}
					catch
					{
						// Unlike the other exports, any failure on one file aborts the whole
						// upload.
						IntermediateError();
						return;
					}
				}
				if (c0320b9cca02a8ce394d8d70d3e7d5d0c != null)
				{
					c0320b9cca02a8ce394d8d70d3e7d5d0c.Dispose();
				}
				string delete;
				if (c1bf6f5b84477cb920ff52aebf213926c)
				{
					delete = (StringTable.GetString(11422));
				}
				else
				{
					delete = (StringTable.GetString(11459));
				}
				string toput = this.c4434a6ee421345ef19b8af3276a3240c.Text.Trim();
				delete += string.Concat(StringTable.GetString(11856), toput);
				IntermediateError();
				DialogResult dialogResult = TopMostMessageBox.Show(delete, c951619873a976c3a4d4c7109f67a1edb);
				if (this.c3a0ffe1e4144962d3ba35e08d66e45fc)
				{
					delete = (StringTable.GetString(11593));
					DialogResult dialogResult2 = TopMostMessageBox.Show(delete, c951619873a976c3a4d4c7109f67a1edb);
				}
			}
			catch
			{
				IntermediateError();
			}
		}


		private void ConvertToPst()
		{
			try
			{
				// With per-file splitting off, a single output store is created up front, and each
				// source file becomes a subfolder of its root.
				bool flag = !this.ca5ed40d3ea0bc068f084ba4521663206.Checked;
				if (flag)
				{
					this.c7241ccf62b488ba347a7c3b7e91c340d = this.c4434a6ee421345ef19b8af3276a3240c.Text;
					this.ccc3b1d7962fda7790c21848c6ea408c4 = this.c7241ccf62b488ba347a7c3b7e91c340d;
					this.cf8620c0c4542d3f11f55a67ebe4ea3bc = this.c892a2a3e9017844c3f80c59efc992e48.FileName;
					this.c0320b9cca02a8ce394d8d70d3e7d5d0c = PersonalStorage.Create(this.c4434a6ee421345ef19b8af3276a3240c.Text.Trim(), FileFormatVersion.Unicode);
					this.c0320b9cca02a8ce394d8d70d3e7d5d0c.Store.ChangeDisplayName(this.cf8620c0c4542d3f11f55a67ebe4ea3bc);
				}
				for (int jj = 0; jj < srcMboxFiles.Count; jj++)
				{
					try
					{
						ReadFolderStructure(srcMboxFiles[jj].ToString());
						if (c1bf6f5b84477cb920ff52aebf213926c)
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
						FolderInfo folderInfo_Write = null;
						//destination file
						if (this.ca5ed40d3ea0bc068f084ba4521663206.Checked)
						{
							// In split mode, any previous store is disposed before the next file's
							// store is created, so only one store is open at a time.
							if (this.c0320b9cca02a8ce394d8d70d3e7d5d0c != null)
							{
								this.c0320b9cca02a8ce394d8d70d3e7d5d0c.Dispose();
							}
							string namepath = this.c4434a6ee421345ef19b8af3276a3240c.Text.Substring(0, this.c4434a6ee421345ef19b8af3276a3240c.Text.Length - 4);
							namepath = namepath + StringTable.GetString(578) + fileName + StringTable.GetString(7844);
							string baseFileName = fileName;
							// This tries numbered suffixes 0 to 99 and uses the first path that
							// does not exist. If all 100 exist, the last candidate is used anyway.
							for (int i = 0; i < 100; i++)
							{
								namepath = this.c4434a6ee421345ef19b8af3276a3240c.Text.Substring(0, this.c4434a6ee421345ef19b8af3276a3240c.Text.Length - 4);
								fileName = baseFileName + StringTable.GetString(578) + i.ToString();
								namepath = namepath + StringTable.GetString(578) + fileName + StringTable.GetString(7844);
								bool flag3 = File.Exists(namepath);
								if (!flag3)
								{
									break;
								}
							}
							string newDisplayName = this.c892a2a3e9017844c3f80c59efc992e48.FileName + StringTable.GetString(578) + fileName;
							// Both path fields are reset so that a size split continues from this
							// file's name.
							this.c7241ccf62b488ba347a7c3b7e91c340d = namepath;
							this.ccc3b1d7962fda7790c21848c6ea408c4 = this.c7241ccf62b488ba347a7c3b7e91c340d;
							this.cf8620c0c4542d3f11f55a67ebe4ea3bc = newDisplayName;
							this.c0320b9cca02a8ce394d8d70d3e7d5d0c = PersonalStorage.Create(namepath.Trim(), FileFormatVersion.Unicode);
							this.c0320b9cca02a8ce394d8d70d3e7d5d0c.Store.ChangeDisplayName(newDisplayName);
							folderInfo_Write = this.c0320b9cca02a8ce394d8d70d3e7d5d0c.RootFolder;
						}
						else
						{
							try
							{
								folderInfo_Write = this.c0320b9cca02a8ce394d8d70d3e7d5d0c.RootFolder.AddSubFolder(fileName);
							}
							catch
							{
								fileName = fileName + StringTable.GetString(578) + jj.ToString();
								folderInfo_Write = this.c0320b9cca02a8ce394d8d70d3e7d5d0c.RootFolder.AddSubFolder(fileName);
							}
						}
						cf52600e35630cbc143d3f251ff94819e = srcMboxFiles[jj].ToString();
						//source file
						ReadFolderStructureAdvance(0, c6fe3be8d7acf5b611e806a3879aa2cdc._PstObj.PstTree, null, folderInfo_Write, "", srcMboxFiles[jj].ToString(), "", null, srcMboxFiles[jj].ToString());
					}
					catch
					{
					}
				}
				if (c0320b9cca02a8ce394d8d70d3e7d5d0c != null)
				{
					c0320b9cca02a8ce394d8d70d3e7d5d0c.Dispose();
				}
				string delete;
				if (c1bf6f5b84477cb920ff52aebf213926c)
				{
					delete = (StringTable.GetString(11422));
				}
				else
				{
					delete = (StringTable.GetString(11459));
				}
				string toput = this.c4434a6ee421345ef19b8af3276a3240c.Text.Trim();
				// In either split mode the message shows the base path with its extension
				// replaced, because several files were written.
				if (this.ca5ed40d3ea0bc068f084ba4521663206.Checked || this.cad0b2baf8cf5cd089f0caf386162d2ed.Checked)
				{

					toput = toput.Substring(0, toput.Length - 4);
					toput += StringTable.GetString(11998);
				}
				delete += string.Concat(StringTable.GetString(11526), toput);
				string dirNameonly = string.Empty;
				int lastindex = this.c4434a6ee421345ef19b8af3276a3240c.Text.LastIndexOf('\\');
				if (lastindex != -1)
				{
					// Everything after the last backslash is removed, leaving the output directory
					// with its trailing separator.
					dirNameonly = this.c4434a6ee421345ef19b8af3276a3240c.Text.Substring(0);
					dirNameonly = dirNameonly.Remove(lastindex + 1);
				}
				IntermediateError();
				TopMostMessageBox.Show(delete, c951619873a976c3a4d4c7109f67a1edb);
				if (this.c3a0ffe1e4144962d3ba35e08d66e45fc)
				{
					delete = (StringTable.GetString(11593));
					DialogResult dialogResult = TopMostMessageBox.Show(delete, c951619873a976c3a4d4c7109f67a1edb);
				}
				bool flag4 = Directory.Exists(dirNameonly);
				if (flag4)
				{
					Process process = Process.Start(StringTable.GetString(11831), dirNameonly);
				}
			}
			catch
			{
				IntermediateError();
			}
		}





		public void CheckPstSize(ref FolderInfo folderInfo_Write, string strTreePath, string strCurrentFolder, int iImageIndex)
		{
			try
			{
				// The byte size of the current output file is compared against the limit picked
				// below. The path is kept in step with the file being written, so after a split it
				// points at the newest file.
				long fileSize = new FileInfo(ccc3b1d7962fda7790c21848c6ea408c4).Length;
				// The limits are binary gigabytes: 2 GB = 2 * 1024^3 = 2147483648, 5 GB =
				// 5368709120, 10 GB = 10737418240. Any selector value other than 0, 1 or 2 keeps
				// the 2 GB default.
				long maxSize = 2147483648;
				bool flag = c3fb6d782d90bdb61a5dd799283927e33 == 0;
				if (flag)
				{
					maxSize = 2147483648;
				}
				else
				{
					bool flag2 = c3fb6d782d90bdb61a5dd799283927e33 == 1;
					if (flag2)
					{
						maxSize = 5368709120;
					}
					else
					{
						bool flag3 = c3fb6d782d90bdb61a5dd799283927e33 == 2;
						if (flag3)
						{
							maxSize = 10737418240;
						}
					}
				}
				// The check runs after writing, so a file can go past the limit by whatever was
				// added since the last check.
				bool flag4 = fileSize > maxSize;
				if (flag4)
				{
					// Once over the limit, the open store is disposed and a numbered sibling file
					// is created. The counter only ever increases, so each split gets a new
					// suffix.
					cb56fb8df7211923eca44038441abe1d5 = true;
					cf024e6e756332acac51fff7bcaad22ed++;
					this.c0320b9cca02a8ce394d8d70d3e7d5d0c.Dispose();
					string NewPstName = c7241ccf62b488ba347a7c3b7e91c340d;
					// Four characters are removed, which takes off the extension. This assumes the
					// base path ends in a four-character extension such as ".pst".
					NewPstName = NewPstName.Remove(NewPstName.Length - 4, 4);
					NewPstName = NewPstName + StringTable.GetString(11069) + cf024e6e756332acac51fff7bcaad22ed.ToString() + StringTable.GetString(7844);
					ccc3b1d7962fda7790c21848c6ea408c4 = NewPstName;
					this.c0320b9cca02a8ce394d8d70d3e7d5d0c = PersonalStorage.Create(NewPstName, FileFormatVersion.Unicode);
					string NewDisplayName = cf8620c0c4542d3f11f55a67ebe4ea3bc + StringTable.GetString(11069) + cf024e6e756332acac51fff7bcaad22ed.ToString();
					this.c0320b9cca02a8ce394d8d70d3e7d5d0c.Store.ChangeDisplayName(NewDisplayName);
					string fileName = string.Empty;
					int filenameindex = cf52600e35630cbc143d3f251ff94819e.LastIndexOf('\\');
					if (filenameindex != -1)
					{
						fileName = cf52600e35630cbc143d3f251ff94819e.Substring(filenameindex + 1);
						fileName = fileName.Substring(0, fileName.Length - 4);
					}
					// A failure here is swallowed, and folderInfo_Write then still refers to the
					// folder in the disposed store.
					try
					{
						FolderInfo folderInfo = this.c0320b9cca02a8ce394d8d70d3e7d5d0c.RootFolder.AddSubFolder(fileName);
						folderInfo_Write = folderInfo;
						this.cdd8a674538e3aac05d051dbc6f545bc0 = folderInfo_Write;
					}
					catch
					{
					}
					// The current folder path is rebuilt under the new root one
					// backslash-separated segment at a time. Existing subfolders are reused and
					// missing ones are added, so the next message lands at the same relative path
					// as before.
					try
					{
						string StrPath = strCurrentFolder;
						int iIndex2 = 1;
						while (iIndex2 != -1)
						{
							iIndex2 = StrPath.IndexOf('\\');
							bool flag5 = iIndex2 != -1;
							if (flag5)
							{
								string strNewFolder = StrPath.Substring(0, iIndex2);
								FolderInfo folderInfo_Search = folderInfo_Write.GetSubFolder(strNewFolder);
								bool flag6 = folderInfo_Search == null;
								if (flag6)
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
								bool flag7 = folderInfo_Search == null;
								if (flag7)
								{
									// Only the leaf segment gets a container class chosen by the
									// image index, 3 or 2; intermediate segments are plain
									// folders.
									bool flag8 = iImageIndex == 3;
									if (flag8)
									{
										FolderInfo folderInfo = folderInfo_Write.AddSubFolder(StrPath, StringTable.GetString(12013));
										folderInfo_Write = folderInfo;
									}
									else
									{
										bool flag9 = iImageIndex == 2;
										if (flag9)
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

		private string FormatBody(string body)
		{
			return body;
		}

		/// <summary>
		/// Each field is copied under its own try, so a damaged field is left out and the rest of
		/// the message is still saved.
		/// </summary>
		private void SaveEmailAsMsg(PSTRepairEmailItemsReader emailReader, string msgFilePath)
		{
			MailMessage mailMessage = new MailMessage();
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
				try
				{
					// The body is chosen in priority order: HTML first (with the plain text
					// alongside), then RTF placed into the HTML body, then trimmed plain text.
					string text = FormatBody(emailReader.GetHTMLBody());
					bool flag = !string.IsNullOrEmpty(text);
					if (flag)
					{
						mailMessage.HtmlBody = text;
						mailMessage.Body = emailReader.GetTextBody();
					}
					bool flag2 = string.IsNullOrEmpty(text);
					if (flag2)
					{
						text = FormatBody(emailReader.GetRTFBody());
						bool flag3 = text != null;
						if (flag3)
						{
							mailMessage.HtmlBody = text;
						}
					}
					bool flag4 = string.IsNullOrEmpty(text);
					if (flag4)
					{
						text = FormatBody(emailReader.GetTextBody());
						bool flag5 = text != null;
						if (flag5)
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
					List<PSTRepairEmailAttachments> attachments = emailReader.GetAttachments();
					for (int i = 0; i < attachments.Count; i++)
					{
						PSTRepairEmailAttachments pstrepairEmailAttachments = attachments[i];
						TemporaryFiles temporaryFiles = new TemporaryFiles();
						// Each attachment goes through a temporary file that is deleted straight
						// after it is added, whether or not the add succeeded.
						string fileName = temporaryFiles.CreateTemporaryFile(pstrepairEmailAttachments.GetAttachmentData(), pstrepairEmailAttachments.GetAttachmentFileName());
						try
						{
							bool flag6 = File.Exists(fileName);
							if (flag6)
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
					string sentDate = emailReader.GetSentTime();
					// Convert.ToDateTime uses the current culture. An unparsable date leaves the
					// message date unset.
					mailMessage.Date = Convert.ToDateTime(sentDate);
				}
				catch
				{
				}
				try
				{
					MapiMessage mm = MapiMessage.FromMailMessage(mailMessage, MapiConversionOptions.UnicodeFormat);
					// The saved message is marked as read.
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
