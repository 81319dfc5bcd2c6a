// Stand-in for the Notes client's COM session (Domino.NotesSession). The Notes client is a host program
// that isn't here: this session signs nobody in, and its databases are plain files written by
// NotesDatabase (see there for the file's layout).
namespace Domino
{
    public class NotesSession
    {
        /// <summary>The release string the client reports; the program takes its version from it.</summary>
        public string NotesVersion
        {
            get { return "Release 9.0.1"; }
        }

        /// <summary>Signing in is not rebuilt: the password is taken as given.</summary>
        public void Initialize(string password)
        {
        }

        /// <summary>Opens a database (or template) by server and file name; nothing is read until used.</summary>
        public NotesDatabase GetDatabase(string server, string fileName, bool createOnFail)
        {
            return new NotesDatabase(fileName, null);
        }

        public NotesStream CreateStream()
        {
            return new NotesStream();
        }
    }
}
