/*
 * Holds one calendar entry as five plain strings: sender name, serial, subject, start date and end
 * date. Each property reads and writes its field with no checks, so null or any text is kept as
 * given. The empty constructor leaves all five fields null.
 */
namespace OSTRepairWizard
{
    public class CalendarClass
    {
        private string senderName;

        private string serial;

        private string subject;

        private string startingDate;

        private string endingDate;

        public string SenderName
        {
            get { return senderName; }
            set { senderName = value; }
        }

        public string Serial
        {
            get { return serial; }
            set { serial = value; }
        }

        public string Subject
        {
            get { return subject; }
            set { subject = value; }
        }

        /// <summary>
        /// Dates are kept as text, so nothing here parses them or checks that the start comes
        /// before the end.
        /// </summary>
        public string StartingDate
        {
            get { return startingDate; }
            set { startingDate = value; }
        }

        public string EndingDate
        {
            get { return endingDate; }
            set { endingDate = value; }
        }

        public CalendarClass()
        {
        }
    }
}
