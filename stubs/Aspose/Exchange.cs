// A small stand-in for Aspose.Email's EWS client (Aspose.Email.Clients.Exchange and
// .WebService: EWSClient, IEWSClient, ExchangeMailboxInfo, ExchangeFolderInfo). The online
// mailbox (a server and its sign-in) can't be had here, so the client keeps the mailbox on this
// machine instead of at the address it is given: under the folder the EWS_LOCAL_MAILBOX
// environment variable names (else "LocalMailbox" in the user's local application data), one
// folder per mailbox address. Folders are directories; AppendMessage writes "<id>.eml" (MIME,
// through the MailMessage stand-in), CreateAppointment "<id>.ics", CreateContact "<id>.vcf" in
// the mailbox's "Contacts" folder. Sign-in is not rebuilt: the address and password are taken as
// given. Only the members the program calls are here.
using System.Net;

namespace Aspose.Email.Clients.Exchange
{
    public class ExchangeMailboxInfo
    {
        /// <summary>The mailbox's top folder (here a local directory).</summary>
        public string RootUri { get; set; }
    }

    public class ExchangeFolderInfo
    {
        /// <summary>The folder's address (here a local directory).</summary>
        public string Uri { get; set; }
    }
}

namespace Aspose.Email.Clients.Exchange.WebService
{
    using System;
    using System.IO;
    using System.Text;
    using Aspose.Email.Calendar;
    using Aspose.Email.Mapi;

    public interface IEWSClient
    {
        bool UseSlashAsFolderSeparator { get; set; }

        ExchangeMailboxInfo GetMailboxInfo(string mailboxAddress);

        ExchangeFolderInfo CreateFolder(string parentFolderUri, string folderName);

        ExchangeFolderInfo CreateFolder(string parentFolderUri, string folderName, object permissions, string folderType);

        string AppendMessage(string folderUri, MailMessage message);

        string CreateContact(MapiContact contact);

        string CreateAppointment(Appointment appointment, string folderUri);
    }

    public static class EWSClient
    {
        /// <summary>A client for the credentials' mailbox, kept in the local mailbox folder.</summary>
        public static IEWSClient GetEWSClient(string mailboxUri, NetworkCredential credentials)
        {
            string root = Environment.GetEnvironmentVariable("EWS_LOCAL_MAILBOX");
            if (string.IsNullOrEmpty(root))
                root = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "LocalMailbox");
            return new LocalEwsClient(root, credentials.UserName);
        }
    }

    internal class LocalEwsClient : IEWSClient
    {
        private readonly string root;
        private readonly string mailboxFolder;

        public LocalEwsClient(string root, string userName)
        {
            this.root = root;
            mailboxFolder = Path.Combine(root, Segment(userName));
            Directory.CreateDirectory(mailboxFolder);
        }

        public bool UseSlashAsFolderSeparator { get; set; }

        public ExchangeMailboxInfo GetMailboxInfo(string mailboxAddress)
        {
            string folder = Path.Combine(root, Segment(mailboxAddress));
            Directory.CreateDirectory(folder);
            return new ExchangeMailboxInfo { RootUri = folder };
        }

        public ExchangeFolderInfo CreateFolder(string parentFolderUri, string folderName)
        {
            return CreateFolder(parentFolderUri, folderName, null, null);
        }

        /// <summary>Creates the folder (with '/' in the name as a path, when asked) under the parent.</summary>
        public ExchangeFolderInfo CreateFolder(string parentFolderUri, string folderName, object permissions, string folderType)
        {
            string folder = parentFolderUri;
            string[] names = UseSlashAsFolderSeparator ? folderName.Split('/') : new[] { folderName };
            foreach (string name in names)
            {
                if (name.Length > 0)
                    folder = Path.Combine(folder, Segment(name));
            }
            Directory.CreateDirectory(folder);
            return new ExchangeFolderInfo { Uri = folder };
        }

        public string AppendMessage(string folderUri, MailMessage message)
        {
            string id = NewId();
            message.Save(Path.Combine(folderUri, id + ".eml"), SaveOptions.DefaultEml);
            return id;
        }

        public string CreateContact(MapiContact contact)
        {
            string id = NewId();
            string folder = Path.Combine(mailboxFolder, "Contacts");
            Directory.CreateDirectory(folder);
            contact.Save(Path.Combine(folder, id + ".vcf"), ContactSaveFormat.VCard);
            return id;
        }

        public string CreateAppointment(Appointment appointment, string folderUri)
        {
            string id = NewId();
            File.WriteAllText(Path.Combine(folderUri, id + ".ics"), IcsText.Write(appointment), new UTF8Encoding(false));
            return id;
        }

        private static string NewId()
        {
            return Guid.NewGuid().ToString("N");
        }

        /// <summary>A folder or mailbox name as one safe directory name.</summary>
        private static string Segment(string name)
        {
            foreach (char c in Path.GetInvalidFileNameChars())
                name = name.Replace(c, '_');
            return name.Replace('\\', '_').Replace('/', '_').Trim();
        }
    }
}
