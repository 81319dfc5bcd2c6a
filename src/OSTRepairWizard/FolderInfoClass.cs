/*
 * A plain holder for two strings, exposed as FolderName and Parent; both are null until set, and
 * values are stored without any checks.
 */
namespace OSTRepairWizard
{
    public class FolderInfoClass
    {
        private string fName;
        private string parentName;

        public FolderInfoClass()
        {
        }

        public string FolderName
        {
            get { return fName; }
            set { fName = value; }
        }

        public string Parent
        {
            get { return parentName; }
            set { parentName = value; }
        }
    }
}
