/*
 * Handles the wizard's output step. It sets the output target and its default path, builds a file
 * name for each message, shows progress on a status label and a progress bar, and for the Exchange
 * target signs in to Office 365 over EWS and starts a worker thread. Sign-in runs OnWorkerDoWork,
 * then SignInToOffice365, then StartWorker, which runs ExportToExchange on a new thread.
 * ResetControls puts the controls back after a failure. Every method that touches controls first
 * checks InvokeRequired and, off the UI thread, calls itself again through Invoke.
 */
using StringResources;
using System;
using System.IO;               
using System.ComponentModel;
using System.Text; 
using System.Windows.Forms;
using System.Net;
using Aspose.Email.Clients;
using Aspose.Email.Clients.Exchange;
using Aspose.Email.Storage.Pst;
using Aspose.Email.Clients.Exchange.WebService;
using Aspose.Email;
using System.Threading;


namespace OSTRepairWizard
{
    public partial class MainWindow : Form
    {              
        /// <summary>
        /// EWS connection set by SignInToOffice365. It is cleared when a sign-in attempt fails, and
        /// by ResetControls when OperationType is 11.
        /// </summary>
        private IEWSClient Client;
        /// <summary>
        /// Mailbox details fetched for the typed address once the EWS client exists, using the same
        /// connection.
        /// </summary>
        private ExchangeMailboxInfo mailboxInfo;

        /// <summary>
        /// Progress codes: -1 means completed, -2 means failed, 0 means connecting, 1 means
        /// connected, and a value above 1 is a count shown in the label and set as the bar value.
        /// Each of the two try blocks swallows its own errors, so a failure in the first one does
        /// not stop the label update in the second.
        /// </summary>
        private void UpdateProgressStatus(int i)
        {
            Object[] objArray;          
            try
            {
                // The first block only handles the bar and the completion or failure text. Its
                // final branch shows the bar for any other code, including 0, 1 and negative
                // values other than -1 and -2.
                if (!this.mainPanel.InvokeRequired)
                {     
                    if (i == -1)
                    {                         
                        this.statusLabel.Visible = true;
                        this.statusLabel.Text = "Conversion Completed";
                        this.progressBar.Visible = false;                        
                    }
                    else if (i == -2)
                    {                        
                        this.statusLabel.Visible = true;
                        this.statusLabel.Text = "Conversion Failed";
                        this.progressBar.Visible = false;                        
                    }
                    else
                    {
                        this.progressBar.Visible = true;
                        this.statusLabel.Visible = true;
                        // Setting Value outside the bar's Minimum to Maximum range throws
                        // ArgumentOutOfRangeException. The empty catch below absorbs it, so that
                        // update is simply lost.
                        if (i > 0)
                            this.progressBar.Value = i;
                    }
                }                
                else
                {
                    // Off the UI thread the whole method is marshalled. Both blocks do this, so a
                    // call from a worker thread makes the UI thread run the method once for each
                    // block.
                    MainWindow.TotalCountHandler myDelegate = new MainWindow.TotalCountHandler(this.UpdateProgressStatus);
                    object[] params1 = new object[1];
                    params1[0] = i;
                    objArray = params1;
                    Object objFoo = this.Invoke(myDelegate, objArray);
                }
            }
            catch
            {
            }
            try
            {
                // Checked on statusLabel rather than mainPanel. Both controls belong to the same
                // form, so both checks give the same answer.
                if (this.statusLabel.InvokeRequired)
                {
                    MainWindow.TotalCountHandler myDelegate = new MainWindow.TotalCountHandler(this.UpdateProgressStatus);                    
                    object[] params1 = new object[1];
                    params1[0] = i;
                    objArray = params1;
                    Object objFoo = this.Invoke(myDelegate, objArray);                                       
                }
                else
                {
                    // The -1 and -2 codes return right after updating, so the count branches below
                    // never run for them.
                    if (i == -1)
                    {                          
                        this.statusLabel.Visible = true;
                        this.statusLabel.Text = "Conversion Completed";                       
                        this.progressBar.Visible = false;                        
                        return;
                    }
                    else if (i == -2)
                    {                           
                        this.statusLabel.Visible = true;
                        this.statusLabel.Text = "Conversion Failed";                        
                        this.progressBar.Visible = false;                        
                        return;
                    }
                    else if (i == 0)
                    {                        
                        this.statusLabel.Visible = true;
                        this.statusLabel.Text = "Connecting ...";                        
                    }
                    else if (i == 1)
                    {                        
                        this.statusLabel.Visible = true;
                        string pri_string = string.Empty;
                        // The text for code 1 is fixed and contains no count.
                        pri_string += "Connected! - Getting Mailbox Items - Mailboxes Found : " + " Processing";
                        this.statusLabel.Text = pri_string;
                    }
                    else if (i > 1)
                    {                        
                        this.statusLabel.Visible = true;
                        string pri_string = string.Empty;
                        // For a count of 42 the label shows string 8576, then "42", then string
                        // 8625.
                        pri_string += StringResources.StringTable.GetString(8576) + i.ToString() + StringResources.StringTable.GetString(8625);
                        this.statusLabel.Text = pri_string;
                    }
                }
            }
            catch
            {
            }
        }
       

        /// <summary>
        /// Reads string table entry 8638, encodes it as UTF-8 and passes the bytes as a stream to
        /// the Aspose.Email license loader. Any failure is not caught here and goes to the caller.
        /// </summary>
        private void ApplyLicense()
        {
            string str1 = StringResources.StringTable.GetString(8638);
            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(str1);
            MemoryStream lic1 = new MemoryStream(bytes);                     
            Aspose.Email.License license1 = new Aspose.Email.License();                      
            license1.SetLicense(lic1);        
        }

        /// <summary>
        /// Returns the form to its idle state after a run or a failure. It clears WorkerThread and
        /// CancelRequested, re-enables input and hides progress. It can be called from any thread
        /// because it re-invokes itself on the UI thread.
        /// </summary>
        private void ResetControls()
        {
            try
            {
                if (!this.mainPanel.InvokeRequired)
                {
                    WorkerThread = null;
                    ActionButton.Enabled = true;
                    progressBar.Visible = false;
                    statusLabel.Visible = false;
                    ActionButton.Text = StringResources.StringTable.GetString(10722);
                    CancelRequested = false;
                    OutputTypeComboBox.Enabled = true;
                    // Operation types 0, 5 and 12 use no per-message naming, so the file name
                    // format box stays disabled for them.
                    if (OperationType == 0 || OperationType == 5 || OperationType == 12)
                        FileNameFormatComboBox.Enabled = false;
                    else
                        FileNameFormatComboBox.Enabled = true;
                    // Type 11 is the Exchange target. It drops the signed-in client and shows the
                    // email and password fields in place of the output path and browse button, so
                    // the next run must sign in again.
                    if (OperationType == 11)
                    {
                        Client = null;
                        ModeName = StringResources.StringTable.GetString(1827);
                        FileNameFormatComboBox.Enabled = false;
                        outputLabel.Visible = false;
                        OutputTextBox.Visible = false;
                        browseButton.Visible = false;
                        emailLabel.Visible = true;
                        EmailTextBox.Visible = true;
                        passwordLabel.Visible = true;
                        PasswordTextBox.Visible = true;
                        EmailTextBox.Enabled = true;
                        PasswordTextBox.Enabled = true;
                    }
                    OutputTextBox.Enabled = true;
                    browseButton.Enabled = true;
                }
                else
                {
                    // The delegate is invoked with an empty argument array because ResetControls
                    // takes no parameters.
                    MainWindow.RefreshTreeHandler myDelegate = new MainWindow.RefreshTreeHandler(this.ResetControls);
                    object objFoo = this.Invoke(myDelegate, new Object[] { });
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Types 0 and 12 write a single file and use the save dialog. Every other type writes into
        /// a folder and uses the folder dialog. ModeName gets table entry 1827 for folder output
        /// and 2105 for file output.
        /// </summary>
        private void OnBrowseOutputClicked(object sender, EventArgs e)
        {                    
            if (OperationType != 0 && OperationType != 12)
            {             
                if (folderDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {                                             
                    // The timestamp has no characters that are invalid in a path, so it can be
                    // used directly inside a folder or file name.
                    string NewFolderName = DateTime.Now.ToString("d_MM_yyyy_H_mm_ss");
                    string selectedPath = folderDialog.SelectedPath;
                    selectedPath = selectedPath + "\\OSTRepair_" + NewFolderName;
                    // The timestamped subfolder is created on disk as soon as the dialog closes
                    // with OK, whether or not a conversion is run afterwards.
                    DirectoryInfo dirInfo= Directory.CreateDirectory(selectedPath);
                    OutputTextBox.Text = selectedPath;                  
                    ModeName = StringResources.StringTable.GetString(1827);                    
                }
            }
            else
            {
               if(OperationType == 0)
               {
                    string NewFileName = DateTime.Now.ToString("d_MM_yyyy_H_mm_ss");
                    NewFileName = "OSTRepair_" + NewFileName;
                    // Pre-filling the name gives each save a new default of OSTRepair_ followed by
                    // the current time.
                    this.saveDialog.FileName = NewFileName;     
                    if (saveDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {                        
                        OutputTextBox.Text = saveDialog.FileName;                        
                        ModeName = StringResources.StringTable.GetString(2105);                              
                    }
               }
                else
               if (OperationType == 12)
               {
                   string NewFileName = DateTime.Now.ToString("d_MM_yyyy_H_mm_ss");
                   NewFileName = "OSTRepair_" + NewFileName;
                   this.saveDialog.FileName = NewFileName;
                   // The filter is set on the shared saveDialog and remains on it afterwards,
                   // because the type 0 branch does not set a filter.
                   saveDialog.Filter = "Zmime Files (*.zmime)|*.zmime";
                   if (saveDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                   {
                       OutputTextBox.Text = saveDialog.FileName;
                       ModeName = StringResources.StringTable.GetString(2105);
                   }
               }                  
            }
        }

        /// <summary>
        /// Sets the defaults for operation type 0: a single file on the Desktop and the first
        /// format, output type and split size. It then trims OutputTypeComboBox to match
        /// restrictedMode and isTrialMode.
        /// </summary>
        private bool InitializeOptions()
        {
            fileNameFormat = 0;
            FileNameFormatComboBox.SelectedIndex = 0;
            OutputTypeComboBox.SelectedIndex = 0;
            OperationType = 0;                          
            FileNameFormatComboBox.Enabled = false;
            OutputTextBox.Text = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop);
            // This must run before the next lines append the file name, so InitialDirectory gets
            // the Desktop folder and not the full .msg path.
            saveDialog.InitialDirectory = OutputTextBox.Text;
            ModeName = StringResources.StringTable.GetString(2105);
            string NewFileName = System.DateTime.Now.ToString("d_MM_yyyy_H_mm_ss");

            NewFileName = "OSTRepair_" + NewFileName;
            this.saveDialog.FileName = NewFileName;
            OutputTextBox.Text = OutputTextBox.Text + @"\" + NewFileName + ".msg";

            // Each RemoveAt shifts the later items down, so repeating the same index removes a run
            // of items. Four removals at index 11 take out the original items 11 through 14. When
            // restrictedMode is true and isTrialMode is true, nothing is removed.
            if (restrictedMode == true && this.isTrialMode == false)
            {
                OutputTypeComboBox.Items.RemoveAt(11);
                OutputTypeComboBox.Items.RemoveAt(11);
                OutputTypeComboBox.Items.RemoveAt(11);
                OutputTypeComboBox.Items.RemoveAt(11);
            }
            else if (restrictedMode == false)
            {
                // Eleven removals at index 4 take out the original items 4 through 14. The list
                // needs at least 15 items, or RemoveAt throws ArgumentOutOfRangeException.
                OutputTypeComboBox.Items.RemoveAt(4);
                OutputTypeComboBox.Items.RemoveAt(4);
                OutputTypeComboBox.Items.RemoveAt(4);
                OutputTypeComboBox.Items.RemoveAt(4);
                OutputTypeComboBox.Items.RemoveAt(4);
                OutputTypeComboBox.Items.RemoveAt(4);
                OutputTypeComboBox.Items.RemoveAt(4);
                OutputTypeComboBox.Items.RemoveAt(4);
                OutputTypeComboBox.Items.RemoveAt(4);
                OutputTypeComboBox.Items.RemoveAt(4);
                OutputTypeComboBox.Items.RemoveAt(4);
            }
            
            this.splitSizeComboBox.SelectedIndex = 0;
            return true;
        }

        /// <summary>
        /// Builds a name for one message from its sanitized subject, sender and date parts, in the
        /// order chosen by fileNameFormat. The saveAs value is used only by format 9. A value of
        /// fileNameFormat outside 0 to 9 matches no case and returns an empty string.
        /// </summary>
        private string BuildFileName(Aspose.Email.MailMessage msg, int saveAs)
        {
            string subfolder = string.Empty;
            string MailSubject = string.Empty;
            string FromEmail = string.Empty;
            string day = string.Empty;
            string month = string.Empty;
            string year = string.Empty;
            string hour = string.Empty;
            string min = string.Empty;
            string sec = string.Empty;
            try
            {
                // The characters replaced are those Windows forbids in file names, plus tab and
                // newline. For example, "Re: Plan" becomes "Re_ Plan". If Subject is null,
                // ToString throws, the catch absorbs it, and the subject part stays empty.
                if (msg.Subject.ToString().Length > 0)
                {
                    MailSubject = msg.Subject.ToString();
                    MailSubject = MailSubject.Replace(':', '_');
                    MailSubject = MailSubject.Replace('*', '_');
                    MailSubject = MailSubject.Replace('?', '_');
                    MailSubject = MailSubject.Replace('>', '_');
                    MailSubject = MailSubject.Replace('<', '_');
                    MailSubject = MailSubject.Replace('|', '_');
                    MailSubject = MailSubject.Replace('\"', '_');
                    MailSubject = MailSubject.Replace('\\', '_');
                    MailSubject = MailSubject.Replace('/', '_');
                    MailSubject = MailSubject.Replace('\t', '_');
                    MailSubject = MailSubject.Replace('\n', '_');                                                      
                }
            }
            catch
            {
            }
            try
            {
                // The sender gets the same replacements. A null From leaves FromEmail empty, while
                // the separators around it are still added.
                if (msg.From.ToString().Length > 0)
                {
                    FromEmail = msg.From.ToString();
                    FromEmail = FromEmail.Replace(':', '_');
                    FromEmail = FromEmail.Replace('*', '_');
                    FromEmail = FromEmail.Replace('?', '_');
                    FromEmail = FromEmail.Replace('>', '_');
                    FromEmail = FromEmail.Replace('<', '_');
                    FromEmail = FromEmail.Replace('|', '_');
                    FromEmail = FromEmail.Replace('\"', '_');
                    FromEmail = FromEmail.Replace('\\', '_');
                    FromEmail = FromEmail.Replace('/', '_');
                    FromEmail = FromEmail.Replace('\t', '_');
                    FromEmail = FromEmail.Replace('\n', '_');                                        
                }
            }
            catch
            {
            }
            // The date parts are plain integers without zero-padding, so day 5 gives "5" and not
            // "05".
            try
            {                
            day = msg.Date.Day.ToString();
            month = msg.Date.Month.ToString();
            year = msg.Date.Year.ToString();
            hour = msg.Date.Hour.ToString();
            min = msg.Date.Minute.ToString();
            sec = msg.Date.Second.ToString();
            }
            catch
            {
            }
            // Formats 1 and 2 differ only in date order: year-month-day against day-month-year.
            switch (fileNameFormat)
            {
                case 0:
                    subfolder = MailSubject + @"_" + day + "-"
                    + month + "-" + year;                    
                    break;
                case 1:
                    subfolder = FromEmail + @"_" + MailSubject + @"_"
                    + year + "-" + month + "-" + day;                    
                    break;
                case 2:
                    subfolder = FromEmail + @"_" + MailSubject + @"_"
                    + day + "-" + month + "-" + year;
                    break;
                case 3:
                    subfolder = day + "-" + month + "-" + year + @"_"
                        + FromEmail + @"_" + MailSubject;
                    break;
                case 4:
                    // Format 4 puts table entry 11072 between the date and the time and separates
                    // hour, minute and second with underscores.
                    subfolder = year + "-" + month + "-" + day + StringResources.StringTable.GetString(11072) + hour + "_" + min + "_" + sec + @"_"
                        + FromEmail + @"_" + MailSubject;
                    break;
                case 5:
                    // Hour and minute are joined with no separator and no padding, so hour 9 and
                    // minute 5 give "95".
                    subfolder = year + "-" + month + "-" + day + "-" + hour + min;
                    break;
                case 6:
                    subfolder = FromEmail + @"_" + year + "-" + month + "-" + day + "-" + hour + min;
                    break;
                case 7:
                    subfolder = month + "-" + day + "-" + year + @"_" + MailSubject + @"_" + FromEmail;
                    break;
                case 8:
                    subfolder = year + "-" + month + "-" + day + @"_" + FromEmail + @"_" + MailSubject;
                    break;
                // Format 9 names the file after the caller's number, so a saveAs of 42 gives "42".
                case 9:
                    subfolder = saveAs.ToString();
                    break;
            }
            // No extension is added here, and an empty subject or sender can leave leading or
            // repeated underscores.
            return subfolder;
        }

        public void SignInToOffice365()
        {
            string messageboxtitle;
            MessageBoxButtons messageboxbutton;
            try
            {
                // Text made only of spaces counts as empty because of the Trim. The fields are
                // still sent untrimmed to the credential below.
                if (EmailTextBox.Text.Trim() == string.Empty || PasswordTextBox.Text.Trim() == string.Empty)
                {
                    messageboxtitle = "Please Enter Office365/Exchange Email / Password";
                    messageboxbutton = MessageBoxButtons.OK;
                    DialogResult result1 = MessageBox.Show(messageboxtitle, messageCaption, messageboxbutton, MessageBoxIcon.Warning);
                    ResetControls();
                    return;
                }
                else
                {
                    try
                    {                        
                        UpdateProgress(-1);
                        // The domain is empty, so only the email address and password identify the
                        // account.
                        NetworkCredential nc = new NetworkCredential(this.EmailTextBox.Text, this.PasswordTextBox.Text, "");
                        Client=EWSClient.GetEWSClient(@"https://outlook.office365.com/EWS/Exchange.asmx", nc);                        
                        // With this set, the client takes folder paths separated by "/".
                        Client.UseSlashAsFolderSeparator = true;
                        // This call makes the first real request to the server, so bad credentials
                        // usually fail here and land in the catch below.
                        mailboxInfo = Client.GetMailboxInfo(EmailTextBox.Text);                        
                        // Reached only when both calls above returned without throwing.
                        if (Client == null)
                        {
                            messageboxtitle = "Invalid Email ID/Password";
                            messageboxbutton = MessageBoxButtons.OK;
                            DialogResult result1 = MessageBox.Show(messageboxtitle, messageCaption, messageboxbutton, MessageBoxIcon.Warning);
                            ResetControls();
                            return;
                        }
                    }
                    catch
                    {
                        // A client made before the failing call is not signed in: it is dropped,
                        // so every failure here stops the run.
                        Client = null;
                        if (Client == null)
                        {
                            messageboxtitle = "Invalid Email ID/Password";
                            messageboxbutton = MessageBoxButtons.OK;
                            DialogResult result1 = MessageBox.Show(messageboxtitle, messageCaption, messageboxbutton, MessageBoxIcon.Warning);
                            ResetControls();
                            return;
                        }
                    }
                    // StartWorker is reached only after a successful connection, because every
                    // failure path above returns first.
                    StartWorker();                      
                }                                
            }
            catch
            {
                // This outer catch covers failures outside the connection attempt, such as an
                // error thrown while a warning is being shown.
                messageboxtitle = "Connection failed: Ensure that the credentials are typed correctly.";
                messageboxbutton = MessageBoxButtons.OK;
                DialogResult result1 = MessageBox.Show(messageboxtitle, messageCaption, messageboxbutton, MessageBoxIcon.Warning);
                ResetControls();
            }
        }

        /// <summary>
        /// Starts ExportToExchange on the UI thread so the controls can change first.
        /// ActionButton stays enabled and gets new text, while the browse button and credential
        /// boxes are locked until ResetControls.
        /// </summary>
        private void StartWorker()
        {
            try
            {
                // Off the UI thread the method re-invokes itself, so the button and field changes
                // below always happen on the UI thread.
                if (!this.mainPanel.InvokeRequired)
                {
                    this.ActionButton.Enabled = true;
                    // A Thread is a foreground thread by default, so the process stays alive until
                    // ExportToExchange returns. ExportToExchange runs on this new thread and has
                    // to marshal its own control updates, as UpdateProgressStatus does.
                    WorkerThread = new Thread(new ThreadStart(this.ExportToExchange));
                    if (WorkerThread != null)
                    {
                        this.ActionButton.Text = StringResources.StringTable.GetString(1685);
                        this.browseButton.Enabled = false;
                        this.EmailTextBox.Enabled = false;
                        this.PasswordTextBox.Enabled = false;
                    }
                    // The controls are locked before the thread starts, so the export never sees
                    // the browse button or credential fields enabled.
                    WorkerThread.Start();                       
                }
                else
                {
                    MainWindow.ReloadTreeHandler myDelegate = new MainWindow.ReloadTreeHandler(this.StartWorker);
                    object objFoo = this.Invoke(myDelegate, new Object[] { });
                }
            }
            catch
            {
                // A thread that fails to start leaves the form locked, so the controls are
                // restored here.
                ResetControls();
            }
        }        

        /// <summary>
        /// Runs the sign-in off the UI thread so the form stays responsive while EWS connects.
        /// SignInToOffice365 already handles its own errors, so this catch only absorbs anything left
        /// over.
        /// </summary>
        private void OnWorkerDoWork(object sender, DoWorkEventArgs e)
        {
            // SignInToOffice365 calls ResetControls and StartWorker, and both marshal themselves
            // to the UI thread, so calling it from this handler keeps those control changes on the
            // UI thread.
            try
            {
                SignInToOffice365();
            }
            catch
            {
            }
        }
    }    
}
