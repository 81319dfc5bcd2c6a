// A small stand-in for Aspose.Email's MAPI contact (MapiContact and its field groups), writing
// the contact as vCard 3.0 text (RFC 2426) itself from its fields. Only the members the program
// calls are here.
using System.Collections.Generic;
using System.IO;
using System.Text;
using Aspose.Email.Calendar;

namespace Aspose.Email.Mapi
{
    public enum ContactSaveFormat
    {
        VCard
    }

    public class MapiContactNamePropertySet
    {
        public string DisplayName { get; set; }
        public string GivenName { get; set; }
        public string MiddleName { get; set; }
        public string Surname { get; set; }
        public string Nickname { get; set; }
    }

    public class MapiContactProfessionalPropertySet
    {
        public string Assistant { get; set; }
        public string CompanyName { get; set; }
        public string DepartmentName { get; set; }
        public string Title { get; set; }
        public string ManagerName { get; set; }
        public string OfficeLocation { get; set; }
        public string Profession { get; set; }
    }

    public class MapiContactPersonalInfoPropertySet
    {
        public MapiContactPersonalInfoPropertySet()
        {
            Children = new string[1];
        }

        public string BusinessHomePage { get; set; }
        public string PersonalHomePage { get; set; }
        public string[] Children { get; set; }
        public string Hobbies { get; set; }
        public string SpouseName { get; set; }
    }

    public class MapiContactTelephonePropertySet
    {
        public string AssistantTelephoneNumber { get; set; }
        public string BusinessTelephoneNumber { get; set; }
        public string Business2TelephoneNumber { get; set; }
        public string CallbackTelephoneNumber { get; set; }
        public string CarTelephoneNumber { get; set; }
        public string CompanyMainTelephoneNumber { get; set; }
        public string HomeTelephoneNumber { get; set; }
        public string Home2TelephoneNumber { get; set; }
        public string IsdnNumber { get; set; }
        public string MobileTelephoneNumber { get; set; }
        public string OtherTelephoneNumber { get; set; }
        public string PagerTelephoneNumber { get; set; }
        public string PrimaryTelephoneNumber { get; set; }
        public string RadioTelephoneNumber { get; set; }
        public string TelexNumber { get; set; }
        public string TtyTddPhoneNumber { get; set; }
    }

    public class MapiContactPhysicalAddress
    {
        public string Address { get; set; }
        public string Street { get; set; }
        public string City { get; set; }
        public string StateOrProvince { get; set; }
        public string PostalCode { get; set; }
        public string PostOfficeBox { get; set; }
        public string Country { get; set; }
    }

    public class MapiContactPhysicalAddressPropertySet
    {
        public MapiContactPhysicalAddressPropertySet()
        {
            WorkAddress = new MapiContactPhysicalAddress();
            HomeAddress = new MapiContactPhysicalAddress();
            OtherAddress = new MapiContactPhysicalAddress();
        }

        public MapiContactPhysicalAddress WorkAddress { get; set; }
        public MapiContactPhysicalAddress HomeAddress { get; set; }
        public MapiContactPhysicalAddress OtherAddress { get; set; }
    }

    /// <summary>An e-mail or fax entry; a cast from text makes one with that text as the address.</summary>
    public class MapiContactElectronicAddress
    {
        public string EmailAddress { get; set; }
        public string FaxNumber { get; set; }

        public static explicit operator MapiContactElectronicAddress(string address)
        {
            return new MapiContactElectronicAddress { EmailAddress = address };
        }
    }

    public class MapiContactElectronicAddressPropertySet
    {
        public MapiContactElectronicAddressPropertySet()
        {
            Email1 = new MapiContactElectronicAddress();
            Email2 = new MapiContactElectronicAddress();
            Email3 = new MapiContactElectronicAddress();
            BusinessFax = new MapiContactElectronicAddress();
            HomeFax = new MapiContactElectronicAddress();
        }

        public MapiContactElectronicAddress Email1 { get; set; }
        public MapiContactElectronicAddress Email2 { get; set; }
        public MapiContactElectronicAddress Email3 { get; set; }
        public MapiContactElectronicAddress BusinessFax { get; set; }
        public MapiContactElectronicAddress HomeFax { get; set; }
    }

    /// <summary>A contact; Save writes it as a vCard.</summary>
    public class MapiContact : IMapiMessageItem
    {
        public MapiContact()
        {
            NameInfo = new MapiContactNamePropertySet();
            ProfessionalInfo = new MapiContactProfessionalPropertySet();
            PersonalInfo = new MapiContactPersonalInfoPropertySet();
            Telephones = new MapiContactTelephonePropertySet();
            PhysicalAddresses = new MapiContactPhysicalAddressPropertySet();
            ElectronicAddresses = new MapiContactElectronicAddressPropertySet();
            Companies = new string[1];
        }

        public string Subject { get; set; }
        public string[] Companies { get; set; }
        public MapiContactNamePropertySet NameInfo { get; set; }
        public MapiContactProfessionalPropertySet ProfessionalInfo { get; set; }
        public MapiContactPersonalInfoPropertySet PersonalInfo { get; set; }
        public MapiContactTelephonePropertySet Telephones { get; set; }
        public MapiContactPhysicalAddressPropertySet PhysicalAddresses { get; set; }
        public MapiContactElectronicAddressPropertySet ElectronicAddresses { get; set; }

        /// <summary>
        /// The format argument is ignored here, so every call writes the contact as vCard text.
        /// Aspose's MapiContact instead writes the format it is given, such as vCard or MSG.
        /// </summary>
        public void Save(string fileName, ContactSaveFormat format)
        {
            File.WriteAllBytes(fileName, ToVCardBytes());
        }

        internal byte[] ToVCardBytes()
        {
            return Encoding.UTF8.GetBytes(ToVCard());
        }

        internal string ToVCard()
        {
            StringBuilder card = new StringBuilder();
            IcsText.Line(card, "BEGIN:VCARD");
            IcsText.Line(card, "VERSION:3.0");
            MapiContactNamePropertySet name = NameInfo;
            string fullName = name.DisplayName;
            if (string.IsNullOrEmpty(fullName))
                fullName = string.Join(" ", new[] { name.GivenName, name.MiddleName, name.Surname }).Trim();
            if (string.IsNullOrEmpty(fullName))
                fullName = Subject ?? string.Empty;
            IcsText.Line(card, "N:" + Join(';', name.Surname, name.GivenName, name.MiddleName, null, null));
            IcsText.Line(card, "FN:" + Escape(fullName));
            Add(card, "NICKNAME", name.Nickname);
            string company = !string.IsNullOrEmpty(ProfessionalInfo.CompanyName) ? ProfessionalInfo.CompanyName : (Companies != null && Companies.Length > 0 ? Companies[0] : null);
            if (!string.IsNullOrEmpty(company) || !string.IsNullOrEmpty(ProfessionalInfo.DepartmentName))
                IcsText.Line(card, "ORG:" + Join(';', company, ProfessionalInfo.DepartmentName));
            Add(card, "TITLE", ProfessionalInfo.Title);
            Add(card, "ROLE", ProfessionalInfo.Profession);
            foreach (MapiContactElectronicAddress email in new[] { ElectronicAddresses.Email1, ElectronicAddresses.Email2, ElectronicAddresses.Email3 })
            {
                if (email != null)
                    Add(card, "EMAIL;TYPE=INTERNET", email.EmailAddress);
            }
            MapiContactTelephonePropertySet phones = Telephones;
            Add(card, "TEL;TYPE=WORK,VOICE", phones.BusinessTelephoneNumber);
            Add(card, "TEL;TYPE=WORK,VOICE", phones.Business2TelephoneNumber);
            Add(card, "TEL;TYPE=WORK,PREF", phones.CompanyMainTelephoneNumber);
            Add(card, "TEL;TYPE=HOME,VOICE", phones.HomeTelephoneNumber);
            Add(card, "TEL;TYPE=HOME,VOICE", phones.Home2TelephoneNumber);
            Add(card, "TEL;TYPE=CELL,VOICE", phones.MobileTelephoneNumber);
            Add(card, "TEL;TYPE=CAR,VOICE", phones.CarTelephoneNumber);
            Add(card, "TEL;TYPE=PAGER", phones.PagerTelephoneNumber);
            Add(card, "TEL;TYPE=ISDN", phones.IsdnNumber);
            Add(card, "TEL;TYPE=PREF,VOICE", phones.PrimaryTelephoneNumber);
            Add(card, "TEL;TYPE=VOICE", phones.OtherTelephoneNumber);
            Add(card, "TEL;TYPE=VOICE;X-TYPE=CALLBACK", phones.CallbackTelephoneNumber);
            Add(card, "TEL;TYPE=VOICE;X-TYPE=ASSISTANT", phones.AssistantTelephoneNumber);
            Add(card, "TEL;TYPE=VOICE;X-TYPE=RADIO", phones.RadioTelephoneNumber);
            Add(card, "TEL;TYPE=VOICE;X-TYPE=TTYTDD", phones.TtyTddPhoneNumber);
            Add(card, "X-TELEX", phones.TelexNumber);
            Add(card, "TEL;TYPE=WORK,FAX", Fax(ElectronicAddresses.BusinessFax));
            Add(card, "TEL;TYPE=HOME,FAX", Fax(ElectronicAddresses.HomeFax));
            Address(card, "WORK", PhysicalAddresses.WorkAddress);
            Address(card, "HOME", PhysicalAddresses.HomeAddress);
            Address(card, "POSTAL", PhysicalAddresses.OtherAddress);
            Add(card, "URL;TYPE=WORK", PersonalInfo.BusinessHomePage);
            Add(card, "URL;TYPE=HOME", PersonalInfo.PersonalHomePage);
            Add(card, "X-MS-MANAGER", ProfessionalInfo.ManagerName);
            Add(card, "X-MS-ASSISTANT", ProfessionalInfo.Assistant);
            Add(card, "X-MS-OFFICE-LOCATION", ProfessionalInfo.OfficeLocation);
            Add(card, "X-MS-SPOUSE", PersonalInfo.SpouseName);
            Add(card, "X-MS-HOBBIES", PersonalInfo.Hobbies);
            if (PersonalInfo.Children != null)
            {
                foreach (string child in PersonalInfo.Children)
                    Add(card, "X-MS-CHILD", child);
            }
            IcsText.Line(card, "END:VCARD");
            return card.ToString();
        }

        private static string Fax(MapiContactElectronicAddress fax)
        {
            if (fax == null)
                return null;
            return !string.IsNullOrEmpty(fax.FaxNumber) ? fax.FaxNumber : fax.EmailAddress;
        }

        private static void Address(StringBuilder card, string type, MapiContactPhysicalAddress address)
        {
            if (address == null)
                return;
            string adr = Join(';', address.PostOfficeBox, null, address.Street, address.City, address.StateOrProvince, address.PostalCode, address.Country);
            if (adr.Replace(";", "").Length > 0)
                IcsText.Line(card, "ADR;TYPE=" + type + ":" + adr);
            Add(card, "LABEL;TYPE=" + type, address.Address);
        }

        private static void Add(StringBuilder card, string name, string value)
        {
            if (!string.IsNullOrEmpty(value))
                IcsText.Line(card, name + ":" + Escape(value));
        }

        private static string Join(char separator, params string[] parts)
        {
            List<string> escaped = new List<string>();
            foreach (string part in parts)
                escaped.Add(Escape(part));
            return string.Join(separator.ToString(), escaped);
        }

        private static string Escape(string value)
        {
            if (value == null)
                return string.Empty;
            return value.Replace("\\", "\\\\").Replace(";", "\\;").Replace(",", "\\,").Replace("\r\n", "\\n").Replace("\n", "\\n").Replace("\r", "\\n");
        }
    }
}
