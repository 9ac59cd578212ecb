/*
 * Exercises meeting creation end to end. Each test calls the harness's SetMeeting with key/value
 * pairs over a default budget-review meeting, then reads the appointment back from the harness's
 * mailbox store. It checks the appointment's recipients, stored properties and body. The edit
 * modes are covered in turn: adding, modifying by GlobalAppointmentID, modifying in an organizer's
 * mailbox as a delegate, and cancelling. The last tests switch between the styled rich-text body
 * and the body built through Word by creating the Word.Application class key before the call.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Win32;
using Xunit;

namespace dravovio.Tests
{
    public class MeetingTests : Harness
    {
        /// <summary>
        /// A one-entry attendee list shaped like the JSON participant objects, reused as
        /// participants by several tests.
        /// </summary>
        static readonly object[] bob = { new { name = "Bob", email = "bob@example.test" } };

        static string[] Recipients(XElement appt)
        {
            return appt.Elements("recipient").Select(r => r.Attribute("name").Value + " " + r.Attribute("type").Value).ToArray();
        }

        [Fact]
        public void SetMeetingAddsTheMeeting()
        {
            string printed = SetMeeting(0, "participants", bob);
            XElement appt = Appointment();
            Assert.Equal("Budget review", (string)appt.Attribute("Subject"));
            Assert.Equal(start, (DateTime)appt.Attribute("Start"));
            Assert.Equal(start.AddHours(1), (DateTime)appt.Attribute("End"));
            // The default organizer comes first, also as a required recipient, ahead of the
            // participants.
            Assert.Equal(new[] { "ann@example.test olRequired", "bob@example.test olRequired" }, Recipients(appt));
            Assert.Contains("Budget review", Body());
            // The last printed line is the call's result, 2, the same value the direct
            // DortaDor.SetMeeting call below returns.
            Assert.EndsWith("\n2", printed);

            // The client calls SetMeeting itself, also where no args folder was ever made.
            string input = Input(new { subject = "No args folder", startTime = start.ToString("s"), endTime = start.AddHours(1).ToString("s") });
            // The variable is process-wide, so the finally block clears it even when the assertion
            // throws, keeping it out of other tests.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(dir, "data"));
            try
            {
                // Bypasses the harness and command line: the input JSON is deserialized and handed
                // straight to DortaDor.SetMeeting.
                Assert.Equal(2, DortaDor.SetMeeting(SHMeeting.DeSerializeJSS(File.ReadAllText(input))));
            }
            finally
            {
                Environment.SetEnvironmentVariable("XDG_DATA_HOME", null);
            }
            Assert.Equal("No args folder", (string)Appointment().Attribute("Subject"));
        }

        [Fact]
        public void ConferencePropertiesAreStoredUnlessMyBridgeIsUsed()
        {
            SetMeeting(0, "duration", 45, "automaticallyAddedToAudio", true, "participants", bob);
            Folder calendar = (Folder)new Application().Session.GetDefaultFolder(OlDefaultFolders.olFolderCalendar);
            STUserProps props = new STUserProps(calendar.Items.Cast<AppointmentItem>().Single());
            Assert.Equal("Budget review", props.Subject);
            Assert.Equal(45, props.Duration);
            // Even with automaticallyAddedToAudio set to true, MustPress1 is stored as false.
            Assert.Equal(false, props.MustPress1);
            // Attendees is a list of name,email,type entries, each ended by a semicolon, with the
            // organizer marked O and participants R.
            Assert.Equal("Ann Smith,ann@example.test,O;Bob,bob@example.test,R;", props.Attendees);

            // Once useMyBridge is set, the meeting carries no property elements at all.
            SetMeeting(0, "useMyBridge", true);
            Assert.Empty(Appointment().Elements("property"));
        }

        [Fact]
        public void RecipientsGetTheirTypesAndNeedANameOrAnAddress()
        {
            // The presenter has only a name, so the name stands in. The resource with a blank name
            // and an empty address is dropped, leaving four recipients.
            SetMeeting(0, "presenters", new[] { new { name = "Pat", email = "" } },
                "optionalAttendees", new[] { new { name = "Opal", email = "opal@example.test" } },
                "resourceAttendees", new[] { new { name = "Room 4", email = "room4@example.test" }, new { name = " ", email = "" } });
            // Presenters map to olRequired, optionalAttendees to olOptional and resourceAttendees
            // to olResource.
            Assert.Equal(new[] { "ann@example.test olRequired", "Pat olRequired", "opal@example.test olOptional", "room4@example.test olResource" },
                Recipients(Appointment()));
        }

        [Fact]
        public void RecurringMeetingKeepsThePatternTimes()
        {
            SetMeeting(0, "isRecurring", true);
            XElement pattern = Appointment().Element("recurrence");
            Assert.Equal(start, (DateTime)pattern.Attribute("StartTime"));
            Assert.Equal(start.AddHours(1), (DateTime)pattern.Attribute("EndTime"));
        }

        [Fact]
        public void ModifyUpdatesTheMeetingWithThatGlobalAppointmentId()
        {
            SetMeeting(0, "participants", new[] { new { name = "Carl", email = "carl@example.test" } });
            string id = (string)Appointment().Attribute("GlobalAppointmentID");
            // The empty organizers list keeps the default organizer off the recipients, and the
            // new participants list replaces the old one rather than adding to it.
            SetMeeting(0, "editMode", "MODIFY", "ewsUID", id, "subject", "Budget review, moved", "organizers", new object[0], "participants", bob);
            // Single shows that the modify updated the stored appointment in place instead of
            // adding a second one.
            XElement appt = Mailbox().Descendants("appointment").Single();
            Assert.Equal("Budget review, moved", (string)appt.Attribute("Subject"));
            Assert.Equal(new[] { "bob@example.test olRequired" }, Recipients(appt));
        }

        [Fact]
        public void DelegateModifiesTheMeetingInTheOrganizersMailbox()
        {
            // The organizer's calendar holds the meeting under the GlobalAppointmentID of the UID "A-1".
            Seed("<mailbox name='dee'><calendar/><contacts/><mailbox address='boss@example.test'><calendar><appointment EntryID='E1' Start='"
                + start.ToString("s") + "' GlobalAppointmentID='040000008200E00074C5B7101A82E0080000000000000000000000000000000000000000"
                + "310000007643616C2D55696401000000412D3100'/></calendar></mailbox></mailbox>");
            // The delegate's own calendar is empty, so the match can only come from the nested
            // mailbox that has the organizer's address.
            SetMeeting(0, "editMode", "MODIFY", "isDelegate", true, "ewsUID", "A-1", "organizer", new { name = "Boss", email = "boss@example.test" });
            // The default subject is written onto the appointment in the organizer's nested
            // mailbox.
            Assert.Equal("Budget review", (string)Mailbox().Element("mailbox").Descendants("appointment").Single().Attribute("Subject"));
        }

        [Fact]
        public void ModifyOfAnUnknownMeetingFails()
        {
            // A default meeting is added first, so the failure below comes from the unmatched id,
            // not from an empty calendar.
            SetMeeting(0);
            // This call passes 1 instead of 0, and its whole output is the error text.
            Assert.Equal("Cant find meeting", SetMeeting(1, "editMode", "MODIFY", "ewsUID", "unknown"));
        }

        [Fact]
        public void CancelDisplaysTheMeetingAndChangesNothing()
        {
            SetMeeting(0);
            // The store's text is captured so the final assertion can show that neither cancel
            // wrote anything.
            string stored = File.ReadAllText(Store);
            string printed = SetMeeting(0, "editMode", "CANCEL", "ewsUID", (string)Appointment().Attribute("GlobalAppointmentID"), "subject", "Other");
            // The passed subject "Other" is ignored, and the stored meeting's subject is what gets
            // printed.
            Assert.Contains("Subject: Budget review", printed);
            Assert.EndsWith("\n2", printed);
            // An unmatched id prints just 0 instead of a meeting.
            Assert.Equal("0", SetMeeting(0, "editMode", "CANCEL", "ewsUID", "unknown"));
            Assert.Equal(stored, File.ReadAllText(Store));
        }

        [Fact]
        public void WithoutWordTheBodyIsSHrtfsWithTheAdditionalCallingInfo()
        {
            // No Word.Application class key exists here, so the body is the styled rich text,
            // including the extra calling details.
            SetMeeting(0, "isVideoMeeting", true);
            Assert.Contains("Helvetica Neue", Body());
            Assert.Contains("More: Dial 9 first", Body());
        }

        [Fact]
        public void VideoMeetingBodyComesThroughWordWithTwoNumbers()
        {
            // Creating the class key routes the body through Word, so the rich-text font name no
            // longer appears.
            Registry.ClassesRoot.CreateSubKey("Word.Application").Close();
            SetMeeting(0, "isVideoMeeting", true, "mpvDescriptionLable", "Description:", "overview", "Numbers for Q4",
                "mpvAccessCodeLable", "Access code:", "participantCodeFormatted", "246 810");
            string body = Body();
            Assert.DoesNotContain("Helvetica", body);
            Assert.Contains("Budget review", body);
            // Each label is joined to its value by a single space.
            Assert.Contains("Description: Numbers for Q4", body);
            Assert.Contains("Access code: 246 810", body);
            // With no mpvPstnNumbers given, both default numbers appear.
            Assert.Contains("+1 800 555 0100", body);
            Assert.Contains("+44 (0)20 7946 0000", body);

            // A supplied DE number takes the place of the first default number, while the second
            // stays.
            SetMeeting(0, "isVideoMeeting", true, "mpvPstnNumbers", new[] { new { pstnNumber = "+49 30 1234", countryCode = "DE" } });
            Assert.Contains("+49 30 1234", Body());
            Assert.Contains("+44 (0)20 7946 0000", Body());
            Assert.DoesNotContain("+1 800 555 0100", Body());
        }

        [Fact]
        public void StandardMeetingBodyComesThroughWord()
        {
            Registry.ClassesRoot.CreateSubKey("Word.Application").Close();
            SetMeeting(0, "overviewLabel", "Overview", "agendaLabel", "Agenda", "minutesLabel", "min",
                "agenda", new[] { new { name = "Forecast", time = "15", percent = 50 } },
                "files", new[] { new { url = "https://files.example.test/q4.xlsx", filename = "q4.xlsx" } });
            string body = Body();
            Assert.DoesNotContain("Helvetica", body);
            Assert.Contains("Budget review", body);
            // The host line uses the default organizer's display name.
            Assert.Contains("Hosted by Ann Smith", body);
            // An agenda row prints its name, its time and then minutesLabel, giving "Forecast 15
            // min".
            Assert.Contains("Forecast 15 min", body);
            Assert.Contains("q4.xlsx", body);
            // No participantCodeFormatted is passed, so the default code appears unformatted.
            Assert.Contains("Participant code: 246810", body);
            // An overview label passed without any overview text is left out of the body.
            Assert.DoesNotContain("Overview", body);
        }
    }
}
