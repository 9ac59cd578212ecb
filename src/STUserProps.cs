/*
 * Exposes conferencing settings of an Outlook appointment as typed properties, each stored as a
 * named custom user property on that appointment. Every property forwards to the static helpers at
 * the bottom. These helpers look the field up by name, convert it with an as-cast and return null
 * when it is absent or of another type. Setters create the field with a type matching the overload
 * (text, yes/no or integer) and delete it on null or an empty string, so clearing a setting
 * removes the field instead of storing a blank. CallbackNumber is tied to the current Outlook user
 * and falls back to the registry.
 */
using System;
using Microsoft.Win32;
using Microsoft.Office.Interop.Outlook;

namespace dravovio
{
    public class STUserProps
    {
        /// <summary>
        /// These are the field names stored on appointments; renaming one makes values saved under
        /// the old name unreadable here.
        /// </summary>
        public const string PropMeetingId = "STMeetingId";
        public const string PropMeetingCreator = "STMeetingCreator";
        public const string PropSubject = "STSubject";
        public const string PropStart = "STStart";
        public const string PropDuration = "STDuration";
        public const string PropRecurrence = "STRecurrence";
        public const string PropLeaderCode = "STLeaderCode";
        public const string PropLeaderURL = "STLeaderURL";
        public const string PropParticipantCode = "STParticipantCode";
        public const string PropParticipantURL = "STParticipantURL";
        public const string PropCallbackNumber = "STCallbackNumber";
        public const string PropMeetingType = "STMeetingType";
        public const string PropMeetingPwd = "STMeetingPassword";
        public const string PropAudioFeedback = "STAudioFeedback";
        public const string PropLocalDialIn = "STLocalDialIn";
        public const string PropMuteOnEntry = "STMuteOnEntry";
        public const string PropCanSeeOthers = "STCanSeeOthers";
        public const string PropCanMessageOthers = "STCanMessageOthers";
        public const string PropMustPress1 = "STMustPress1";
        public const string PropAdditionalCallingInfo = "STAdditionalCallingInfo";
        public const string PropVoipNumber = "STVoipNumber";
        public const string PropiosDevicesNumber = "STiosDevicesNumber";
        public const string PropOtherDevicesNumber = "STOtherDevicesNumber";

        public const string PropDialInExtension = "STDialInExtension";

        public const string EvroTroConferencing = "EvroTroConferencingInformation";
        public const string propAttendees = "STAttendees";

        public const string PropIsSavedByClient = "STIsSavedByClient";

        /// <summary>
        /// MeetingType persists this as its integer value, so the numbers, not the member names,
        /// are what appointments keep.
        /// </summary>
        public enum EnumMeetingType
        {
            Normal = 0,
            Open = 1,
            Panel = 2

        }

        /// <summary>
        /// AudioFeedback persists this as its integer value; renumbering members would change what
        /// saved appointments mean.
        /// </summary>
        public enum EnumAudioFeedback
        {
            None = 0,
            PlayTone = 1,
            PlayNames = 2
        }

        /// <summary>
        /// The appointment whose user properties every instance property reads and writes.
        /// </summary>
        AppointmentItem _item;
        /// <summary>
        /// Used only by CallbackNumber to read the current user's name; it is created for every
        /// instance, including one made with the parameterless constructor.
        /// </summary>
        Microsoft.Office.Interop.Outlook.Application m_app = new Microsoft.Office.Interop.Outlook.Application();

        /// <summary>
        /// Separates the user name from the number in the stored callback value.
        /// </summary>
        const string _separator = ":";

        /// <summary>
        /// Leaves _item null; the helpers dereference the item, so any property access on such an
        /// instance throws a NullReferenceException.
        /// </summary>
        public STUserProps()
        {
        }

        public STUserProps(AppointmentItem item)
        {
            _item = item;
        }

        public string Subject
        {
            get
            {
                return GetUserProperty(_item, PropSubject);
            }
            set
            {
                SetUserProperty(_item, PropSubject, value);
            }
        }

        public string Start
        {
            get
            {
                return GetUserProperty(_item, PropStart);
            }
            set
            {
                SetUserProperty(_item, PropStart, value);
            }
        }

        /// <summary>
        /// Uses the int? overloads, so the field is created as an integer field and a value stored
        /// with another numeric type reads back as null.
        /// </summary>
        public int? Duration
        {
            get
            {
                return GetUserPropertyInt(_item, PropDuration);
            }
            set
            {
                SetUserProperty(_item, PropDuration, value);
            }
        }

        /// <summary>
        /// A null value removes the field, and an absent field reads as null, so null means unset
        /// rather than false.
        /// </summary>
        public bool? IsRecurring
        {
            get
            {
                return GetUserPropertyBool(_item, PropRecurrence);
            }
            set
            {
                SetUserProperty(_item, PropRecurrence, value);
            }
        }

        public string LeaderCode
        {
            get
            {
                return GetUserProperty(_item, PropLeaderCode);
            }
            set
            {
                SetUserProperty(_item, PropLeaderCode, value);
            }
        }

        public string LeaderURL
        {
            get
            {
                return GetUserProperty(_item, PropLeaderURL);
            }
            set
            {
                SetUserProperty(_item, PropLeaderURL, value);
            }
        }

        public string ParticipantCode
        {
            get
            {
                return GetUserProperty(_item, PropParticipantCode);
            }
            set
            {
                SetUserProperty(_item, PropParticipantCode, value);
            }
        }

        public string ParticipantURL
        {
            get
            {
                return GetUserProperty(_item, PropParticipantURL);
            }
            set
            {
                SetUserProperty(_item, PropParticipantURL, value);
            }
        }

        public string MeetingId
        {
            get
            {
                return GetUserProperty(_item, PropMeetingId);
            }
            set
            {
                SetUserProperty(_item, PropMeetingId, value);
            }
        }

        /// <summary>
        /// Kept as text; an empty string deletes the field, so it reads back as null, not as an
        /// empty string.
        /// </summary>
        public string IsSavedByClient
        {
            get
            {
                return GetUserProperty(_item, PropIsSavedByClient);
            }
            set
            {
                SetUserProperty(_item, PropIsSavedByClient, value);
            }
        }

        public string MeetingCreator
        {
            get
            {
                // Falls back to the appointment's Organizer when the custom field is missing or
                // empty. The setter writes only the custom field, and a null or empty value
                // deletes it so that the fallback applies again.
                string organizer = GetUserProperty(_item, PropMeetingCreator);

                if (String.IsNullOrEmpty(organizer))
                    organizer = _item.Organizer;

                return organizer;
            }
            set
            {
                SetUserProperty(_item, PropMeetingCreator, value);
            }
        }


        public string LocalDialIn
        {
            get
            {
                return GetUserProperty(_item, PropLocalDialIn);
            }
            set
            {
                SetUserProperty(_item, PropLocalDialIn, value);
            }
        }

        public string additionalCallingInfo
        {
            get
            {
                return GetUserProperty(_item, PropAdditionalCallingInfo);
            }
            set
            {
                SetUserProperty(_item, PropAdditionalCallingInfo, value);
            }
        }

        public string dialInExtension
        {
            get
            {
                return GetUserProperty(_item, PropDialInExtension);
            }
            set
            {
                SetUserProperty(_item, PropDialInExtension, value);
            }
        }
        public string iosDevicesNumber
        {
            get
            {
                return GetUserProperty(_item, PropiosDevicesNumber);
            }
            set
            {
                SetUserProperty(_item, PropiosDevicesNumber, value);
            }
        }
        public string voipNumber
        {
            get
            {
                return GetUserProperty(_item, PropVoipNumber);
            }
            set
            {
                SetUserProperty(_item, PropVoipNumber, value);
            }
        }
        public string otherDevicesNumber
        {
            get
            {
                return GetUserProperty(_item, PropOtherDevicesNumber);
            }
            set
            {
                SetUserProperty(_item, PropOtherDevicesNumber, value);
            }
        }
        public bool? MuteOnEntry
        {
            get
            {
                return GetUserPropertyBool(_item, PropMuteOnEntry);
            }
            set
            {
                SetUserProperty(_item, PropMuteOnEntry, value);
            }
        }

        public bool? CanSeeOthers
        {
            get
            {
                return GetUserPropertyBool(_item, PropCanSeeOthers);
            }
            set
            {
                SetUserProperty(_item, PropCanSeeOthers, value);
            }
        }

        public bool? CanMessageOthers
        {
            get
            {
                return GetUserPropertyBool(_item, PropCanMessageOthers);
            }
            set
            {
                SetUserProperty(_item, PropCanMessageOthers, value);
            }
        }

        public bool? MustPress1
        {
            get
            {
                return GetUserPropertyBool(_item, PropMustPress1);
            }
            set
            {
                SetUserProperty(_item, PropMustPress1, value);
            }
        }

        public string MeetingPassword
        {
            get
            {
                return GetUserProperty(_item, PropMeetingPwd);
            }
            set
            {
                SetUserProperty(_item, PropMeetingPwd, value);
            }
        }

        public string Attendees
        {
            get
            {
                return GetUserProperty(_item, propAttendees);
            }
            set
            {
                SetUserProperty(_item, propAttendees, value);
            }
        }

        public EnumAudioFeedback? AudioFeedback
        {
            get
            {
                int? key = GetUserPropertyInt(_item, PropAudioFeedback);
                // The cast does not check the number against the enum, so a stored 7 comes back as
                // an undefined EnumAudioFeedback value, not null.
                EnumAudioFeedback? val = key.HasValue ? (EnumAudioFeedback)key.Value : (EnumAudioFeedback?)null;
                return val;
            }
            set
            {
                int? key = value.HasValue ? (int)value.Value : (int?)null;
                SetUserProperty(_item, PropAudioFeedback, key);
            }
        }

        /// <summary>
        /// Stored as "user name:number", so the appointment remembers the number of the user who
        /// last set it. Example: "Front Desk:12345" yields "12345" only when the current user's
        /// name is "Front Desk". For anyone else, or when the field is missing, the value comes
        /// from the CallbackNumber value under the client key in the current user's registry hive.
        /// </summary>
        public string CallbackNumber
        {
            get
            {
                string val = null;
                string str = GetUserProperty(_item, PropCallbackNumber);

                if (!String.IsNullOrEmpty(str))
                {
                    // IndexOf finds the first ':', so the number may itself contain colons. The
                    // nIndex > 0 test rejects a value with no separator and one that starts with
                    // ':'.
                    int nIndex = str.IndexOf(_separator);

                    if (nIndex > 0)
                    {
                        string user = str.Substring(0, nIndex);
                        string number = str.Substring(nIndex + 1);

                        // String == is ordinal and case-sensitive, so any difference in the name
                        // falls through to the registry lookup.
                        if (user == m_app.Session.CurrentUser.Name)
                        {
                            val = number;
                        }
                    }
                }

                if (String.IsNullOrEmpty(val))
                {
                    using (RegistryKey key = Registry.CurrentUser.OpenSubKey("Software\\EvroTro\\Client\\Outlook\\"))
                    {
                        // GetValue returns the supplied default (null or empty here) when the
                        // value is missing, and the as-cast turns a non-string value such as a
                        // DWORD into null.
                        if (key != null)
                            val = key.GetValue(PropCallbackNumber, val) as string;
                    }
                }

                return val;
            }
            set
            {
                // The empty case casts null to string to select the text overload; a bare null
                // would match all three SetUserProperty overloads and would not compile.
                if (!String.IsNullOrEmpty(value))
                    SetUserProperty(_item, PropCallbackNumber, m_app.Session.CurrentUser.Name + _separator + value);
                else
                    SetUserProperty(_item, PropCallbackNumber, (string)null);
            }
        }

        public EnumMeetingType? MeetingType
        {
            get
            {
                int? key = GetUserPropertyInt(_item, PropMeetingType);
                EnumMeetingType? val = key.HasValue ? (EnumMeetingType)key.Value : (EnumMeetingType?)null;
                return val;
            }
            set
            {
                int? key = value.HasValue ? (int)value.Value : (int?)null;
                SetUserProperty(_item, PropMeetingType, key);
            }
        }

        #region General User Property Methods
        /// <summary>
        /// Returns null when the field is absent or holds a non-string value, because the as-cast
        /// yields null instead of throwing.
        /// </summary>
        public static string GetUserProperty(AppointmentItem item, string propName)
        {
            string value = null;
            UserProperty prop = item.UserProperties[propName];

            if (prop != null)
            {
                value = prop.Value as string;
            }

            return value;
        }

        public static int? GetUserPropertyInt(AppointmentItem item, string propName)
        {
            int? value = null;
            UserProperty prop = item.UserProperties[propName];

            if (prop != null)
            {
                // as int? unboxes only a boxed int; a field that holds a double or a string
                // returns null.
                value = prop.Value as int?;
            }

            return value;
        }

        public static bool? GetUserPropertyBool(AppointmentItem item, string propName)
        {
            bool? value = null;
            UserProperty prop = item.UserProperties[propName];

            if (prop != null)
            {
                // Same pattern for yes/no fields: only a boxed bool comes back as a value.
                value = prop.Value as bool?;
            }

            return value;
        }

        public static void SetUserProperty(AppointmentItem item, string propName, string val)
        {
            UserProperty prop = item.UserProperties[propName];

            // A missing field is added as text, without being added to the folder's fields and
            // with no display format. With an empty value this creates the field and deletes it at
            // once, so the net effect is no field.
            if (prop == null)
            {
                prop = item.UserProperties.Add(propName, Microsoft.Office.Interop.Outlook.OlUserPropertyType.olText, false, null);
            }

            // Null and empty strings both clear the field; whitespace-only text is stored as
            // given.
            if (String.IsNullOrEmpty(val))
            {
                prop.Delete();
            }
            else
            {
                prop.Value = val;
            }
        }

        /// <summary>
        /// Yes/no counterpart of the text overload: a missing field is added as olYesNo, null
        /// deletes it and false is stored.
        /// </summary>
        public static void SetUserProperty(AppointmentItem item, string propName, bool? val)
        {
            UserProperty prop = item.UserProperties[propName];

            if (prop == null)
            {
                prop = item.UserProperties.Add(propName, Microsoft.Office.Interop.Outlook.OlUserPropertyType.olYesNo, false, null);
            }

            if (val.HasValue)
            {
                prop.Value = val.Value;
            }
            else
            {
                prop.Delete();
            }
        }

        /// <summary>
        /// Integer counterpart used by Duration, AudioFeedback and MeetingType; zero is stored, and
        /// only null deletes the field.
        /// </summary>
        public static void SetUserProperty(AppointmentItem item, string propName, int? val)
        {
            UserProperty prop = item.UserProperties[propName];

            if (prop == null)
            {
                prop = item.UserProperties.Add(propName, Microsoft.Office.Interop.Outlook.OlUserPropertyType.olInteger, false, null);
            }

            if (val.HasValue)
            {
                prop.Value = val.Value;
            }
            else
            {
                prop.Delete();
            }
        }
        #endregion
    }
}
