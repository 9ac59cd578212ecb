/*
 * Covers the command-line calls other than meeting creation: usage output, JSON deserialization of
 * meeting parameters, Outlook version and plugin checks, contacts and the folder tree. Most tests
 * seed the harness's mailbox XML, run one call through Run with an expected result and check the
 * printed text. Registry values under the client key then change behaviour, such as skipping
 * shared folders or supplying a callback number.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Script.Serialization;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Win32;
using Xunit;

namespace dravovio.Tests
{
    public class OutlookTests : Harness
    {
        /// <summary>
        /// The seed holds two contacts, a visible nested folder, a hidden folder, one shared folder
        /// in the people group and one in a group of another type. Only the visible folders and the
        /// people-group folder should reach the tree.
        /// </summary>
        const string Contacts = "<mailbox name='tester'><calendar/><contacts name='Contacts' EntryID='C0'>"
            + "<contact EntryID='K1' FirstName='Dana'/><contact EntryID='K2' FirstName='Eve'/>"
            + "<folder name='Friends' EntryID='F1'><folder name='Old' EntryID='F2' hidden='false'/></folder><folder name='Hidden' EntryID='F3' hidden='true'/>"
            + "</contacts><group type='olPeopleFoldersGroup'><folder displayName='Bob - Contacts' EntryID='S1'/></group>"
            + "<group type='7'><folder displayName='Not people' EntryID='S2'/></group></mailbox>";

        /// <summary>The folder tree of GetOutlookFolders' JSON as title#id(children).</summary>
        static string Tree(object[] folders)
        {
            // Recursive: a leaf with title Old and id F2 prints "Old#F2()", which its parent wraps
            // as "Friends#F1(Old#F2())".
            return string.Join(",", folders.Cast<Dictionary<string, object>>().Select(f => f["title"] + "#" + f["id"] + "(" + Tree((object[])f["children"]) + ")"));
        }

        static string Tree(string json)
        {
            // JavaScriptSerializer returns JSON objects as Dictionary<string, object> and arrays
            // as object[], which the casts rely on. The top-level folders sit under
            // OUTLOOKFOLDERS.
            return Tree((object[])((Dictionary<string, object>)new JavaScriptSerializer().DeserializeObject(json))["OUTLOOKFOLDERS"]);
        }

        [Fact]
        public void UnknownCallOrMissingFilePrintsTheUsage()
        {
            // An unknown call name and SetMeeting without an input file both print the usage, with
            // 2 passed as the expected result.
            Assert.StartsWith("usage:", Run(2, "SetMeetings"));
            Assert.StartsWith("usage:", Run(2, "SetMeeting"));
        }

        [Fact]
        public void DeSerializeJSSReadsDatesEnumNamesAndLists()
        {
            MeetingParams mp = SHMeeting.DeSerializeJSS("{\"startTime\":\"2026-12-21T10:30:00\",\"editMode\":\"CANCEL\","
                + "\"agenda\":[{\"name\":\"Intro\",\"time\":\"5\",\"percent\":10}],\"organizer\":{\"name\":\"Ann\",\"email\":\"ann@example.test\"}}");
            Assert.Equal(new DateTime(2026, 12, 21, 10, 30, 0), mp.startTime);
            Assert.Equal(EditMode.CANCEL, mp.editMode);
            Assert.Equal(10, mp.agenda.Single().percent);
            Assert.Equal("ann@example.test", mp.organizer.email);
            // A missing participants list comes back empty rather than null, and an empty object
            // defaults editMode to ADD.
            Assert.Empty(mp.participants);
            Assert.Equal(EditMode.ADD, SHMeeting.DeSerializeJSS("{}").editMode);
        }

        [Fact]
        public void OutlookVersionIsTheMajorPartOfTheFileVersion()
        {
            // With no App Paths entry the version is 0. Pointing the entry at the assertion
            // assembly yields 2, the major part of that file's version.
            Assert.Equal("0", Run(0, "GetOutlookVersion"));
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(AppPaths))
                key.SetValue("", typeof(Assert).Assembly.Location);
            Assert.Equal("2", Run(0, "GetOutlookVersion"));
        }

        [Fact]
        public void ContactsAndMeetingsAreAvailable()
        {
            Assert.Equal("3", Run(0, "isOutlookPluginsAvailable"));
        }

        [Fact]
        public void SetContactShowsANewContactOrAStoredOne()
        {
            Seed(Contacts);
            // The phone number is trimmed of its surrounding spaces and shown as the business
            // number.
            Assert.Contains("BusinessTelephoneNumber: +1 555 0101", Run(0, "SetContact", Input(new { PhoneNumber = " +1 555 0101 " })));
            Assert.Contains("Email1Address: dana@example.test", Run(0, "SetContact", Input(new { EmailAddress = "dana@example.test" })));
            // An existing id shows the stored contact unchanged: the passed phone number is not
            // applied, and the output ends with 1.
            string shown = Run(0, "SetContact", Input(new { UniqueNativeID = "K2", PhoneNumber = "555 0199" }));
            Assert.Contains("FirstName: Eve", shown);
            Assert.DoesNotContain("555 0199", shown);
            Assert.EndsWith("\n1", shown);
        }

        [Fact]
        public void GetContactIdFindsAContactByFirstName()
        {
            Seed(Contacts);
            Assert.Equal("K1", Run(0, "getcontactID", "Dana"));
            Assert.Equal("K2", Run(0, "getcontactID", "Eve"));
            // An unmatched first name prints an empty string.
            Assert.Equal("", Run(0, "getcontactID", "Zed"));
        }

        [Fact]
        public void OutlookFoldersListTheContactsTreeThenTheSharedFolders()
        {
            Seed(Contacts);
            // The hidden folder and the folder outside the people group never appear. Setting
            // DoNotWalkSharedFolders to 1 then drops the shared folder as well.
            Assert.Equal("Contacts#C0(Friends#F1(Old#F2())),Bob - Contacts#S1()", Tree(Run(0, "GetOutlookFolders")));
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(ClientKey))
                key.SetValue("DoNotWalkSharedFolders", 1);
            Assert.Equal("Contacts#C0(Friends#F1(Old#F2()))", Tree(Run(0, "GetOutlookFolders")));
        }

        [Fact]
        public void CallbackNumberComesBackOnlyForTheUserWhoSetIt()
        {
            Seed("<mailbox name='ann'><calendar/><contacts/></mailbox>");
            AppointmentItem item = new Application().CreateItem(OlItemType.olAppointmentItem);
            // The number is written through one wrapper and read through a new one, so the value
            // must come from the item itself.
            new STUserProps(item).CallbackNumber = "555 0101";
            Assert.Equal("555 0101", new STUserProps(item).CallbackNumber);

            // After seeding a different mailbox, the stored value no longer applies, and the
            // client key's STCallbackNumber is returned instead.
            Seed("<mailbox name='bob'><calendar/><contacts/></mailbox>");
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(ClientKey))
                key.SetValue("STCallbackNumber", "555 0100");
            Assert.Equal("555 0100", new STUserProps(item).CallbackNumber);
        }
    }
}
