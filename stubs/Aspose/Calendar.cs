// A small stand-in for Aspose.Email's calendar appointment (Aspose.Email.Calendar), writing and
// reading iCalendar (RFC 5545) text itself: no served iCalendar package runs on net48 here.
// Only the members the program calls are here.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace Aspose.Email.Calendar
{
    public enum AppointmentSaveFormat
    {
        Ics
    }

    /// <summary>One event: place, time, title, description, organizer and attendees.</summary>
    public class Appointment
    {
        public Appointment(string location, DateTime startDate, DateTime endDate, MailAddress organizer, MailAddressCollection attendees)
        {
            Location = location;
            StartDate = startDate;
            EndDate = endDate;
            Organizer = organizer;
            Attendees = attendees ?? new MailAddressCollection();
        }

        public string Location { get; set; }

        public DateTime StartDate { get; set; }

        public DateTime EndDate { get; set; }

        public MailAddress Organizer { get; set; }

        public MailAddressCollection Attendees { get; set; }

        public string Summary { get; set; }

        public string Description { get; set; }

        /// <summary>Reads the first event of an iCalendar file.</summary>
        public static Appointment Load(string fileName)
        {
            return IcsText.Read(File.ReadAllText(fileName, Encoding.UTF8));
        }
    }

    /// <summary>iCalendar text of one event (local "floating" times, escaped and folded lines).</summary>
    internal static class IcsText
    {
        private const string TimeFormat = "yyyyMMdd'T'HHmmss";

        public static string Write(Appointment appointment)
        {
            StringBuilder ics = new StringBuilder();
            Line(ics, "BEGIN:VCALENDAR");
            Line(ics, "VERSION:2.0");
            Line(ics, "PRODID:-//Stubs//Aspose.Email stand-in//EN");
            Line(ics, "METHOD:PUBLISH");
            Line(ics, "BEGIN:VEVENT");
            // A fresh UID and DTSTAMP are made on every write and the appointment keeps no
            // identifier of its own, unlike Aspose.Email's Appointment, which has a UniqueId, so
            // two writes of one appointment give different text.
            Line(ics, "UID:" + Guid.NewGuid().ToString());
            Line(ics, "DTSTAMP:" + DateTime.UtcNow.ToString(TimeFormat, CultureInfo.InvariantCulture) + "Z");
            Line(ics, "DTSTART:" + appointment.StartDate.ToString(TimeFormat, CultureInfo.InvariantCulture));
            Line(ics, "DTEND:" + appointment.EndDate.ToString(TimeFormat, CultureInfo.InvariantCulture));
            Line(ics, "SUMMARY:" + Escape(appointment.Summary));
            if (!string.IsNullOrEmpty(appointment.Description))
                Line(ics, "DESCRIPTION:" + Escape(appointment.Description));
            if (!string.IsNullOrEmpty(appointment.Location))
                Line(ics, "LOCATION:" + Escape(appointment.Location));
            if (appointment.Organizer != null)
                Line(ics, "ORGANIZER" + Name(appointment.Organizer) + ":mailto:" + appointment.Organizer.Address);
            foreach (MailAddress attendee in appointment.Attendees)
                Line(ics, "ATTENDEE" + Name(attendee) + ":mailto:" + attendee.Address);
            Line(ics, "END:VEVENT");
            Line(ics, "END:VCALENDAR");
            return ics.ToString();
        }

        public static Appointment Read(string text)
        {
            Dictionary<string, string> values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            MailAddress organizer = null;
            MailAddressCollection attendees = new MailAddressCollection();
            bool inEvent = false;
            // Unfold: a line starting with a space or tab continues the previous one.
            string unfolded = text.Replace("\r\n", "\n").Replace("\n ", "").Replace("\n\t", "");
            foreach (string line in unfolded.Split('\n'))
            {
                int colon = line.IndexOf(':');
                if (colon < 0)
                    continue;
                string name = line.Substring(0, colon);
                string value = line.Substring(colon + 1);
                string bareName = name.Split(';')[0].ToUpperInvariant();
                if (bareName == "BEGIN" && value.Trim() == "VEVENT")
                    inEvent = true;
                else if (bareName == "END" && value.Trim() == "VEVENT")
                    break;
                else if (inEvent && bareName == "ORGANIZER")
                    organizer = Address(name, value);
                else if (inEvent && bareName == "ATTENDEE")
                    attendees.Add(Address(name, value));
                else if (inEvent && !values.ContainsKey(bareName))
                    values[bareName] = value;
            }
            Appointment appointment = new Appointment(Unescape(Get(values, "LOCATION")), Time(Get(values, "DTSTART")), Time(Get(values, "DTEND")), organizer, attendees);
            appointment.Summary = Unescape(Get(values, "SUMMARY"));
            appointment.Description = Unescape(Get(values, "DESCRIPTION"));
            return appointment;
        }

        private static string Get(Dictionary<string, string> values, string name)
        {
            string value;
            return values.TryGetValue(name, out value) ? value : null;
        }

        /// <summary>
        /// Three forms are read: a UTC time with a trailing Z, which is turned into local time; a
        /// date alone; and a local date-time. A TZID parameter was cut off with the property name,
        /// so a zoned time is read as local time, where a full iCalendar reader would convert it.
        /// Any other form throws FormatException.
        /// </summary>
        private static DateTime Time(string value)
        {
            if (string.IsNullOrEmpty(value))
                return DateTime.MinValue;
            if (value.EndsWith("Z"))
                return DateTime.ParseExact(value.TrimEnd('Z'), TimeFormat, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal).ToLocalTime();
            if (value.Length == 8)
                return DateTime.ParseExact(value, "yyyyMMdd", CultureInfo.InvariantCulture);
            return DateTime.ParseExact(value, TimeFormat, CultureInfo.InvariantCulture);
        }

        private static MailAddress Address(string name, string value)
        {
            string address = value.StartsWith("mailto:", StringComparison.OrdinalIgnoreCase) ? value.Substring(7) : value;
            string displayName = null;
            foreach (string parameter in name.Split(';'))
            {
                if (parameter.StartsWith("CN=", StringComparison.OrdinalIgnoreCase))
                    displayName = parameter.Substring(3).Trim('"');
            }
            return new MailAddress(address, displayName);
        }

        private static string Name(MailAddress address)
        {
            return string.IsNullOrEmpty(address.DisplayName) ? string.Empty : ";CN=\"" + address.DisplayName.Replace("\"", "'") + "\"";
        }

        private static string Escape(string value)
        {
            if (value == null)
                return string.Empty;
            return value.Replace("\\", "\\\\").Replace(";", "\\;").Replace(",", "\\,").Replace("\r\n", "\\n").Replace("\n", "\\n").Replace("\r", "\\n");
        }

        private static string Unescape(string value)
        {
            if (value == null)
                return null;
            StringBuilder text = new StringBuilder();
            for (int i = 0; i < value.Length; i++)
            {
                if (value[i] == '\\' && i + 1 < value.Length)
                {
                    i++;
                    text.Append(value[i] == 'n' || value[i] == 'N' ? '\n' : value[i]);
                }
                else
                {
                    text.Append(value[i]);
                }
            }
            return text.ToString();
        }

        /// <summary>Appends a content line folded at 75 octets, ended with CRLF.</summary>
        internal static void Line(StringBuilder output, string line)
        {
            int count = 0;
            foreach (char c in line)
            {
                int size = Encoding.UTF8.GetByteCount(c.ToString());
                if (count + size > 75 && !char.IsLowSurrogate(c))
                {
                    output.Append("\r\n ");
                    count = 1;
                }
                output.Append(c);
                count += size;
            }
            output.Append("\r\n");
        }
    }
}
