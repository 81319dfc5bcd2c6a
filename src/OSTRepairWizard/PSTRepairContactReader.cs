/*
 * Exposes the fields of one contact record as text, each read straight from the numeric-keyed
 * bcTableItems dictionary of the PSTRepairEmailStructure passed to the constructor. Most
 * properties call getTableItemValue, which converts the stored entry with
 * PSTRepairTableItemName.GetTableItemName and then cleans the text with
 * Constants._ClearUnwantedString. A few name properties go through getTableFixedItemValue and skip
 * that cleaning step. Date properties go through GetDateTimeValue instead. Nothing is cached, so
 * each property read repeats its dictionary lookup and conversion. Several properties try more
 * than one key in a fixed order and return the first non-empty result.
 */
using Chilkat;
using Microsoft.Win32;
using Outlook = Microsoft.Office.Interop.Outlook;
using System;
using System.Collections.Generic;
using System.Linq;

namespace OSTRepairWizard
{
    public class PSTRepairContactReader
    {
        /// <summary>
        /// Source of every value this reader returns; the properties read its bcTableItems
        /// dictionary each time they are called, so it has to be filled before any property is
        /// read.
        /// </summary>
        public PSTRepairEmailStructure emailStruct;
        /// <summary>
        /// Only stores the structure; no lookup or validation happens here, so a missing table
        /// surfaces later as null results from the catch blocks in the lookup helpers.
        /// </summary>
        public PSTRepairContactReader(PSTRepairEmailStructure emailStruct)
        {
            this.emailStruct = emailStruct;
        }
        /// <summary>
        /// Typical single-key property: returns the cleaned text of the entry under this key, or
        /// null when the key is absent or the conversion throws, so callers must expect null as
        /// well as empty strings.
        /// </summary>
        public String Account
        {
            get
            {
                return getTableItemValue(0x3A00);
            }
        }
        /// <summary>
        /// Dates take a separate path because their stored bytes are formatted by
        /// PSTRepairStaticPST.GetDateTimeValue rather than the generic text conversion; a missing
        /// entry yields null.
        /// </summary>
        public String Anniversary
        {
            get
            {
                return GetDateTimeValue(0x3A41);
            }
        }
        public String AssistantName
        {
            get
            {
                return getTableItemValue(0x3A30);
            }
        }
        public String AssistantTelephoneNumber
        {
            get
            {
                return getTableItemValue(0x3A2E);
            }
        }
        public String BillingInformation
        {
            get
            {
                return getTableItemValue(0x8535);
            }
        }
        public String Birthday
        {
            get
            {
                return GetDateTimeValue(0x3A42);
            }
        }
        public String Body
        {
            get
            {
                return getTableItemValue(0x9100);
            }
        }
        public String Business2TelephoneNumber
        {
            get
            {
                return getTableItemValue(0x3A1B);
            }
        }
        public String BusinessAddress
        {
            get
            {
                return getTableItemValue(0x801B);
            }
        }
        public String BusinessAddressCity
        {
            get
            {
                return getTableItemValue(0x8046);
            }
        }
        public String BusinessAddressCountry
        {
            get
            {
                return getTableItemValue(0x8049);
            }
        }
        public String BusinessAddressPostalCode
        {
            get
            {
                return getTableItemValue(0x8048);
            }
        }
        public String BusinessAddressPostOfficeBox
        {
            get
            {
                return getTableItemValue(0x804A);
            }
        }
        public String BusinessAddressState
        {
            get
            {
                return getTableItemValue(0x8047);
            }
        }
        public String BusinessAddressStreet
        {
            get
            {
                return getTableItemValue(0x8045);
            }
        }
        public String BusinessFaxNumber
        {
            get
            {
                return getTableItemValue(0x3A24);
            }
        }
        public String BusinessFullAddress
        {
            get
            {
                // The first key tried here is the same key that MailingAddress reads, so whenever
                // that entry is non-empty this property and MailingAddress return the same string.
                string address = getTableItemValue(0x3A15);
                // IsNullOrEmpty treats an absent entry (null) and a stored empty string alike, so
                // either one falls through to the second key.
                if (String.IsNullOrEmpty(address))
                {
                    address = getTableItemValue(0x8028);
                }
                return address;
            }
        }
        /// <summary>
        /// Shares its key with the first lookup in WebPage, but it has no fallback, so it can be
        /// null while WebPage still returns a value.
        /// </summary>
        public String BusinessHomePage
        {
            get
            {
                return getTableItemValue(0x3A51);
            }
        }
        public String BusinessTelephoneNumber
        {
            get
            {
                return getTableItemValue(0x3A08);
            }
        }
        public String CallbackTelephoneNumber
        {
            get
            {
                return getTableItemValue(0x3A02);
            }
        }
        public String CarTelephoneNumber
        {
            get
            {
                return getTableItemValue(0x3A1E);
            }
        }
        public String Categories
        {
            get
            {
                return getTableItemValue(0x9001);
            }
        }
        public String Children
        {
            get
            {
                return getTableItemValue(0x800C);
            }
        }
        public String Companies
        {
            get
            {
                return getTableItemValue(0x853B);
            }
        }
        public String CompanyAndFullName
        {
            get
            {
                return getTableItemValue(0x8018);
            }
        }
        public String CompanyLastFirstNoSpace
        {
            get
            {
                return getTableItemValue(0x8032);
            }
        }
        public String CompanyLastFirstSpaceOnly
        {
            get
            {
                return getTableItemValue(0x8033);
            }
        }
        public String CompanyMainTelephoneNumber
        {
            get
            {
                return getTableItemValue(0x3A57);
            }
        }
        public String CompanyName
        {
            get
            {
                return getTableItemValue(0x3A16);
            }
        }
        public String ComputerNetworkName
        {
            get
            {
                return getTableItemValue(0x3A49);
            }
        }
        public String ConversationIndex
        {
            get
            {
                return getTableItemValue(0xFAC0);
            }
        }
        public String ConversationTopic
        {
            get
            {
                return getTableItemValue(0x0070);
            }
        }
        /// <summary>
        /// Formatted by the same date helper as Birthday and Anniversary, so all three share one
        /// output format and the same null-on-failure rule.
        /// </summary>
        public String CreationTime
        {
            get
            {
                return GetDateTimeValue(0x3007);
            }
        }
        public String CustomerID
        {
            get
            {
                return getTableItemValue(0x3A4A);
            }
        }
        public String Department
        {
            get
            {
                return getTableItemValue(0x3A18);
            }
        }
        public String DisplayAs
        {
            get
            {
                return getTableItemValue(0x8080);
            }
        }
        public String Email1Address
        {
            get
            {
                string strEmail1Address = getTableItemValue(0x804B);
                if (String.IsNullOrEmpty(strEmail1Address))
                {
                    strEmail1Address = getTableItemValue(0x8083);
                    if (String.IsNullOrEmpty(strEmail1Address))
                    {
                        strEmail1Address = getTableItemValue(0x8014);
                        if (String.IsNullOrEmpty(strEmail1Address))
                        {
                            strEmail1Address = getTableItemValue(0x8084);
                        }
                        else
                        {
                            return strEmail1Address;
                        }
                    }
                    else
                    {
                        return strEmail1Address;
                    }
                }
                else
                {
                    return strEmail1Address;
                }
                // Reached only when the first three lookups were null or empty, so the result is
                // whatever the fourth lookup gave, which may itself be null or "".
                return strEmail1Address;
            }
        }
        public String Email1AddressType
        {
            get
            {
                return getTableItemValue(0x8082);
            }
        }
        public String Email1EntryID
        {
            get
            {
                return getTableItemValue(0x8085);
            }
        }
        public String Email2Address
        {
            get
            {
                // Same first-non-empty pattern as Email1Address, but with three keys; if all are
                // empty the value of the last lookup is returned as is.
                string strEmail2Address = getTableItemValue(0x800E);
                if (String.IsNullOrEmpty(strEmail2Address))
                {
                    strEmail2Address = getTableItemValue(0x8013);
                    if (String.IsNullOrEmpty(strEmail2Address))
                    {
                        strEmail2Address = getTableItemValue(0x8093);
                    }
                    else
                    {
                        return strEmail2Address;
                    }
                }
                else
                {
                    return strEmail2Address;
                }
                // Only reached after the third lookup, so this returns that lookup's result, null
                // included.
                return strEmail2Address;
            }
        }
        public String Email2AddressType
        {
            get
            {
                return getTableItemValue(0x8092);
            }
        }
        public String Email2DisplayName
        {
            get
            {
                return getTableItemValue(0x803D);
            }
        }
        public String Email2EntryID
        {
            get
            {
                return getTableItemValue(0x8095);
            }
        }
        public String Email3Address
        {
            get
            {
                // Two-key version of the same fallback: the second key is read only when the first
                // yields null or "".
                string strEmail3Address = getTableItemValue(0x8010);
                if (String.IsNullOrEmpty(strEmail3Address))
                {
                    strEmail3Address = getTableItemValue(0x8012);
                }
                else
                {
                    return strEmail3Address;
                }
                return strEmail3Address;
            }
        }
        public String Email3AddressType
        {
            get
            {
                return getTableItemValue(0x80A2);
            }
        }
        public String Email3DisplayName
        {
            get
            {
                return getTableItemValue(0x8041);
            }
        }
        public String Email3EntryID
        {
            get
            {
                return getTableItemValue(0x80A5);
            }
        }
        public String FileAs
        {
            get
            {
                return getTableItemValue(0x8016);
            }
        }
        /// <summary>
        /// Uses the fixed-value helper, so the text comes back exactly as GetTableItemName produced
        /// it, without the Constants._ClearUnwantedString pass that most other properties apply.
        /// </summary>
        public String FirstName
        {
            get
            {
                return getTableFixedItemValue(0x3A06);
            }
        }
        public String FTPSite
        {
            get
            {
                return getTableItemValue(0x3A4C);
            }
        }
        /// <summary>
        /// Also unfiltered by Constants._ClearUnwantedString, so it may differ in content from text
        /// read through getTableItemValue for the same stored bytes.
        /// </summary>
        public String FullName
        {
            get
            {
                return getTableFixedItemValue(0x3001);
            }
        }
        public String FullNameAndCompany
        {
            get
            {
                return getTableItemValue(0x8019);
            }
        }
        public Outlook.OlGender Gender
        {
            get
            {
                // The converted text is compared as a string, so only the exact values "1" and "2"
                // map to a gender; null, empty, other numbers or text with padding all fall
                // through to olUnspecified.
                string val = getTableItemValue(0x3A4D);
                // String equality with a literal is safe when val is null; a null simply fails
                // both tests.
                if (val == "1")
                {
                    return Outlook.OlGender.olFemale;
                }
                else if (val == "2")
                {
                    return Outlook.OlGender.olMale;
                }
                return Outlook.OlGender.olUnspecified;
            }
        }
        public String GovernmentIDNumber
        {
            get
            {
                return getTableItemValue(0x3A07);
            }
        }
        public String Hobby
        {
            get
            {
                return getTableItemValue(0x3A43);
            }
        }
        public String Home2TelephoneNumber
        {
            get
            {
                return getTableItemValue(0x3A2F);
            }
        }
        /// <summary>
        /// Reads the same key as HomeFullAddress, so the two properties always return identical
        /// values.
        /// </summary>
        public String HomeAddress
        {
            get
            {
                return getTableItemValue(0x8027);
            }
        }
        public String HomeAddressCity
        {
            get
            {
                return getTableItemValue(0x3A59);
            }
        }
        public String HomeAddressCountry
        {
            get
            {
                return getTableItemValue(0x3A5A);
            }
        }
        public String HomeAddressPostalCode
        {
            get
            {
                return getTableItemValue(0x3A5B);
            }
        }
        public String HomeAddressPostOfficeBox
        {
            get
            {
                return getTableItemValue(0x3A5E);
            }
        }
        public String HomeAddressState
        {
            get
            {
                return getTableItemValue(0x3A5C);
            }
        }
        public String HomeAddressStreet
        {
            get
            {
                return getTableItemValue(0x3A5D);
            }
        }
        public String HomeFaxNumber
        {
            get
            {
                return getTableItemValue(0x3A25);
            }
        }
        /// <summary>
        /// Same key as HomeAddress; there is no fallback here, unlike BusinessFullAddress.
        /// </summary>
        public String HomeFullAddress
        {
            get
            {
                return getTableItemValue(0x8027);
            }
        }
        public String HomeTelephoneNumber
        {
            get
            {
                return getTableItemValue(0x3A09);
            }
        }
        public String IMAddress
        {
            get
            {
                return getTableItemValue(0x8020);
            }
        }
        public String Initials
        {
            get
            {
                return getTableItemValue(0x3A0A);
            }
        }
        public String InternetFreeBusyAddress
        {
            get
            {
                return getTableItemValue(0x8023);
            }
        }
        public String ISDNNumber
        {
            get
            {
                return getTableItemValue(0x3A2D);
            }
        }
        public String JobTitle
        {
            get
            {
                return getTableItemValue(0x3A17);
            }
        }
        public String Language
        {
            get
            {
                return getTableItemValue(0x3A0C);
            }
        }
        public String LastFirstAndSuffix
        {
            get
            {
                return getTableItemValue(0x8036);
            }
        }
        public String LastFirstNoSpace
        {
            get
            {
                return getTableItemValue(0x8030);
            }
        }
        public String LastFirstNoSpaceAndSuffix
        {
            get
            {
                return getTableItemValue(0x8038);
            }
        }
        public String LastFirstNoSpaceCompany
        {
            get
            {
                return getTableItemValue(0x8034);
            }
        }
        public String LastFirstSpaceOnly
        {
            get
            {
                return getTableItemValue(0x8031);
            }
        }
        public String LastFirstSpaceOnlyCompany
        {
            get
            {
                return getTableItemValue(0x8035);
            }
        }
        public String LastName
        {
            get
            {
                // Unfiltered like FirstName, read through getTableFixedItemValue.
                return getTableFixedItemValue(0x3A11);
            }
        }
        public String LastNameAndFirstName
        {
            get
            {
                // Also read through the fixed-value helper, so no cleaning is applied to the
                // combined name.
                return getTableFixedItemValue(0x8017);
            }
        }
        public String MailingAddress
        {
            get
            {
                // This key is also the first choice for BusinessFullAddress, so a non-empty value
                // here is what BusinessFullAddress returns too.
                return getTableItemValue(0x3A15);
            }
        }
        public String MailingAddressCity
        {
            get
            {
                return getTableItemValue(0x3A27);
            }
        }
        public String MailingAddressCountry
        {
            get
            {
                return getTableItemValue(0x3A26);
            }
        }
        public String MailingAddressPostalCode
        {
            get
            {
                return getTableItemValue(0x3A2A);
            }
        }
        public String MailingAddressPostOfficeBox
        {
            get
            {
                return getTableItemValue(0x3A2B);
            }
        }
        public String MailingAddressState
        {
            get
            {
                return getTableItemValue(0x3A28);
            }
        }
        public String MailingAddressStreet
        {
            get
            {
                return getTableItemValue(0x3A29);
            }
        }
        public String ManagerName
        {
            get
            {
                // One of the name-like properties read without the cleaning step, alongside
                // FirstName, FullName, LastName, LastNameAndFirstName, MiddleName and NickName.
                return getTableFixedItemValue(0x3A4E);
            }
        }
        public String MessageClass
        {
            get
            {
                return getTableItemValue(0x001A);
            }
        }
        public String MiddleName
        {
            get
            {
                return getTableFixedItemValue(0x3A44);
            }
        }
        public String Mileage
        {
            get
            {
                return getTableItemValue(0x8534);
            }
        }
        public String MobileTelephoneNumber
        {
            get
            {
                return getTableItemValue(0x3A1C);
            }
        }
        public String NetMeetingAlias
        {
            get
            {
                // Reads the same entry as NetMeetingServer and returns the part after the first
                // '/' once the SIP prefix is removed; for "SIP:srv/user@host" the text becomes
                // "srv/user@host", splits into "srv" and "user@host", and "user@host" is returned.
                string serverRaw = getTableItemValue(0x805E);
                if (!String.IsNullOrEmpty(serverRaw))
                {
                    // Contains is case-sensitive, so a value written with a lower-case prefix
                    // fails this test and the property returns "".
                    if (serverRaw.Contains("SIP:"))
                    {
                        // Replace removes every occurrence of the prefix, not only a leading one.
                        serverRaw = serverRaw.Replace("SIP:", "");
                        // A value with no '@' is ignored entirely, so the property returns "" even
                        // when a '/' is present.
                        if (serverRaw.Contains("@"))
                        {
                            // Splitting on '/' yields one segment per slash; only the second
                            // segment is returned, so any later segments are dropped.
                            String[] words = serverRaw.Split('/');
                            // With no '/' the split yields one segment and the alias is empty;
                            // "SIP:user@host" gives alias "" while NetMeetingServer returns
                            // "user@host".
                            if (words.Length > 1)
                            {
                                return words[1];
                            }
                        }
                    }
                }
                // Every unmet condition ends here with an empty string rather than null, unlike
                // most properties in this class.
                return "";
            }
        }
        public String NetMeetingServer
        {
            get
            {
                string serverRaw;
                try
                {
                    // Same parsing rules as NetMeetingAlias, but it keeps the part before the
                    // first '/'.
                    serverRaw = getTableItemValue(0x805E);
                    if (!String.IsNullOrEmpty(serverRaw))
                    {
                        if (serverRaw.Contains("SIP:"))
                        {
                            serverRaw = serverRaw.Replace("SIP:", "");
                            if (serverRaw.Contains("@"))
                            {
                                String[] words = serverRaw.Split('/');
                                // Split always returns at least one element, so index 0 exists;
                                // when no '/' is present the whole text after prefix removal is
                                // returned.
                                return words[0];
                            }
                        }
                    }
                    return "";
                }
                catch
                {
                    // Any exception during the lookup or the string handling gives "" rather than
                    // null.
                    return "";
                }
            }
        }
        public String NickName
        {
            get
            {
                return getTableFixedItemValue(0x3A4F);
            }
        }
        public String Notes
        {
            get
            {
                // Falls back to a second key when the first is absent or empty; if both are empty
                // the second lookup's result (null or "") is returned.
                string notes = getTableItemValue(0x1000);
                if (String.IsNullOrEmpty(notes))
                {
                    notes = getTableItemValue(0x6619);
                }
                return notes;
            }
        }
        public String OfficeLocation
        {
            get
            {
                return getTableItemValue(0x3A19);
            }
        }
        public String OrganizationalIDNumber
        {
            get
            {
                return getTableItemValue(0x3A10);
            }
        }
        public String OtherAddress
        {
            get
            {
                return getTableItemValue(0x801C);
            }
        }
        public String OtherAddressCity
        {
            get
            {
                return getTableItemValue(0x3A5F);
            }
        }
        public String OtherAddressCountry
        {
            get
            {
                return getTableItemValue(0x3A60);
            }
        }
        public String OtherAddressPostalCode
        {
            get
            {
                return getTableItemValue(0x3A61);
            }
        }
        public String OtherAddressPostOfficeBox
        {
            get
            {
                return getTableItemValue(0x3A64);
            }
        }
        public String OtherAddressState
        {
            get
            {
                return getTableItemValue(0x3A62);
            }
        }
        public String OtherAddressStreet
        {
            get
            {
                return getTableItemValue(0x3A63);
            }
        }
        public String OtherFaxNumber
        {
            get
            {
                return getTableItemValue(0x3A23);
            }
        }
        public String OtherFullAddress
        {
            get
            {
                return getTableItemValue(0x8029);
            }
        }
        public String OtherTelephoneNumber
        {
            get
            {
                return getTableItemValue(0x3A1F);
            }
        }
        public String PagerNumber
        {
            get
            {
                return getTableItemValue(0x3A21);
            }
        }
        public String PersonalHomePage
        {
            get
            {
                return getTableItemValue(0x3A50);
            }
        }
        public String PrimaryTelephoneNumber
        {
            get
            {
                return getTableItemValue(0x3A1A);
            }
        }
        public String Profession
        {
            get
            {
                return getTableItemValue(0x3A46);
            }
        }
        public String RadioTelephoneNumber
        {
            get
            {
                return getTableItemValue(0x3A1D);
            }
        }
        public String ReferredBy
        {
            get
            {
                return getTableItemValue(0x3A47);
            }
        }
        public String Spouse
        {
            get
            {
                return getTableItemValue(0x3A48);
            }
        }
        public String Subject
        {
            get
            {
                return getTableItemValue(0x0037);
            }
        }
        public String Suffix
        {
            get
            {
                return getTableItemValue(0x3A05);
            }
        }
        public String TelexNumber
        {
            get
            {
                return getTableItemValue(0x3A2C);
            }
        }
        public String Title
        {
            get
            {
                return getTableItemValue(0x3A45);
            }
        }
        public String TTYTDDTelephoneNumber
        {
            get
            {
                return getTableItemValue(0x3A4B);
            }
        }
        /// <summary>
        /// User1 to User4 each read their own key and have no fallback between them.
        /// </summary>
        public String User1
        {
            get
            {
                return getTableItemValue(0x804F);
            }
        }
        public String User2
        {
            get
            {
                return getTableItemValue(0x8050);
            }
        }
        public String User3
        {
            get
            {
                return getTableItemValue(0x8051);
            }
        }
        public String User4
        {
            get
            {
                return getTableItemValue(0x8052);
            }
        }
        public String UserCertificate
        {
            get
            {
                return getTableItemValue(0x3A22);
            }
        }
        public String WebPage
        {
            get
            {
                // Shares its first key with BusinessHomePage and falls back to a second key, so it
                // can hold a value when BusinessHomePage is null.
                string webPage = getTableItemValue(0x3A51);
                if (String.IsNullOrEmpty(webPage))
                {
                    webPage = getTableItemValue(0x802B);
                }
                return webPage;
            }
        }
        public String YomiCompanyName
        {
            get
            {
                return getTableItemValue(0x802E);
            }
        }
        public String YomiFirstName
        {
            get
            {
                return getTableItemValue(0x802C);
            }
        }
        public String YomiLastName
        {
            get
            {
                return getTableItemValue(0x802D);
            }
        }
        /// <summary>
        /// Looks up the entry for the given key and formats its tableData with
        /// PSTRepairStaticPST.GetDateTimeValue. It returns null when the key is missing or when any
        /// step throws, so a stored date that fails to parse reads the same as no date at all.
        /// </summary>
        public String GetDateTimeValue(int identifier)
        {
            try
            {
                // The ContainsKey check and the TryGetValue below both have to succeed before
                // formatting is attempted; a missing key skips straight to the null return.
                if (emailStruct.bcTableItems.ContainsKey(identifier))
                {
                    _BC_LeafTableEntries bcTItem;
                    // TryGetValue assigns the out variable in every case, so this instance is
                    // replaced before it is read.
                    bcTItem = new _BC_LeafTableEntries();
                    if (emailStruct.bcTableItems.TryGetValue(identifier, out bcTItem))
                    {
                        return PSTRepairStaticPST.GetDateTimeValue(bcTItem.tableData);
                    }
                }
            }
            catch
            {

            }
            // Reached for a missing key and after any caught exception.
            return null;
        }
        string getTableItemName(int identifier)
        {
            try
            {
                _BC_LeafTableEntries bc_TableItem;
                bc_TableItem = new _BC_LeafTableEntries();
                if (emailStruct.bcTableItems.TryGetValue(identifier, out bc_TableItem))
                {
                    string strValue = PSTRepairTableItemName.GetTableItemName(bc_TableItem.tableData, bc_TableItem.itemDataType);
                    return Constants._ClearUnwantedString(strValue);
                }
            }
            catch
            {
            }
            return null;
        }
        int getTableNumberValue(int identifier)
        {
            try
            {
                _BC_LeafTableEntries bc_TableItem;
                bc_TableItem = new _BC_LeafTableEntries();
                if (emailStruct.bcTableItems.TryGetValue(identifier, out bc_TableItem))
                {
                    return bc_TableItem.itemEntryValue;
                }
            }
            catch
            {
            }
            return 0;
        }
        /// <summary>
        /// Same lookup as getTableItemValue but returns GetTableItemName's output directly, leaving
        /// out the Constants._ClearUnwantedString step; a missing key or any exception gives null.
        /// </summary>
        string getTableFixedItemValue(int identifier)
        {
            try
            {
                _BC_LeafTableEntries bc_TableItem;
                bc_TableItem = new _BC_LeafTableEntries();
                if (emailStruct.bcTableItems.TryGetValue(identifier, out bc_TableItem))
                {
                    return PSTRepairTableItemName.GetTableItemName(bc_TableItem.tableData, bc_TableItem.itemDataType);
                }
            }
            catch
            {
            }
            return null;
        }
        /// <summary>
        /// Shared lookup behind most properties: it finds the entry for the key, converts tableData
        /// according to itemDataType, then cleans the text. Any failure, including a conversion
        /// exception, is absorbed and reported as null.
        /// </summary>
        string getTableItemValue(int identifier)
        {
            try
            {
                _BC_LeafTableEntries bc_TableItem;
                bc_TableItem = new _BC_LeafTableEntries();
                // A key that is not in the dictionary skips conversion entirely and ends at the
                // null return below.
                if (emailStruct.bcTableItems.TryGetValue(identifier, out bc_TableItem))
                {
                    // The entry's itemDataType is passed along with the raw bytes, so the same key
                    // can convert differently depending on how the entry was stored.
                    string strValue = PSTRepairTableItemName.GetTableItemName(bc_TableItem.tableData, bc_TableItem.itemDataType);
                    // The cleaning step is applied only on this path; getTableFixedItemValue
                    // returns the same converted text without it.
                    return Constants._ClearUnwantedString(strValue);
                }
            }
            catch
            {
            }
            // The single result for both an absent key and a failed conversion, so callers cannot
            // tell the two cases apart.
            return null;
        }
        void _CheckValues()
        {
            List<int> lstKeyValues = new List<int>(emailStruct.bcTableItems.Keys);
            for (int x = 0; x < lstKeyValues.Count; x++)
            {

                _BC_LeafTableEntries bcTableEntries;
                bcTableEntries = new _BC_LeafTableEntries();
                bool isExist = emailStruct.bcTableItems.TryGetValue(lstKeyValues[x], out bcTableEntries);
                if (isExist)
                {
                    string strValue = getTableItemValue(lstKeyValues[x]);
                    if (bcTableEntries.tableData != null)
                    {
                        if (bcTableEntries.tableData.Length == 8)
                        {
                        }
                    }
                    if (bcTableEntries.itemIdentifier == 0x0003)
                    {
                    }
                }
            }
        }

    }
}
