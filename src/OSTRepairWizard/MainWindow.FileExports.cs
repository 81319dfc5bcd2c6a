/*
 * Exports every file in srcMboxFiles to one output format per method. For each file,
 * ConvertPstMails runs first, and then the tree in parentFormController._PstObj.PstTree goes to
 * ReadFolderStructureAdvance, whose first argument is the main thing that differs between the
 * methods. An exception from one file is written into a failure text and the batch carries on,
 * while the isRestore flag that ConvertPstMails may set ends the loop early. After the loop each
 * method builds a summary, calls ResetControls, shows one or two dialogs and opens the output
 * folder in Explorer if it exists. The DOCX and RTF methods start Word through the shared
 * objOfficeMData before the loop and close it afterwards, and the tar.gz method archives each
 * per-file folder and deletes it once the archive is written.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using System.Xml.XPath;
using System.Diagnostics;



namespace OSTRepairWizard
{
    public partial class MainWindow : Form
    {
        /// <summary>
        /// In this file only ExportToDocx and ExportToRtf use this Word object. Each of them
        /// assigns a new instance before calling InitWord and calls CloseWord on it after the loop.
        /// If building the new instance throws, the field keeps its earlier value, or stays null,
        /// and the InitWord call that follows sits in its own catch.
        /// </summary>
        private SautinSoft.UseOffice objOfficeMData;

        #region New Methods

        /// <summary>
        /// Runs the batch with mode value 2 and reports the result. Each export method below
        /// repeats this same sequence as its own copy, so a change to the per-file steps or to the
        /// summary must be made in every copy.
        /// </summary>
        private void ExportToEml()
        {
            
            // The outer catch is empty. An exception outside the per-file block, for example from
            // ResetControls, a dialog or Process.Start, ends the method quietly and skips any
            // dialog or Explorer window not yet shown.
            try
            {
                int i = 0;
                // The failure text starts empty, so a run where no file throws adds nothing after
                // the output location in the summary.
                string failedFiles = string.Empty;
                while (i < srcMboxFiles.Count)
                {
                    try
                    {
                        // ConvertPstMails runs first for every file, and the flag it may set
                        // is tested straight after. When that flag is true, the loop stops before
                        // this file and any later file is exported, and the summary is labelled
                        // "EML" instead of "MBOX".
                        ConvertPstMails(srcMboxFiles[i].ToString());
                        if (isRestore)
                        {
                            break;
                        }

                        string fileName = string.Empty;
                        // The file name is whatever follows the last backslash:
                        // "C:\mail\inbox.mbox" gives lastIndex 7 and fileName "inbox.mbox". A path
                        // with no backslash leaves fileName empty, so the per-file folder below
                        // becomes the output folder plus a trailing backslash.
                        int lastIndex = srcMboxFiles[i].ToString().LastIndexOf(Convert.ToChar(@"\"));
                        if (lastIndex != -1)
                        {
                            fileName = srcMboxFiles[i].ToString().Substring(lastIndex + 1);
                        }

                        string eMLspecifiedLocation = string.Empty;
                        // When the one-folder option is checked, every source file writes straight
                        // into the output folder and no directory is created here, so that folder
                        // must already exist. When it is unchecked, each source file gets a
                        // subfolder named after its full file name, extension included, such as
                        // "C:\out\inbox.mbox".
                        if (oneFolderCheckBox.Checked)
                            eMLspecifiedLocation = OutputTextBox.Text;
                        else
                        {
                            eMLspecifiedLocation = OutputTextBox.Text + @"\" + fileName;
                            // CreateDirectory does nothing when the folder already exists, so
                            // exporting the same file a second time targets the existing folder.
                            // The returned DirectoryInfo is not read.
                            System.IO.DirectoryInfo di = System.IO.Directory.CreateDirectory(eMLspecifiedLocation);

                        }
                        // The export methods differ mainly in this first argument: 2 here, 1 in
                        // ExportToMsg, 5 in ExportToPdf, 6 in ExportToText, 7 in ExportToDocx, 8
                        // in ExportToRtf, 4 in ExportToMbox, 9 in ExportToTarGz and 3 in
                        // ExportToHtmlOrMhtml. The source path is passed in two positions.
                        ReadFolderStructureAdvance(2, parentFormController._PstObj.PstTree, null, null, eMLspecifiedLocation, srcMboxFiles[i].ToString(), "", null, srcMboxFiles[i].ToString());
                    }
                    catch (Exception ex)
                    { failedFiles += Environment.NewLine + "Not exported : " + srcMboxFiles[i] + " (" + ex.Message + ")"; }
                    // The index moves on after the catch, so a file that throws adds one line,
                    // such as "Not exported : C:\mail\a.mbox (" followed by the exception message
                    // and ")", and the loop continues with the next file instead of retrying.
                    i = i + 1;
                }

                string label = string.Empty;
                // The label depends only on isRestore and not on the chosen format. With a
                // non-empty list it reads "EML" when the loop stopped at a file where the flag was
                // set, and "MBOX" otherwise, and every export method below picks it the same way.
                if (isRestore)
                    label = "EML";
                else
                    label = "MBOX";


                // Example: with the output box holding "C:\out " and one failed file, the text is
                // "MBOX files generated", a new line, "Output Location : C:\out", then the failure
                // line. Only this displayed text is trimmed, not the path opened at the end.
                label = label + " files generated" + Environment.NewLine + "Output Location : " + OutputTextBox.Text.Trim() + failedFiles;



                // The path is read before ResetControls runs, so whatever ResetControls does to
                // the output box cannot change which folder is opened at the end.
                string path = OutputTextBox.Text;
                // ResetControls runs before the summary dialog, so any status it sets is in place
                // while the dialog is open.
                ResetControls();
                TopMostMessageBox.Show(label, messageCaption);


                // When blNewName is set, a second dialog follows the summary. The methods in this
                // file only read this flag and never set it.
                if (blNewName)
                {

                    label = "All messages are in same folder";
                    TopMostMessageBox.Show(label, messageCaption);

                }


           


                // Explorer opens only when the folder exists, so a blank or missing output path
                // skips this step. Process.Start returns without waiting for the Explorer window.
                if (System.IO.Directory.Exists(path))
                {
                    Process.Start("explorer", path);

                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Same flow as ExportToEml, but uses export mode 1.
        /// </summary>
        private void ExportToMsg()
        {
           
            try
            {
                int i = 0;
                string failedFiles = string.Empty;
                while (i < srcMboxFiles.Count)
                {
                    try
                    {
                        ConvertPstMails(srcMboxFiles[i].ToString());
                        if (isRestore)
                        {
                            break;
                        }

                        string fileName = string.Empty;
                        int lastIndex = srcMboxFiles[i].ToString().LastIndexOf(Convert.ToChar(@"\"));
                        if (lastIndex != -1)
                        {
                            fileName = srcMboxFiles[i].ToString().Substring(lastIndex + 1);
                        }

                        string eMLspecifiedLocation = string.Empty;
                        if (oneFolderCheckBox.Checked)
                            eMLspecifiedLocation = OutputTextBox.Text;
                        else
                        {
                            // Folders are named only by file name, so two sources with the same
                            // name in different input folders, such as "C:\a\inbox.mbox" and
                            // "D:\b\inbox.mbox", both write into one subfolder of the output
                            // folder.
                            eMLspecifiedLocation = OutputTextBox.Text + @"\" + fileName;
                            System.IO.DirectoryInfo di = System.IO.Directory.CreateDirectory(eMLspecifiedLocation);

                        }
                        ReadFolderStructureAdvance(1, parentFormController._PstObj.PstTree, null, null, eMLspecifiedLocation, srcMboxFiles[i].ToString(), "", null, srcMboxFiles[i].ToString());
                    }
                    catch (Exception ex)
                    { failedFiles += Environment.NewLine + "Not exported : " + srcMboxFiles[i] + " (" + ex.Message + ")"; }
                    i = i + 1;
                }

                string label = string.Empty;
                if (isRestore)
                    label = "EML";
                else
                    label = "MBOX";


                label = label + " files generated" + Environment.NewLine + "Output Location : " + OutputTextBox.Text.Trim() + failedFiles;



                string path = OutputTextBox.Text;
                ResetControls();
                DialogResult result = TopMostMessageBox.Show(label, messageCaption);


                if (blNewName)
                {

                    label = "All messages are in same folder";
                    TopMostMessageBox.Show(label, messageCaption);

                }




                if (System.IO.Directory.Exists(path))
                {


                    Process.Start("explorer", path);

                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// Same flow as ExportToEml, but uses export mode 5.
        /// </summary>
        private void ExportToPdf()
        {
            
            try
            {
                int i = 0;
                string failedFiles = string.Empty;
                while (i < srcMboxFiles.Count)
                {
                    try
                    {
                        ConvertPstMails(srcMboxFiles[i].ToString());
                        if (isRestore)
                        {
                            break;
                        }

                        string fileName = string.Empty;
                        // Only a backslash counts as a separator here. A path written with forward
                        // slashes yields the part after the last backslash, or an empty name if it
                        // has none.
                        int lastIndex = srcMboxFiles[i].ToString().LastIndexOf(Convert.ToChar(@"\"));
                        if (lastIndex != -1)
                        {
                            fileName = srcMboxFiles[i].ToString().Substring(lastIndex + 1);
                        }

                        string eMLspecifiedLocation = string.Empty;
                        if (oneFolderCheckBox.Checked)
                            eMLspecifiedLocation = OutputTextBox.Text;
                        else
                        {
                            eMLspecifiedLocation = OutputTextBox.Text + @"\" + fileName;
                            System.IO.DirectoryInfo di = System.IO.Directory.CreateDirectory(eMLspecifiedLocation);

                        }
                        ReadFolderStructureAdvance(5, parentFormController._PstObj.PstTree, null, null, eMLspecifiedLocation, srcMboxFiles[i].ToString(), "", null, srcMboxFiles[i].ToString());
                    }
                    catch (Exception ex)
                    { failedFiles += Environment.NewLine + "Not exported : " + srcMboxFiles[i] + " (" + ex.Message + ")"; }
                    i = i + 1;
                }

                string label = string.Empty;
                if (isRestore)
                    label = "EML";
                else
                    label = "MBOX";


                label = label + " files generated" + Environment.NewLine + "Output Location : " + OutputTextBox.Text.Trim() + failedFiles;



                string path = OutputTextBox.Text;
                ResetControls();
                TopMostMessageBox.Show(label, messageCaption);


                if (blNewName)
                {

                    label = "All messages are in same folder";
                    TopMostMessageBox.Show(label, messageCaption);

                }





            
                if (System.IO.Directory.Exists(path))
                    Process.Start("explorer", path);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Same flow as ExportToEml, but uses export mode 6.
        /// </summary>
        private void ExportToText()
        {
            
            try
            {
                int i = 0;
                string failedFiles = string.Empty;
                while (i < srcMboxFiles.Count)
                {
                    try
                    {
                        ConvertPstMails(srcMboxFiles[i].ToString());
                        if (isRestore)
                        {
                            break;
                        }

                        string fileName = string.Empty;
                        int lastIndex = srcMboxFiles[i].ToString().LastIndexOf(Convert.ToChar(@"\"));
                        if (lastIndex != -1)
                        {
                            fileName = srcMboxFiles[i].ToString().Substring(lastIndex + 1);
                        }

                        string eMLspecifiedLocation = string.Empty;
                        if (oneFolderCheckBox.Checked)
                            eMLspecifiedLocation = OutputTextBox.Text;
                        else
                        {
                            // If the output box is empty, the folder becomes a backslash plus the
                            // file name, which on Windows resolves to the root of the current
                            // drive.
                            eMLspecifiedLocation = OutputTextBox.Text + @"\" + fileName;
                            System.IO.DirectoryInfo di = System.IO.Directory.CreateDirectory(eMLspecifiedLocation);

                        }
                        ReadFolderStructureAdvance(6, parentFormController._PstObj.PstTree, null, null, eMLspecifiedLocation, srcMboxFiles[i].ToString(), "", null, srcMboxFiles[i].ToString());
                    }
                    catch (Exception ex)
                    { failedFiles += Environment.NewLine + "Not exported : " + srcMboxFiles[i] + " (" + ex.Message + ")"; }
                    i = i + 1;
                }

                string label = string.Empty;
                if (isRestore)
                    label = "EML";
                else
                    label = "MBOX";


                label = label + " files generated" + Environment.NewLine + "Output Location : " + OutputTextBox.Text.Trim() + failedFiles;



                string path = OutputTextBox.Text;
                ResetControls();
                DialogResult result = TopMostMessageBox.Show(label, messageCaption);


                if (blNewName)
                {

                    label = "All messages are in same folder";
                    TopMostMessageBox.Show(label, messageCaption);

                }





               
                if (System.IO.Directory.Exists(path))
                    Process.Start("explorer", path);
            }
            catch
            {
            }
        }
        /// <summary>
        /// DOCX export through Word (mode 7). Word must be started before any file is converted and
        /// closed after the loop, so it is started once for the whole batch.
        /// </summary>
        private void ExportToDocx()
        {
            try
            {
                // A new UseOffice object is built on every run. A failure here is ignored, and the
                // InitWord call below then runs on whatever the field already holds.
                try
                {
                    objOfficeMData = new SautinSoft.UseOffice();
                    objOfficeMData.Serial = "YOUR-USEOFFICE-SERIAL";
                }
                catch
                {

                } 
                try
                {
                    int retValue = objOfficeMData.InitWord();
                    // A return value of 4 is the only one that stops the export. The message is
                    // shown and the method returns before the loop, so no file is processed,
                    // CloseWord and ResetControls are not called and no summary appears. Any other
                    // return value, or an exception from InitWord, lets the batch go on.
                    if (retValue == 4)
                    {
                        string wordLabel = "Please install Ms Word for generating PDF files.\n・Ms Word 2000-2003; Ms Word 2007 (32-bit) or Ms Word 2010 (32-bit) should be installed.\n・Ms Word 2007 (64-bit) or 2010 (64-bit) is NOT supported!\n・Ms Word Web App is NOT supported!";
                        DialogResult wordResult = TopMostMessageBox.Show(wordLabel, messageCaption);
                        
                        return;
                    }
                }
                catch
                {
                }

                // Word stays started for the whole loop below, which is otherwise the same as in
                // ExportToEml apart from mode 7.
                int i = 0;
                string failedFiles = string.Empty;
                while (i < srcMboxFiles.Count)
                {
                    try
                    {
                        ConvertPstMails(srcMboxFiles[i].ToString());
                        if (isRestore)
                        {
                            break;
                        }

                        string fileName = string.Empty;
                        int lastIndex = srcMboxFiles[i].ToString().LastIndexOf(Convert.ToChar(@"\"));
                        if (lastIndex != -1)
                        {
                            fileName = srcMboxFiles[i].ToString().Substring(lastIndex + 1);
                        }
                        
                        string eMLspecifiedLocation = string.Empty;
                        if (oneFolderCheckBox.Checked)
                            eMLspecifiedLocation = OutputTextBox.Text;
                        else
                        {
                            eMLspecifiedLocation = OutputTextBox.Text + @"\" + fileName;
                            System.IO.DirectoryInfo di = System.IO.Directory.CreateDirectory(eMLspecifiedLocation);

                        }
                        ReadFolderStructureAdvance(7, parentFormController._PstObj.PstTree, null, null, eMLspecifiedLocation, srcMboxFiles[i].ToString(), "", null, srcMboxFiles[i].ToString());

                    }
                    catch (Exception ex)
                    { failedFiles += Environment.NewLine + "Not exported : " + srcMboxFiles[i] + " (" + ex.Message + ")"; }
                    i = i + 1;
                }

                // CloseWord runs after the loop whether the loop finished or stopped at isRestore,
                // and it runs before any dialog. An error while closing is ignored, so the summary
                // still appears.
                try
                {

                    objOfficeMData.CloseWord();

                }
                catch { }

                string label = string.Empty;
                if (isRestore)
                    label = "EML";
                else
                    label = "MBOX";


                label = label + " files generated" + Environment.NewLine + "Output Location : " + OutputTextBox.Text.Trim() + failedFiles;


                string path = OutputTextBox.Text;
                ResetControls();
                DialogResult result = TopMostMessageBox.Show(label, messageCaption);


                if (blNewName)
                {

                    label = "All messages are in same folder";
                    TopMostMessageBox.Show(label, messageCaption);

                }





                if (System.IO.Directory.Exists(path))
                    Process.Start("explorer", path);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Same Word-based flow as ExportToDocx, but uses export mode 8.
        /// </summary>
        private void ExportToRtf()
        {
            try
            {
                try
                {
                    objOfficeMData = new SautinSoft.UseOffice();
                    objOfficeMData.Serial = "YOUR-USEOFFICE-SERIAL";
                }
                catch
                {

                }
                try
                {
                    // This is the same Word start and return-value check as in ExportToDocx, with
                    // mode 8 used in the loop.
                    int retValue = objOfficeMData.InitWord();
                    if (retValue == 4)
                    {
                        string wordLabel = "Please install Ms Word for generating PDF files.\n・Ms Word 2000-2003; Ms Word 2007 (32-bit) or Ms Word 2010 (32-bit) should be installed.\n・Ms Word 2007 (64-bit) or 2010 (64-bit) is NOT supported!\n・Ms Word Web App is NOT supported!";
                        DialogResult wordResult = TopMostMessageBox.Show(wordLabel, messageCaption);
                        
                        return;
                    }
                }
                catch
                {
                }

                int i = 0;
                string failedFiles = string.Empty;
                while (i < srcMboxFiles.Count)
                {
                    try
                    {
                        ConvertPstMails(srcMboxFiles[i].ToString());
                        if (isRestore)
                        {
                            break;
                        }

                        string fileName = string.Empty;
                        int lastIndex = srcMboxFiles[i].ToString().LastIndexOf(Convert.ToChar(@"\"));
                        if (lastIndex != -1)
                        {
                            fileName = srcMboxFiles[i].ToString().Substring(lastIndex + 1);
                        }

                        string eMLspecifiedLocation = string.Empty;
                        if (oneFolderCheckBox.Checked)
                            eMLspecifiedLocation = OutputTextBox.Text;
                        else
                        {
                            eMLspecifiedLocation = OutputTextBox.Text + @"\" + fileName;
                            System.IO.DirectoryInfo di = System.IO.Directory.CreateDirectory(eMLspecifiedLocation);

                        }
                        ReadFolderStructureAdvance(8, parentFormController._PstObj.PstTree, null, null, eMLspecifiedLocation, srcMboxFiles[i].ToString(), "", null, srcMboxFiles[i].ToString());

                    }
                    catch (Exception ex)
                    { failedFiles += Environment.NewLine + "Not exported : " + srcMboxFiles[i] + " (" + ex.Message + ")"; }
                    i = i + 1;
                }

                try
                {

                    // Word is closed here on every path that reaches the end of the loop, as in
                    // ExportToDocx.
                    objOfficeMData.CloseWord();

                }
                catch { }

                string label = string.Empty;
                if (isRestore)
                    label = "EML";
                else
                    label = "MBOX";


                label = label + " files generated" + Environment.NewLine + "Output Location : " + OutputTextBox.Text.Trim() + failedFiles;


                string path = OutputTextBox.Text;
                ResetControls();
                DialogResult result = TopMostMessageBox.Show(label, messageCaption);


                if (blNewName)
                {

                    label = "All messages are in same folder";
                    TopMostMessageBox.Show(label, messageCaption);

                }




                if (System.IO.Directory.Exists(path))
                    Process.Start("explorer", path);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Same flow as ExportToEml, but uses export mode 4.
        /// </summary>
        private void ExportToMbox()
        {
            try
            {
                int i = 0;
                string failedFiles = string.Empty;
                while (i < srcMboxFiles.Count)
                {
                    try
                    {
                        ConvertPstMails(srcMboxFiles[i].ToString());
                        if (isRestore)
                        {
                            break;
                        }

                        string fileName = string.Empty;
                        int lastIndex = srcMboxFiles[i].ToString().LastIndexOf(Convert.ToChar(@"\"));
                        if (lastIndex != -1)
                        {
                            fileName = srcMboxFiles[i].ToString().Substring(lastIndex + 1);
                        }

                        string eMLspecifiedLocation = string.Empty;
                        if (oneFolderCheckBox.Checked)
                            eMLspecifiedLocation = OutputTextBox.Text;
                        else
                        {
                            eMLspecifiedLocation = OutputTextBox.Text + @"\" + fileName;
                            System.IO.DirectoryInfo di = System.IO.Directory.CreateDirectory(eMLspecifiedLocation);

                        }
                        // Mode 4 is passed, and the folder rules, failure text and summary are the
                        // same as in ExportToEml.
                        ReadFolderStructureAdvance(4, parentFormController._PstObj.PstTree, null, null, eMLspecifiedLocation, srcMboxFiles[i].ToString(), "", null, srcMboxFiles[i].ToString());
                    }
                    catch (Exception ex)
                    { failedFiles += Environment.NewLine + "Not exported : " + srcMboxFiles[i] + " (" + ex.Message + ")"; }
                    i = i + 1;
                }

                string label = string.Empty;
                if (isRestore)
                    label = "EML";
                else
                    label = "MBOX";


                label = label + " files generated" + Environment.NewLine + "Output Location : " + OutputTextBox.Text.Trim() + failedFiles;



                string path = OutputTextBox.Text;
                ResetControls();
                DialogResult result = TopMostMessageBox.Show(label, messageCaption);


                if (blNewName)
                {

                    label = "All messages are in same folder";
                    TopMostMessageBox.Show(label, messageCaption);

                }


                if (System.IO.Directory.Exists(path))
                    Process.Start("explorer", path);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Exports each file with mode 9 into its own folder, then packs that folder into a tar.gz
        /// in the output folder and deletes the folder once the archive is written. The one-folder
        /// option is not consulted.
        /// </summary>
        private void ExportToTarGz()
        {
           
            try
            {
                int i = 0;
                string failedFiles = string.Empty;
                while (i < srcMboxFiles.Count)
                {
                    try
                    {
                        ConvertPstMails(srcMboxFiles[i].ToString());
                        if (isRestore)
                        {
                            break;
                        }

                        string fileName = string.Empty;
                        int lastIndex = srcMboxFiles[i].ToString().LastIndexOf(Convert.ToChar(@"\"));
                        if (lastIndex != -1)
                        {
                            fileName = srcMboxFiles[i].ToString().Substring(lastIndex + 1);
                        }

                        string eMLspecifiedLocation = string.Empty;
                        // A separate folder per file is always used here because that folder is
                        // the unit that gets archived and then deleted below.
                        eMLspecifiedLocation = OutputTextBox.Text + @"\" + fileName;
                        System.IO.DirectoryInfo di = System.IO.Directory.CreateDirectory(eMLspecifiedLocation);
                        ReadFolderStructureAdvance(9, parentFormController._PstObj.PstTree, null, null, eMLspecifiedLocation, srcMboxFiles[i].ToString(), "", null, srcMboxFiles[i].ToString());

                        string gzPath = eMLspecifiedLocation;
                        string newMboxFileName = fileName;
                        #region gz archive
                        // Archive errors are caught here and are not added to the failure text, so
                        // a file whose archive step fails still counts as done in the summary, and
                        // its folder stays in place.
                        try
                        {
                            // The -1 and -2 passed to UpdateProgress come before archiving and after
                            // a successful write. They bracket the archive step for whatever
                            // status UpdateProgress shows.
                            UpdateProgress(-1);


                            Chilkat.Tar tar = new Chilkat.Tar();
                            // If unlocking fails, no archive is written and the exported folder is
                            // kept. Nothing is added to the failure text and no progress update is
                            // sent after the -1.
                            bool success = tar.UnlockComponent("YOUR-CHILKAT-UNLOCK-CODE");
                            if (success == true)
                            {
                                // The tar is written in the ustar format before the directory is
                                // added.
                                tar.WriteFormat = "ustar";

                                success = tar.AddDirRoot(gzPath);
                                if (success == true)
                                {

                                    // Only the last extension is removed: "inbox.mbox" becomes
                                    // "inbox" and "my.inbox.mbox" becomes "my.inbox". A name
                                    // without a dot is kept whole.
                                    int dotName = newMboxFileName.LastIndexOf('.');

                                    if (dotName != -1)
                                        newMboxFileName = newMboxFileName.Remove(dotName, newMboxFileName.Length - dotName);

                                    // Example: output "C:\out" with fileName "inbox.mbox" gives
                                    // "C:\out\inbox.tar.gz". An empty fileName gives
                                    // "C:\out\.tar.gz". Sources that differ only in extension,
                                    // such as "a.mbox" and "a.mbx", both target "C:\out\a.tar.gz".
                                    string tarGzPath = OutputTextBox.Text + @"\" + newMboxFileName + ".tar.gz";


                                    success = tar.WriteTarGz(tarGzPath);
                                    if (success)
                                    {
                                        UpdateProgress(-2);
                                        // The folder is removed with all its contents only after
                                        // WriteTarGz reports success, so the exported messages are
                                        // never deleted before an archive exists.
                                        Directory.Delete(gzPath, true);
                                    }
                                }
                            }
                        }
                        catch
                        {

                        }

                        #endregion

                    }
                    catch (Exception ex)
                    { failedFiles += Environment.NewLine + "Not exported : " + srcMboxFiles[i] + " (" + ex.Message + ")"; }
                    i = i + 1;
                }

                string label = string.Empty;
                if (isRestore)
                    label = "EML";
                else
                    label = "MBOX";


                label = label + " files generated" + Environment.NewLine + "Output Location : " + OutputTextBox.Text.Trim() + failedFiles;



                string path = OutputTextBox.Text;
                ResetControls();
                DialogResult result = TopMostMessageBox.Show(label, messageCaption);


                if (blNewName)
                {

                    label = "All messages are in same folder";
                    TopMostMessageBox.Show(label, messageCaption);

                }





                if (System.IO.Directory.Exists(path))
                    Process.Start("explorer", path);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Exports each file with mode 3, always into its own subfolder regardless of the
        /// one-folder option. Before the export it also stores the current file name in
        /// sourceFileName.
        /// </summary>
        private void ExportToHtmlOrMhtml()
        {
            try
            {
                int i = 0;
                string failedFiles = string.Empty;
                while (i < srcMboxFiles.Count)
                {
                    try
                    {
                        ConvertPstMails(srcMboxFiles[i].ToString());
                        if (isRestore)
                        {
                            break;
                        }

                        string fileName = string.Empty;
                        int lastIndex = srcMboxFiles[i].ToString().LastIndexOf(Convert.ToChar(@"\"));
                        if (lastIndex != -1)
                        {
                            fileName = srcMboxFiles[i].ToString().Substring(lastIndex + 1);
                            // sourceFileName is set before ReadFolderStructureAdvance runs, so
                            // code that reads it during that call sees the current file. It is set
                            // only when the path contains a backslash; otherwise it keeps the
                            // value from an earlier file or run.
                            sourceFileName = fileName;
                        }

                        // The one-folder option is not checked here, so even when it is ticked
                        // each source file gets a subfolder such as "C:\out\inbox.mbox".
                        string eMLspecifiedLocation = OutputTextBox.Text + @"\" + fileName;
                        System.IO.DirectoryInfo di = System.IO.Directory.CreateDirectory(eMLspecifiedLocation);
                        ReadFolderStructureAdvance(3, parentFormController._PstObj.PstTree, null, null, eMLspecifiedLocation, srcMboxFiles[i].ToString(), "", null, srcMboxFiles[i].ToString());
                    }
                    catch (Exception ex)
                    { failedFiles += Environment.NewLine + "Not exported : " + srcMboxFiles[i] + " (" + ex.Message + ")"; }
                    i = i + 1;
                }

                string label = string.Empty;
                if (isRestore)
                    label = "EML";
                else
                    label = "MBOX";


                label = label + " files generated" + Environment.NewLine + "Output Location : " + OutputTextBox.Text.Trim() + failedFiles;



                string path = OutputTextBox.Text;
                ResetControls();
                DialogResult result = TopMostMessageBox.Show(label, messageCaption);


                if (blNewName)
                {

                    label = "All messages are in same folder";
                    TopMostMessageBox.Show(label, messageCaption);

                }


                // As in the other methods, Explorer opens the output folder itself, not the
                // per-file subfolder, and only if that folder exists.
                if (System.IO.Directory.Exists(path))
                {
                    Process.Start("explorer", path);
                }
            }
            catch
            {
            }
        }

        #endregion

    }
}
