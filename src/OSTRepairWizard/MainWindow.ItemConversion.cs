/*
 * Converts items read by the repair readers into Aspose.Email objects. Contact readers become
 * MapiContact instances and appointment readers become Calendar Appointment instances, each built
 * one field at a time. Every contact field copy sits in its own try/catch that swallows any
 * exception, so a property that fails to read or assign keeps its default while the rest of the
 * item still converts. The appointment conversion returns null when building the whole object
 * fails, for example on an unparsable date. The mail section closes the parent controller's file
 * handles, matches a path against the controller's file list and asks the controller to load items
 * for each matching index.
 */
using System;
using Aspose.Email.Mapi;
using System.ComponentModel;
using System.Windows.Forms;
using Aspose.Email;

namespace OSTRepairWizard
{
    public partial class MainWindow : Form
    {
        #region Contacts

        /// <summary>
        /// Builds a new MapiContact from a contact reader. The result is never null. Any field
        /// whose reader getter or contact setter throws is left unset, and nothing in the returned
        /// object shows which fields were dropped.
        /// </summary>
        private MapiContact _ConvertPstContacts(PSTRepairContactReader item)
        {
            // Created outside any try block, so the method still returns an object even when every
            // assignment below fails.
            MapiContact contact = new MapiContact();

            // One try/catch per field means a single failing reader property does not stop the
            // fields after it. The blocks write to distinct target properties, so their order does
            // not change the result.
            try
            {
                contact.ProfessionalInfo.Assistant = item.AssistantName;
            }
            catch
            {
            }

            try
            {
                contact.Telephones.AssistantTelephoneNumber = item.AssistantTelephoneNumber;
            }
            catch
            {
            }

            try
            {
                contact.Telephones.Business2TelephoneNumber = item.Business2TelephoneNumber;
            }
            catch
            {
            }
            
            try
            {
                // The business address pieces all go into the same WorkAddress object. The whole
                // address text and its separate parts are assigned independently, so the result
                // can hold both forms at once.
                contact.PhysicalAddresses.WorkAddress.Address = item.BusinessAddress;
            }
            catch
            {
            }
           
            try
            {
                contact.PhysicalAddresses.WorkAddress.Country = item.BusinessAddressCountry;
            }
            catch
            {
            }
            
            try
            {
                contact.PhysicalAddresses.WorkAddress.PostalCode = item.BusinessAddressPostalCode;
            }
            catch
            {
            }
              
            try
            {
                contact.PhysicalAddresses.WorkAddress.PostOfficeBox = item.BusinessAddressPostOfficeBox;
            }
            catch
            {
            }
   
            try
            {
                contact.PhysicalAddresses.WorkAddress.StateOrProvince = item.BusinessAddressState;
            }
            catch
            {
            }
    
            try
            {
                contact.PhysicalAddresses.WorkAddress.Street = item.BusinessAddressStreet;
            }
            catch
            {
            }
            
            try
            {
                contact.ElectronicAddresses.BusinessFax.FaxNumber = item.BusinessFaxNumber;
            }
            catch
            {
            }
           
            try
            {
                contact.PersonalInfo.BusinessHomePage = item.BusinessHomePage;
            }
            catch
            {
            }
            
            try
            {
                contact.Telephones.BusinessTelephoneNumber = item.BusinessTelephoneNumber;
            }
            catch
            {
            }
             
            try
            {
                contact.Telephones.CallbackTelephoneNumber = item.CallbackTelephoneNumber;
            }
            catch
            {
            }
            
            try
            {
                contact.Telephones.CarTelephoneNumber = item.CarTelephoneNumber;
            }
            catch
            {
            }
            
            try
            {
                // This assigns to index 0 of the contact's existing Children collection. If that
                // slot does not exist or the collection is absent, the assignment throws and the
                // catch leaves Children as it was. The same holds for Companies below.
                contact.PersonalInfo.Children[0] = item.Children;
            }
            catch
            {
            }
            
            try
            {
                contact.Companies[0] = item.Companies;
            }
            catch
            {
            }
            
            try
            {
                contact.Telephones.CompanyMainTelephoneNumber = item.CompanyMainTelephoneNumber;
            }
            catch
            {
            }
            
            try
            {
                contact.ProfessionalInfo.CompanyName = item.CompanyName;
            }
            catch
            {
            }
           
            try
            {
                contact.ProfessionalInfo.DepartmentName = item.Department;
            }
            catch
            {
            }
            
            try
            {
                // The reader value is cast to MapiContactElectronicAddress. If that cast fails for
                // the returned value, the exception is caught and Email1 keeps its default.
                // Email2, Email3 and HomeFax are handled the same way.
                contact.ElectronicAddresses.Email1 = (MapiContactElectronicAddress)item.Email1Address;
            }
            catch
            {
            }
             
            try
            {
                contact.ElectronicAddresses.Email2 = (MapiContactElectronicAddress)item.Email2Address;
            }
            catch
            {
            }
            
            try
            {
                contact.ElectronicAddresses.Email3 = (MapiContactElectronicAddress)item.Email3Address;
            }
            catch
            {
            }
             
            try
            {
                contact.NameInfo.GivenName = item.FirstName;
            }
            catch
            {
            }
              
            try
            {
                // FullName goes straight to DisplayName. The first, middle and last names are
                // copied to their own NameInfo fields, and DisplayName is not derived from them
                // here.
                contact.NameInfo.DisplayName = item.FullName;
            }
            catch
            {
            }
            
            try
            {
            }
            catch
            {
            }
              
            try
            {
                contact.PersonalInfo.Hobbies = item.Hobby;
            }
            catch
            {
            }
            
            try
            {
                contact.Telephones.Home2TelephoneNumber = item.Home2TelephoneNumber;
            }
            catch
            {
            }
             
            try
            {
                // Home address fields mirror the work address block, with City also copied here.
                contact.PhysicalAddresses.HomeAddress.Address = item.HomeAddress;
            }
            catch
            {
            }
             
            try
            {
                contact.PhysicalAddresses.HomeAddress.City = item.HomeAddressCity;
            }
            catch
            {
            }
            
            try
            {
                contact.PhysicalAddresses.HomeAddress.Country = item.HomeAddressCountry;
            }
            catch
            {
            }
              
            try
            {
                contact.PhysicalAddresses.HomeAddress.PostalCode = item.HomeAddressPostalCode;
            }
            catch
            {
            }
             
            try
            {
                contact.PhysicalAddresses.HomeAddress.PostOfficeBox = item.HomeAddressPostOfficeBox;
            }
            catch
            {
            }
            
            try
            {
                contact.PhysicalAddresses.HomeAddress.StateOrProvince = item.HomeAddressState;
            }
            catch
            {
            }
             
            try
            {
                contact.PhysicalAddresses.HomeAddress.Street = item.HomeAddressStreet;
            }
            catch
            {
            }
            
            try
            {
                contact.ElectronicAddresses.HomeFax = (MapiContactElectronicAddress)item.HomeFaxNumber;
            }
            catch
            {
            }
            
            try
            {
                contact.Telephones.HomeTelephoneNumber = item.HomeTelephoneNumber;
            }
            catch
            {
            }
              
            try
            {
            }
            catch
            {
            }
              
            try
            {
                contact.Telephones.IsdnNumber = item.ISDNNumber;
            }
            catch
            {
            }
              
            try
            {
                contact.ProfessionalInfo.Title = item.JobTitle;
            }
            catch
            {
            }
              
            try
            {
                contact.NameInfo.Surname = item.LastName;
            }
            catch
            {
            }
            
            try
            {
                contact.ProfessionalInfo.ManagerName = item.ManagerName;
            }
            catch
            {
            }
              
            try
            {
                contact.NameInfo.MiddleName = item.MiddleName;
            }
            catch
            {
            }
             
            try
            {
                contact.Telephones.MobileTelephoneNumber = item.MobileTelephoneNumber;
            }
            catch
            {
            }
              
            try
            {
                contact.NameInfo.Nickname = item.NickName;
            }
            catch
            {
            }
             
            try
            {
                contact.ProfessionalInfo.OfficeLocation = item.OfficeLocation;
            }
            catch
            {
            }
             
            try
            {
                // Other address fields follow the same pattern as the home address, writing into
                // OtherAddress.
                contact.PhysicalAddresses.OtherAddress.Address = item.OtherAddress;
            }
            catch
            {
            }
             
            try
            {
                contact.PhysicalAddresses.OtherAddress.City = item.OtherAddressCity;
            }
            catch
            {
            }
             
            try
            {
                contact.PhysicalAddresses.OtherAddress.Country = item.OtherAddressCountry;
            }
            catch
            {
            }
             
            try
            {
                contact.PhysicalAddresses.OtherAddress.PostalCode = item.OtherAddressPostalCode;
            }
            catch
            {
            }
              
            try
            {
                contact.PhysicalAddresses.OtherAddress.PostOfficeBox = item.OtherAddressPostOfficeBox;
            }
            catch
            {
            }
              
            try
            {
                contact.PhysicalAddresses.OtherAddress.StateOrProvince = item.OtherAddressState;
            }
            catch
            {
            }
            
            try
            {
                contact.PhysicalAddresses.OtherAddress.Street = item.OtherAddressStreet;
            }
            catch
            {
            }
              
            try
            {
                contact.Telephones.OtherTelephoneNumber = item.OtherTelephoneNumber;
            }
            catch
            {
            }
             
            try
            {
                contact.Telephones.PagerTelephoneNumber = item.PagerNumber;
            }
            catch
            {
            }
               
            try
            {
                contact.PersonalInfo.PersonalHomePage = item.PersonalHomePage;
            }
            catch
            {
            }
              
            try
            {
                contact.Telephones.PrimaryTelephoneNumber = item.PrimaryTelephoneNumber;
            }
            catch
            {
            }
              
            try
            {
                contact.ProfessionalInfo.Profession = item.Profession;
            }
            catch
            {
            }
             
            try
            {
                contact.Telephones.RadioTelephoneNumber = item.RadioTelephoneNumber;
            }
            catch
            {
            }
              
            try
            {
                contact.PersonalInfo.SpouseName= item.Spouse;
            }
            catch
            {
            }
             
            try
            {
                contact.Subject = item.Subject;
            }
            catch
            {
            }
            
            try
            {
                contact.Telephones.TelexNumber = item.TelexNumber;
            }
            catch
            {
            }
             
            try
            {
                contact.Telephones.TtyTddPhoneNumber = item.TTYTDDTelephoneNumber;
            }
            catch
            {
            }

            // Returns the partly or fully filled contact. Callers get an object even when the
            // reader failed throughout.
            return contact;
        }
        #endregion

        #region Appointments
        /// <summary>
        /// Builds a calendar Appointment from an appointment reader. Summary text, location and
        /// start and end dates are read as strings. The dates are parsed with Convert.ToDateTime
        /// when the Appointment is constructed with no organizer and no attendees. Null is returned
        /// when anything in the outer block throws.
        /// </summary>
        private Aspose.Email.Calendar.Appointment _ConvertPstAppointments(PSTRepairAppointmentReader item)
        {
            try
            {
                // These defaults reach the constructor when a getter throws. An empty date string
                // makes Convert.ToDateTime throw a FormatException, which sends control to the
                // outer catch and returns null. A null date string from a getter parses to
                // DateTime.MinValue instead.
                string TitleName = string.Empty;
                string TitleDescription = string.Empty;
                string TitleStartDate = string.Empty;
                string TitleEndDate = string.Empty;
                string TitleLocation = string.Empty;
                try
                {
                    // The subject is taken first and replaced by the notes when the notes are
                    // non-empty. A subject of "Review" with notes "Bring slides" gives the Summary
                    // "Bring slides". With null or empty notes, the Summary stays "Review".
                    TitleName = item.GetAppointmentSubject;
                    if (!string.IsNullOrEmpty(item.GetAppointmentNotes))
                    {
                        TitleName = item.GetAppointmentNotes;
                    }
                }
                catch
                {
                }
                try
                {
                    // The location becomes the first constructor argument of the Appointment.
                    TitleLocation = item.GetAppointmentLocation;
                }
                catch
                {
                }
                try
                {
                    // Start and end stay as strings until construction. Convert.ToDateTime then
                    // parses them using the current culture, so the day and month order depends on
                    // the machine's settings.
                    TitleStartDate = item.GetAppointmentStartDate;
                }
                catch
                {
                }
                try
                {
                    TitleEndDate = item.GetAppointmentEndDate;
                }
                catch
                {
                }
                
                // An empty attendee collection is passed, so the built appointment starts with no
                // attendees.
                Aspose.Email.MailAddressCollection oMailCollectionAttendies = new Aspose.Email.MailAddressCollection();
                
                // The organizer is passed as null, with an explicit cast to MailAddress to select
                // this constructor overload. A date string that fails to parse throws here, before
                // any Summary is set.
                Aspose.Email.Calendar.Appointment app = new Aspose.Email.Calendar.Appointment(TitleLocation, Convert.ToDateTime(TitleStartDate), Convert.ToDateTime(TitleEndDate), (Aspose.Email.MailAddress)null, oMailCollectionAttendies);
                try
                {
                    // Summary holds the subject-or-notes text chosen above. A failure here is
                    // swallowed, so the appointment is still returned.
                    app.Summary = TitleName;
                }
                catch
                {
                }
                try
                {
                    app.Description = TitleDescription;
                }
                catch
                {
                }

                // Reached only when construction succeeded. Summary or Description may still be
                // missing if their setters threw.
                return app;
            }
            catch
            {
            }

            // Callers must handle null, which comes back whenever the outer block threw, most
            // often from date parsing.
            return null;
        }
        #endregion


        #region Mails
        /// <summary>
        /// Walks the parent controller's file list and requests item loading for each entry whose
        /// location equals the given path. Any exception, including one from closing handles, is
        /// swallowed, so the caller receives no failure signal.
        /// </summary>
        private void ConvertPstMails(string strFilePath)
        {
            try
            {
                // Handles are closed before the scan, so the loading calls below run with none of
                // the controller's earlier handles still open.
                parentFormController._CloseFileHandles();
                // The loop does not stop at the first match, so duplicate list entries with the
                // same location are each loaded.
                for (int iFiles = 0; iFiles < parentFormController._FilesList.Count; iFiles++)
                {
                    string strPath = parentFormController._FilesList[iFiles].location;
                    // String == compares ordinally and with case sensitivity, so "C:\a.pst" and
                    // "c:\a.pst" do not match.
                    if (strFilePath == strPath)
                    {
                        // The controller is given the list index as a decimal string. The third
                        // file in the list is requested as "2".
                        PSTRepairCustomTreeNode tmpFile = parentFormController._GetPSTItemsFromFile(iFiles.ToString());
                    }
                }
            }
            catch
            {
            }
        }
        #endregion

    }
}
