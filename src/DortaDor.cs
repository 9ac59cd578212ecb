using Microsoft.Office.Interop.Outlook;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using Exception = System.Exception;

namespace dravovio
{
    public class DortaDor
    {

        #region Private Methods
        /// <summary>
        /// Maps recurrence names to Outlook recurrence types. Keys are upper case and the
        /// dictionary uses the default case-sensitive comparer, so "Daily" would not match.
        /// </summary>
        private static Dictionary<string, OlRecurrenceType> _recurrenceDic = new Dictionary<string, OlRecurrenceType>
        {
            { "DAILY", OlRecurrenceType.olRecursDaily },
            { "WEEKLY", OlRecurrenceType.olRecursWeekly },
            { "MONTHLY", OlRecurrenceType.olRecursMonthly },
            { "YEARLY", OlRecurrenceType.olRecursYearly }
        };
        /// <summary>
        /// Day indexes run from 0 for Sunday to 6 for Saturday, the same numbering as
        /// System.DayOfWeek.
        /// </summary>
        private static Dictionary<int, OlDaysOfWeek> _daysOfWeekDic = new Dictionary<int, OlDaysOfWeek>
        {
             { 0, OlDaysOfWeek.olSunday },
             { 1, OlDaysOfWeek.olMonday },
             { 2, OlDaysOfWeek.olTuesday },
             { 3, OlDaysOfWeek.olWednesday },
             { 4, OlDaysOfWeek.olThursday },
             { 5, OlDaysOfWeek.olFriday },
             { 6, OlDaysOfWeek.olSaturday }
        };

        /// <summary>
        /// The values are bit flags that callers combine with |, so a result of 3 means both
        /// contacts and meetings are available.
        /// </summary>
        private enum eOutlookItem
        {
            eContactAvailable = 1,
            eMeetingAvilable = 2//Meeting and appointments are same
        }

        /// <summary>
        /// Finds the meeting matching the given parameters in the (possibly shared) calendar.
        /// </summary>
        /// <param name="mp">The meeting parameters identifying the meeting.</param>
        /// <returns>The matching appointment, or null if none is found.</returns>
        private static AppointmentItem GetMeeting(MeetingParams mp)
        {
            // A new Application object is made on every lookup. It attaches to the running Outlook
            // or starts one.
            Microsoft.Office.Interop.Outlook.Application objOLApp = new Microsoft.Office.Interop.Outlook.Application();
            Folder objCalendar = null;

            // A delegate reads the organizer's shared calendar. If the organizer's address does
            // not resolve, objCalendar stays null and nothing is found.
            if (mp.isDelegate)
            {
                // Get the recipient object of the owner of shared calendar.
                Recipient objRecMeetings =
                    objOLApp.Session.CreateRecipient(mp.organizer.email);
                // Resolve recipient object against GAL, getting back full 
                // e-mail address as a result.
                if (objRecMeetings.Resolve() == true)
                {
                    // Get the shared calendar folder
                    objCalendar = objOLApp.Session.GetSharedDefaultFolder
                     (objRecMeetings, OlDefaultFolders.olFolderCalendar)
                        as Folder;
                }
            }
            else
            {
                objCalendar = objOLApp.Session.GetDefaultFolder(OlDefaultFolders.olFolderCalendar) as Folder;
            }


            // Initialize the object and variable
            if (objCalendar == null)
                return null;
            // Only meetings that start from one day ago onward are searched. An earlier meeting,
            // or a recurring series whose first start is older, may not be found, and the result
            // is then null.
            DateTime startTime = DateTime.Now.AddDays(-1);

            Items filteredCalendarItems = GetAppointmentsInRange(objCalendar, startTime);

            if (filteredCalendarItems != null &&
                filteredCalendarItems.Count > 0)
            {

                // When the organizer's mailbox is not the one opened, the ewsUID does not match directly.
                string globalAppointmentId = "";
                // Filter the meetings on the global appointment IDs for finding notification meetings
                //NOTE - comparing Uids != comparing GlobalAppointmentIDs 
                //We need to translate ewsUID to GlobalAppointmentID
                if (mp.isDelegate || mp.ewsUID.Contains('-'))
                {
                    // The UID is only translated for a delegate calendar or when it contains a
                    // hyphen. Otherwise it is compared to GlobalAppointmentID as given.
                    globalAppointmentId = FromUniqueIdToGlobalAppointmentId(mp.ewsUID);
                }


                // Calendar folders can hold items that are not AppointmentItem. The failed cast is
                // caught per item, so one bad item is logged and the search goes on.
                foreach (object o in filteredCalendarItems)
                {
                    try
                    {
                        AppointmentItem thisAppItem = (AppointmentItem)o;
                        if (thisAppItem != null)
                        {
                            // An item matches if its GlobalAppointmentID equals either the raw UID
                            // or the translated one, so one loop covers both forms.
                            if (mp.ewsUID == thisAppItem.GlobalAppointmentID || globalAppointmentId == thisAppItem.GlobalAppointmentID)
                                return thisAppItem;
                        }
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("Warning Found Corrupt Meeting");
                        Console.WriteLine(ex.ToString());
                    }
                }
            }

            return null;
        }




        private static Items GetAppointmentsInRange(Folder folder, DateTime startTime)
        {
            // The date is written in the current culture's short "g" pattern, so Restrict has to
            // read it back under that same culture.
            string filter = "[Start] >= '" + startTime.ToString("g") + "'";
            try
            {
                Items calendarItems = folder.Items;
                // IncludeRecurrences must be set before Restrict so that each occurrence of a
                // recurring series is returned as its own item.
                calendarItems.IncludeRecurrences = true;
                // No matches and any exception both come back as null, so callers cannot tell the
                // two apart.
                Items resultCalendarItems = calendarItems.Restrict(filter);
                if (resultCalendarItems.Count > 0)
                {
                    return resultCalendarItems;
                }
                else
                {
                    return null;
                }
            }
            catch
            {
                return null;
            }
        }

        private static void SetRecipient(AppointmentItem meeting, List<MeetingAttendee> list, OlMeetingRecipientType type)
        {
            // populate recipient list.
            foreach (MeetingAttendee attendee in list)
            {
                // An e-mail address is used before a name. An attendee with neither is skipped.
                if (!string.IsNullOrWhiteSpace(attendee.email))
                {
                    Recipient recip = meeting.Recipients.Add(attendee.email);
                    recip.Type = (int)type;

                }
                else if (!string.IsNullOrWhiteSpace(attendee.name))
                {
                    Recipient recip = meeting.Recipients.Add(attendee.name);
                    recip.Type = (int)type;
                }

            }
        }

        //https://msdn.microsoft.com/en-us/library/ee202481(EXCHG.80).aspx#getGlobalAppointmentIdOOM
        //http://stackoverflow.com/questions/33038916/convert-outlook-exchange-uid-to-globalappointmentid-and-opposite
        private static string FromUniqueIdToGlobalAppointmentId(string guid)
        {
            // Each ASCII character of the UID becomes two hex digits. For example, "A1" gives the
            // bytes 0x41 and 0x31, which become "4131".
            byte[] buffer = System.Text.Encoding.ASCII.GetBytes(guid);

            string guidInHex = string.Empty;
            foreach (byte b in buffer)
            {
                guidInHex += b.ToString("X2");
            }


            // The GlobalObjectId is a fixed header followed by the UID and a terminating byte.
            String globalObjectId = string.Format("{0}{1}00"
                                    , "040000008200E00074C5B7101A82E0080000000000000000000000000000000000000000310000007643616C2D55696401000000"
                                    , guidInHex);

            // Write bytes from hex string
            buffer = new byte[globalObjectId.Length / 2];
            // Splits the joined hex string back into bytes two digits at a time. Any non-hex
            // character in the string makes byte.Parse throw.
            for (int pos = 0; pos < globalObjectId.Length / 2; pos++)
            {
                byte currentByte = byte.Parse(globalObjectId.Substring(pos * 2, 2), System.Globalization.NumberStyles.AllowHexSpecifier);
                buffer[pos] = currentByte;
            }

            // Turns the bytes back into upper-case hex without dashes. The result is the same text
            // as the header, the encoded UID and the trailing "00" joined together.
            return BitConverter.ToString(buffer).Replace("-", string.Empty);
        }



        /// <summary>
        /// filtering the items on global appointment id should be done when dealing with meetings (ie appointment item with attendees), 
        /// because meetings have a global appointment id as well as a entry ID... Entry Id PR_ENTRYID identifies the MAPI object and property store 
        /// (i.e. a message store combined with a local ID). Each item has a separate entry ID depending on which message store it exists in. 
        /// Typically when searching for a meetings with matching Entry Id, you would search with the property schema: “urn:schemas:calendar:uid”, 
        /// to find all the instances, in multiple stores
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        private static string GetObjectIdStringFromUid(String id)
        {
            
            // Each pair of hex digits becomes one byte. With an odd length the last digit is
            // dropped, for example "0A1" gives one byte, 0x0A.
            byte[] data = new byte[id.Length / 2];
            for (int pos = 0; pos < id.Length / 2; pos++)
            {
                byte currentByte = byte.Parse(id.Substring(pos * 2, 2), System.Globalization.NumberStyles.AllowHexSpecifier);
                data[pos] = currentByte;
            }


            return Convert.ToBase64String(data);
        }



        public static string Base64StringToHexString(string base64String)
        {
            // Does the reverse of the hex-to-Base64 step. For example, "AQI=" gives the bytes 1
            // and 2, which become "0102".
            byte[] bytes = Convert.FromBase64String(base64String);
            StringBuilder result = new StringBuilder();
            for (int i = 0; i < bytes.Length; i++) result.Append(bytes[i].ToString("X2"));

            return result.ToString();
        }

        public static string AttendeeListToString(List<MeetingAttendee> list, string role)
        {
            string rval = "";
            foreach (MeetingAttendee attendee in list)
            {
                // Each attendee is written as "name,email,role;". Nothing is escaped, so a comma
                // or semicolon inside a name moves the fields of every entry after it.
                rval += String.Format("{0},{1},{2};", attendee.name, attendee.email, role);
            }
            return rval;
        }

        #endregion



        /// <summary>
        /// Creates a new meeting, or a meeting invitation in outlook and returns it to the invoker
        /// </summary>
        /// <param name="mp">a structure containing all the information needed to create the outlook meeting
        ///                           including (but not limited to) subject, location, start time, end time, attendees, meeting iD and host phone number</param>
        /// <returns></returns>

        public static int SetMeeting(MeetingParams mp)
        {
            Microsoft.Office.Interop.Outlook.Application objOLApp = null;
            Microsoft.Office.Interop.Outlook.AppointmentItem objappt = null;
            int rc = 0;
            try
            {
                // Create the Outlook application.
                objOLApp = new Microsoft.Office.Interop.Outlook.Application();

                // Create a new AppointmentItem object
                if (mp.editMode == EditMode.ADD)
                {
                    objappt = objOLApp.CreateItem(Microsoft.Office.Interop.Outlook.OlItemType.olAppointmentItem);
                    objappt.MeetingStatus = OlMeetingStatus.olMeeting;
                }
                else if (mp.editMode == EditMode.CANCEL)
                {
                    // Cancel only opens the existing meeting for the user. It returns before any
                    // field, body or recipient is changed, without the flag when there is no such
                    // meeting.
                    objappt = GetMeeting(mp);
                    if (objappt == null)
                        return rc;

                    objappt.Display();
                    rc |= (int)eOutlookItem.eMeetingAvilable;
                    return rc;
                }
                else //EditMode.Modify
                {
                    objappt = GetMeeting(mp);
                    // Modify needs the meeting to exist already, so a failed lookup ends the call
                    // with an exception.
                    if (objappt == null)
                    {
                        throw new Exception("Cant find meeting");
                    }
                }

                // special case - store properties if not using useMyBridge
                if (!mp.useMyBridge)
                {
                    STUserProps shShorelineProps = new STUserProps(objappt);
                    shShorelineProps.Subject = mp.subject;
                    // The start is stored as the UTC file time in text form, for example
                    // 1601-01-01 UTC gives "0".
                    shShorelineProps.Start = mp.startTime.ToFileTimeUtc().ToString();
                    shShorelineProps.Duration = mp.duration;
                    shShorelineProps.IsRecurring = null;
                    shShorelineProps.IsRecurring = mp.isRecurring;
                    shShorelineProps.MeetingCreator = objOLApp.Session.CurrentUser.Name;
                    shShorelineProps.MeetingType = (STUserProps.EnumMeetingType)mp.meetingType;
                    shShorelineProps.MuteOnEntry = mp.muteOnEntry;
                    shShorelineProps.CanSeeOthers = mp.showEveryonesNames;
                    shShorelineProps.CanMessageOthers = mp.IMWithEveryone;
                    // The stored flag is the inverse of the parameter: MustPress1 is true when
                    // attendees are not added to audio automatically.
                    shShorelineProps.MustPress1 = !mp.automaticallyAddedToAudio;
                    shShorelineProps.AudioFeedback = (STUserProps.EnumAudioFeedback)mp.audioFeedback;
                    shShorelineProps.LeaderCode = mp.leaderCode;
                    shShorelineProps.LeaderURL = mp.leaderURL;
                    shShorelineProps.ParticipantCode = mp.participantCode;
                    shShorelineProps.ParticipantURL = mp.participantURL;
                    shShorelineProps.MeetingPassword = mp.UCBpassword;
                    // Organizers, presenters and participants are joined into one string with the
                    // roles O, P and R, in that order. For example, "Ann,a@x,O;Bob,b@x,R;".
                    shShorelineProps.Attendees = AttendeeListToString(mp.organizers, "O") + AttendeeListToString(mp.presenters, "P") + AttendeeListToString(mp.participants, "R");
                    shShorelineProps.LocalDialIn = mp.localDialIn;
                    shShorelineProps.additionalCallingInfo = mp.additionalCallingInfo;
                    shShorelineProps.voipNumber = mp.voipNumber;
                    shShorelineProps.iosDevicesNumber = mp.iosDevicesNumber;
                    shShorelineProps.otherDevicesNumber = mp.otherDevicesNumber;
                    shShorelineProps.dialInExtension = mp.dialInExtension;
                    shShorelineProps.MeetingId = mp.ucbID.ToString();
                    shShorelineProps.IsSavedByClient = "True";

                }
                // fill in the attributes.
                objappt.Subject = mp.subject;

                objappt.Location = mp.location;
                objappt.ResponseRequested = mp.requestResponses;
                objappt.Companies = "evrotro:" + mp.ucbID;//This is very open for other details later - at this time we do not use this field.



                //#232 
                using (RegistryKey word = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey("Word.Application"))
                {
                    // The body builder depends on whether Word is registered on the machine. When
                    // it is, video meetings get a different body from other meetings.
                    if (word == null) //#253 MyBridge Meeting On Outlook Might Not Contain Meeting Information To Be Displayed Onto Machine
                    {
                        objappt.RTFBody = SHrtf.GetRTFBody(mp); //#232							
                    }
                    else
                    {
                        //#359 Conditional body
                        if (mp.isVideoMeeting)
                            objappt.RTFBody = SHMPVMailMessage.GetRTFBody(mp);
                        else
                            objappt.RTFBody = SHMailMessage.GetRTFBody(mp);
                    }

                }


                // A one-off meeting sets Start and End directly. A recurring one sets only the
                // pattern times and leaves the pattern type and interval as they are.
                if (!mp.isRecurring)
                {
                    
                    objappt.Start = mp.startTime;
                    objappt.End = mp.endTime;
                }
                else
                {
                    RecurrencePattern recurrence = objappt.GetRecurrencePattern();

                    recurrence.StartTime = mp.startTime;
                    recurrence.EndTime = mp.endTime;
                }


                //easier to clear selections - then set required and optional


                for (var i = objappt.Recipients.Count; i > 0; i--)
                {
                    // Recipients is 1-based, and removing one shifts the indexes after it, so
                    // removal runs from the last index down to 1.
                    objappt.Recipients.Remove(i);
                }

                // Organizers, presenters and participants are all added as required. Only optional
                // and resource attendees get other types.
                SetRecipient(objappt, mp.organizers, OlMeetingRecipientType.olRequired);
                SetRecipient(objappt, mp.presenters, OlMeetingRecipientType.olRequired);
                SetRecipient(objappt, mp.participants, OlMeetingRecipientType.olRequired);
                SetRecipient(objappt, mp.optionalAttendees, OlMeetingRecipientType.olOptional);
                SetRecipient(objappt, mp.resourceAttendees, OlMeetingRecipientType.olResource);

                rc |= (int)eOutlookItem.eMeetingAvilable;
                // The item is saved before it is shown, so the stored copy already has every
                // change even if the user closes the window.
                objappt.Save();
                objappt.Display();

                // #302 Clean up = Images downloaded from a URL are file system cached and should be deleted in the cleanup                
                DortaDor.CleanupDownloadedImageFiles();

            }
            catch (Exception ex)
            {
                throw ex;
            }
            // Indicate success.
            return rc;
        }

        public static void CleanupDownloadedImageFiles()
        {
            // Removes every .xbm file in that folder once the meeting has been shown. A missing
            // folder holds no files to remove.
            string argsPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\Mitel\args\";
            if (Directory.Exists(argsPath))
                Array.ForEach(Directory.GetFiles(argsPath, "*.xbm"), sFile => { File.Delete(sFile); });
        }

        /// <summary>
        /// Create a new contact in outlook with the given details
        /// </summary>
        /// <param name="contactParam">This object may contain pre-populated fields like Phone number, email address.
        /// If these fields are populated, then a new contact window with these details will be displayed for the user</param>
        /// <returns></returns>
        public static int SetContact(ContactParams contactParam)
        {
            Microsoft.Office.Interop.Outlook.Application objOLApp = null;
            Microsoft.Office.Interop.Outlook.ContactItem objcntact = null;

            int rc = 0;
            try
            {

                // Create the Outlook application.
                objOLApp = new Microsoft.Office.Interop.Outlook.Application();

                // Create a new ContactItem object
                objcntact = objOLApp.CreateItem(Microsoft.Office.Interop.Outlook.OlItemType.olContactItem);

                //This will mean that contact is very much possible
                //get contact only if both one of the params are not null
                if (contactParam != null)
                {
                    // A native ID takes precedence: the blank contact is replaced by the stored
                    // item, and any phone number is ignored. The e-mail address below is applied
                    // in both cases.
                    if (contactParam.UniqueNativeID != null && "" != contactParam.UniqueNativeID.Trim())
                    {
                        Microsoft.Office.Interop.Outlook.NameSpace outlookNameSpace = objOLApp.GetNamespace("MAPI");
                        objcntact = outlookNameSpace.GetItemFromID(contactParam.UniqueNativeID);
                    }
                    else if (contactParam.PhoneNumber != null && "" != contactParam.PhoneNumber.Trim())
                    {
                        objcntact.BusinessTelephoneNumber = contactParam.PhoneNumber.Trim();
                    }
                    if (contactParam.EmailAddress != null && contactParam.EmailAddress.Trim() != string.Empty)
                    {
                        objcntact.Email1Address = contactParam.EmailAddress;
                    }
                }
                // show the contact.
                objcntact.Display(true);
                // The flag is set only after Display(true) returns, which happens once the user
                // closes the modal contact form.
                rc |= (int)eOutlookItem.eContactAvailable;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                objcntact = null;
                objOLApp = null;
            }
            // Indicate success.
            return rc;
        }

        /// <summary>
        /// Checks contacts and appointments separately. A failure in one check is swallowed and
        /// only leaves its flag out, so the result is 0 to 3.
        /// </summary>
        public static int isOutlookPluginsAvailable()
        {
            //check if contact object is available
            Microsoft.Office.Interop.Outlook.Application objOLApp = null;
            int rc = 0;
            try
            {
                objOLApp = new Microsoft.Office.Interop.Outlook.Application();
                objOLApp.CreateItem(Microsoft.Office.Interop.Outlook.OlItemType.olContactItem);
                rc |= (int)eOutlookItem.eContactAvailable;
            }
            catch (Exception)
            {
                //object is not available
                //wipe the error.
            }
            finally
            {
                objOLApp = null;
            }
            try
            {
                objOLApp = new Microsoft.Office.Interop.Outlook.Application();
                objOLApp.CreateItem(Microsoft.Office.Interop.Outlook.OlItemType.olAppointmentItem);
                rc |= (int)eOutlookItem.eMeetingAvilable;
            }
            catch (Exception)
            {
                //object is not available
                //wipe the error
            }
            finally
            {
                objOLApp = null;
            }

            return rc;
        }
        /// <summary>
        /// The EntryID of the first contact in the default Contacts folder with this first name,
        /// or "" when none has it.
        /// </summary>
        public static string getcontactID(string firstName)
        {
            Microsoft.Office.Interop.Outlook.Application objOLApp = new Microsoft.Office.Interop.Outlook.Application();
            Folder objContacts = objOLApp.Session.GetDefaultFolder(OlDefaultFolders.olFolderContacts) as Folder;
            foreach (object o in objContacts.Items)
            {
                ContactItem contact = o as ContactItem;
                if (contact != null && contact.FirstName == firstName)
                    return contact.EntryID;
            }
            return "";
        }

        public static string GetOutlookVersion()
        {
            string outlookPath = "";
            //first look for the user's reg hive
            RegistryKey outlook = Registry.CurrentUser;
            // The per-user App Paths key is read first. The machine-wide key is read only when the
            // per-user key is missing.
            outlook = outlook.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\OUTLOOK.EXE", false);

            if (outlook != null)
            {
                // The key's default value holds the full path to the executable.
                outlookPath = outlook.GetValue(string.Empty).ToString();
                outlook.Close();
            }
            else
            {
                //lets look in the local machine
                outlook = Registry.LocalMachine;
                outlook = outlook.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\OUTLOOK.EXE", false);
                if (outlook != null)
                {
                    outlookPath = outlook.GetValue(string.Empty).ToString();
                    outlook.Close();
                }
            }

            if (string.IsNullOrWhiteSpace(outlookPath))
                return "0";

            if (File.Exists(outlookPath))
            {
                // Only the major file version is returned. "0" stands for not installed or not
                // found.
                return FileVersionInfo.GetVersionInfo(outlookPath).FileMajorPart.ToString();
            }
            return "0";

        }




    }
}
