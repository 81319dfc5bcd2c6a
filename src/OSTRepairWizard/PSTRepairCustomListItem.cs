/*
 * A ListView row that carries its column texts and the kind of item it shows. The reader fields
 * are public slots that the caller fills after construction. One constructor builds a five-column
 * mail-style row and the other a four-column date and subject row.
 */
using System.Resources;
using System.Windows.Forms;
using OSTRepairWizard;

namespace OSTRepairWizard
{
    public class PSTRepairCustomListItem : ListViewItem
    {
        public PSTRepairEmailItemsReader _EmailItem;
        public PSTRepairContactReader _Contact;
        public PSTRepairTaskReader _Task;
        public PSTRepairAppointmentReader _Appointment;
        public PSTRepairItemType _ItemType;

        /// <summary>
        /// Only Email, Task and Contact are recorded. Any other type, such as Appointment, leaves
        /// _ItemType at its default, Email, the enum's zero member.
        /// </summary>
        public PSTRepairCustomListItem(string from, string to, string subject, string date, string size, PSTRepairItemType type) : base(new string[]
        {
            from,
            to,
            subject,
            date,
            size
        })
        {
            if (type == PSTRepairItemType.Email)
            {
                _ItemType = PSTRepairItemType.Email;
            }
            else
            {
                if (type == PSTRepairItemType.Task)
                {
                    _ItemType = PSTRepairItemType.Task;
                }
                else
                {
                    if (type == PSTRepairItemType.Contact)
                    {
                        _ItemType = PSTRepairItemType.Contact;
                    }
                }
            }
        }

        /// <summary>
        /// Only Task is recorded; any other type falls back to Email.
        /// </summary>
        public PSTRepairCustomListItem(string startDate, string dueDate, string subject, string modified, PSTRepairItemType type)
            : base(new string[]
        {
            startDate,
            dueDate,
            subject,
            modified
        })
        {
            if (type == PSTRepairItemType.Task)
            {
                _ItemType = PSTRepairItemType.Task;
            }
        }
    }
}
