// Stand-in for Outlook's object model, which is a host program that doesn't run here: only the
// members that src/ calls. It keeps one mailbox in an XML file (OUTLOOK_STORE, else outlook.xml in
// local app data), so that separate starts see one mailbox: the current user, the calendar, the
// Contacts folder tree, other mailboxes' calendars and the navigation pane's contacts groups.
// Display() writes the item to standard output in place of opening its window.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace Microsoft.Office.Interop.Outlook
{
    public enum OlDefaultFolders { olFolderCalendar, olFolderContacts }
    public enum OlItemType { olAppointmentItem, olContactItem }
    public enum OlMeetingStatus { olMeeting }
    /// <summary>
    /// Outlook numbers these after olOrganizer 0, so olRequired is 1 there. Here they count from 0
    /// without olOrganizer, so the int given to Recipient.Type names a different member than in
    /// Outlook.
    /// </summary>
    public enum OlMeetingRecipientType { olRequired, olOptional, olResource }
    public enum OlRecurrenceType { olRecursDaily, olRecursWeekly, olRecursMonthly, olRecursYearly }
    /// <summary>
    /// In Outlook these are bit flags, olSunday 1 up to olSaturday 64, that combine with |. Here
    /// they count 0 to 6 and can't be combined.
    /// </summary>
    public enum OlDaysOfWeek { olSunday, olMonday, olTuesday, olWednesday, olThursday, olFriday, olSaturday }
    public enum OlUserPropertyType { olText, olInteger, olYesNo }
    public enum OlNavigationModuleType { olModuleContacts }
    public enum OlGroupType { olPeopleFoldersGroup }

    /// <summary>
    /// The mailbox file, loaded on creation. A missing file is a new mailbox of the current user
    /// with an empty calendar and an empty Contacts folder.
    /// </summary>
    public class Application
    {
        readonly string path = Environment.GetEnvironmentVariable("OUTLOOK_STORE")
            ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "outlook.xml");
        internal readonly XElement root;

        public Application()
        {
            root = File.Exists(path) ? XElement.Load(path) : new XElement("mailbox", new XAttribute("name", Environment.UserName),
                new XElement("calendar"), new XElement("contacts", new XAttribute("name", "Contacts"), new XAttribute("EntryID", NewId())));
        }

        public NameSpace Session { get { return new NameSpace(this, root); } }

        /// <summary>
        /// The type argument is ignored in this stub, while Outlook supports only "MAPI".
        /// </summary>
        public NameSpace GetNamespace(string type) { return Session; }

        /// <summary>A new item in no folder: Save() puts it into its default folder.</summary>
        public dynamic CreateItem(OlItemType type)
        {
            if (type == OlItemType.olAppointmentItem)
                return new AppointmentItem(this, new XElement("appointment"));
            return new ContactItem(this, new XElement("contact"));
        }

        public Explorer ActiveExplorer() { return new Explorer(this, root); }

        internal static string NewId() { return Guid.NewGuid().ToString("N").ToUpperInvariant(); }

        internal void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            root.Save(path);
        }
    }

    /// <summary>A part of the mailbox file, seen through the application that loaded it.</summary>
    public abstract class Stored
    {
        internal readonly Application app;
        internal readonly XElement el;

        internal Stored(Application app, XElement el)
        {
            this.app = app;
            this.el = el;
        }

        internal string Get(string name) { return (string)el.Attribute(name); }

        internal void Set(string name, object value) { el.SetAttributeValue(name, value); }

        internal static object Wrap(Application app, XElement e)
        {
            if (e.Name == "contact")
                return new ContactItem(app, e);
            return new AppointmentItem(app, e);
        }
    }

    public class NameSpace : Stored
    {
        internal NameSpace(Application app, XElement el) : base(app, el) { }

        public Recipient CurrentUser { get { return new Recipient(app, el); } }

        public MAPIFolder GetDefaultFolder(OlDefaultFolders folder)
        {
            return new Folder(app, el.Element(folder == OlDefaultFolders.olFolderCalendar ? "calendar" : "contacts"));
        }

        public Recipient CreateRecipient(string address)
        {
            return new Recipient(app, new XElement("recipient", new XAttribute("name", address)));
        }

        /// <summary>The folder of another mailbox in the file, found by the recipient's address.</summary>
        public MAPIFolder GetSharedDefaultFolder(Recipient owner, OlDefaultFolders folder)
        {
            return new NameSpace(app, owner.Mailbox()).GetDefaultFolder(folder);
        }

        public dynamic GetItemFromID(string id)
        {
            XElement item = el.Descendants("appointment").Concat(el.Descendants("contact")).FirstOrDefault(e => (string)e.Attribute("EntryID") == id);
            if (item == null)
                throw new COMException("No item has the EntryID " + id);
            return Wrap(app, item);
        }
    }

    public class Recipient : Stored
    {
        internal Recipient(Application app, XElement el) : base(app, el) { }

        public string Name { get { return Get("name"); } }

        public int Type { set { Set("type", (OlMeetingRecipientType)value); } }

        internal XElement Mailbox() { return app.root.Elements("mailbox").FirstOrDefault(m => (string)m.Attribute("address") == Name); }

        /// <summary>True when the file holds a mailbox of this address.</summary>
        public bool Resolve() { return Mailbox() != null; }
    }

    public interface MAPIFolder
    {
        string Name { get; }
        string EntryID { get; }
        Folders Folders { get; }
        PropertyAccessor PropertyAccessor { get; }
    }

    public class Folders : List<MAPIFolder> { }

    public class Folder : Stored, MAPIFolder
    {
        internal Folder(Application app, XElement el) : base(app, el) { }

        public string Name { get { return Get("name"); } }
        public string EntryID { get { return Get("EntryID"); } }

        public Folders Folders
        {
            get
            {
                Folders folders = new Folders();
                folders.AddRange(el.Elements("folder").Select(e => new Folder(app, e)));
                return folders;
            }
        }

        public Items Items { get { return new Items(el.Elements().Where(e => e.Name != "folder").Select(e => Wrap(app, e))); } }

        public PropertyAccessor PropertyAccessor { get { return new PropertyAccessor(app, el); } }
    }

    public class PropertyAccessor : Stored
    {
        internal PropertyAccessor(Application app, XElement el) : base(app, el) { }

        /// <summary>Knows the one property the callers read, the folder's hidden flag.</summary>
        public dynamic GetProperty(string schemaName)
        {
            bool? hidden = (bool?)el.Attribute("hidden");
            if (schemaName != "http://schemas.microsoft.com/mapi/proptag/0x10F4000B" || hidden == null)
                throw new COMException("The property " + schemaName + " is not set");
            return hidden.Value;
        }
    }

    public class Items : IEnumerable
    {
        readonly List<object> items;

        internal Items(IEnumerable<object> items) { this.items = items.ToList(); }

        public int Count { get { return items.Count; } }

        public bool IncludeRecurrences { get; set; }

        /// <summary>
        /// Takes the one filter form the callers write, [Start] &gt;= 'DATE' with DATE in the
        /// current culture's "g" pattern, and keeps the items that start at or after it.
        /// </summary>
        public Items Restrict(string filter)
        {
            Match m = Regex.Match(filter, @"^\[Start\] >= '(.*)'$");
            // Any other filter form, which Outlook would accept, leaves the group empty here, and
            // ParseExact then throws a FormatException.
            DateTime from = DateTime.ParseExact(m.Groups[1].Value, "g", CultureInfo.CurrentCulture);
            // IncludeRecurrences is only copied, so a recurring appointment stays one item here.
            // Outlook, with it set and the items sorted by Start, gives each occurrence.
            return new Items(items.OfType<AppointmentItem>().Where(a => a.Start >= from)) { IncludeRecurrences = IncludeRecurrences };
        }

        public IEnumerator GetEnumerator() { return items.GetEnumerator(); }
    }

    public abstract class Item : Stored
    {
        internal Item(Application app, XElement el) : base(app, el) { }

        public string EntryID { get { return Get("EntryID"); } }

        /// <summary>
        /// A new item goes into its default folder and gets its IDs; an item found in a folder is
        /// updated there. Then the file is written.
        /// </summary>
        public void Save()
        {
            if (el.Parent == null)
            {
                Set("EntryID", Application.NewId());
                if (this is AppointmentItem)
                    Set("GlobalAppointmentID", Application.NewId());
                app.root.Element(this is AppointmentItem ? "calendar" : "contacts").Add(el);
            }
            app.Save();
        }

        /// <summary>In place of the item's window: its fields, a field a line.</summary>
        public void Display(bool modal = false)
        {
            foreach (XAttribute a in el.Attributes())
                Console.WriteLine(a.Name + ": " + a.Value);
            foreach (XElement e in el.Elements())
                Console.WriteLine(e.Name + ": " + string.Join(", ", e.Attributes().Select(a => a.Name + "=" + a.Value)) + e.Value);
        }
    }

    public class AppointmentItem : Item
    {
        internal AppointmentItem(Application app, XElement el) : base(app, el) { }

        public string GlobalAppointmentID { get { return Get("GlobalAppointmentID"); } }
        public OlMeetingStatus MeetingStatus { set { Set("MeetingStatus", value); } }
        public string Subject { set { Set("Subject", value); } }
        public string Location { set { Set("Location", value); } }
        public bool ResponseRequested { set { Set("ResponseRequested", value); } }
        public string Companies { set { Set("Companies", value); } }

        /// <summary>A recurring meeting starts at its pattern's start time.</summary>
        public DateTime Start
        {
            get { return (DateTime?)el.Attribute("Start") ?? GetRecurrencePattern().StartTime; }
            set { Set("Start", value); }
        }

        public DateTime End { set { Set("End", value); } }

        /// <summary>The organizer is the owner of the mailbox that holds the meeting.</summary>
        public string Organizer
        {
            get { return el.Ancestors("mailbox").Select(m => (string)m.Attribute("address") ?? (string)m.Attribute("name")).FirstOrDefault() ?? app.Session.CurrentUser.Name; }
        }

        public dynamic RTFBody { set { el.SetElementValue("RTFBody", Encoding.ASCII.GetString((byte[])value)); } }

        public RecurrencePattern GetRecurrencePattern()
        {
            if (el.Element("recurrence") == null)
                el.Add(new XElement("recurrence"));
            return new RecurrencePattern(app, el.Element("recurrence"));
        }

        public Recipients Recipients { get { return new Recipients(app, el); } }

        public UserProperties UserProperties { get { return new UserProperties(app, el); } }
    }

    public class RecurrencePattern : Stored
    {
        internal RecurrencePattern(Application app, XElement el) : base(app, el) { }

        public DateTime StartTime { get { return (DateTime?)el.Attribute("StartTime") ?? DateTime.MinValue; } set { Set("StartTime", value); } }
        public DateTime EndTime { set { Set("EndTime", value); } }
    }

    /// <summary>An appointment's recipients, counted from 1.</summary>
    public class Recipients : Stored
    {
        internal Recipients(Application app, XElement el) : base(app, el) { }

        public int Count { get { return el.Elements("recipient").Count(); } }

        public Recipient Add(string name)
        {
            XElement recipient = new XElement("recipient", new XAttribute("name", name));
            el.Add(recipient);
            return new Recipient(app, recipient);
        }

        public void Remove(int index) { el.Elements("recipient").ElementAt(index - 1).Remove(); }
    }

    public class UserProperties : Stored
    {
        internal UserProperties(Application app, XElement el) : base(app, el) { }

        /// <summary>Null when the item has no property of that name.</summary>
        public UserProperty this[string name]
        {
            get
            {
                XElement prop = el.Elements("property").FirstOrDefault(e => (string)e.Attribute("name") == name);
                return prop == null ? null : new UserProperty(app, prop);
            }
        }

        public UserProperty Add(string name, OlUserPropertyType type, bool addToFolderFields, object displayFormat)
        {
            // addToFolderFields and displayFormat are ignored in this stub.
            XElement prop = new XElement("property", new XAttribute("name", name), new XAttribute("type", type));
            el.Add(prop);
            return new UserProperty(app, prop);
        }
    }

    public class UserProperty : Stored
    {
        internal UserProperty(Application app, XElement el) : base(app, el) { }

        /// <summary>A string, int or bool, by the property's type.</summary>
        public dynamic Value
        {
            get
            {
                string value = Get("value");
                if (value == null)
                    return null;
                switch ((OlUserPropertyType)Enum.Parse(typeof(OlUserPropertyType), Get("type")))
                {
                    case OlUserPropertyType.olInteger: return int.Parse(value);
                    case OlUserPropertyType.olYesNo: return bool.Parse(value);
                    default: return value;
                }
            }
            set { Set("value", (object)value); }
        }

        public void Delete() { el.Remove(); }
    }

    public class ContactItem : Item
    {
        internal ContactItem(Application app, XElement el) : base(app, el) { }

        public string FirstName { get { return Get("FirstName"); } }
        public string BusinessTelephoneNumber { set { Set("BusinessTelephoneNumber", value); } }
        public string Email1Address { set { Set("Email1Address", value); } }
    }

    public class Explorer : Stored
    {
        internal Explorer(Application app, XElement el) : base(app, el) { }

        public NavigationPane NavigationPane { get { return new NavigationPane(app, el); } }
    }

    public class NavigationPane : Stored
    {
        internal NavigationPane(Application app, XElement el) : base(app, el) { }

        public NavigationModules Modules { get { return new NavigationModules(app, el); } }
    }

    public class NavigationModules : Stored
    {
        internal NavigationModules(Application app, XElement el) : base(app, el) { }

        /// <summary>
        /// The type is ignored, so every call gives the contacts module, where Outlook gives the
        /// module of the type asked for.
        /// </summary>
        public _ContactsModule GetNavigationModule(OlNavigationModuleType type) { return new _ContactsModule(app, el); }
    }

    public class _ContactsModule : Stored
    {
        internal _ContactsModule(Application app, XElement el) : base(app, el) { }

        public NavigationGroups NavigationGroups { get { return new NavigationGroups(app, el); } }
    }

    /// <summary>The mailbox's contacts groups, counted from 1.</summary>
    public class NavigationGroups : Stored
    {
        internal NavigationGroups(Application app, XElement el) : base(app, el) { }

        public int Count { get { return el.Elements("group").Count(); } }

        public NavigationGroup this[int index] { get { return new NavigationGroup(app, el.Elements("group").ElementAt(index - 1)); } }
    }

    public class NavigationGroup : Stored
    {
        internal NavigationGroup(Application app, XElement el) : base(app, el) { }

        public OlGroupType GroupType { get { return (OlGroupType)Enum.Parse(typeof(OlGroupType), Get("type")); } }

        public IEnumerable<NavigationFolder> NavigationFolders { get { return el.Elements("folder").Select(e => new NavigationFolder(app, e)); } }
    }

    public class NavigationFolder : Stored
    {
        internal NavigationFolder(Application app, XElement el) : base(app, el) { }

        public string DisplayName { get { return Get("displayName"); } }

        public MAPIFolder Folder { get { return new Folder(app, el); } }
    }
}
