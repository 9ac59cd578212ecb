/*
 * Base of the test classes. Each instance makes its own temporary folder, points OUTLOOK_STORE at
 * a mailbox file there, and runs Program.Main in this process as a command line would. Run
 * captures standard output and standard error together and checks the exit code. SetMeeting writes
 * a default meeting a week ahead as a JSON input file, and the other helpers seed or read the
 * mailbox XML that the Outlook stub keeps. Dispose removes the registry keys tests may have
 * written, then the folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web.Script.Serialization;
using System.Xml.Linq;
using Microsoft.Win32;
using Xunit;

// The tests share Mono's registry, the args folder and OUTLOOK_STORE.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace dravovio.Tests
{
    /// <summary>
    /// Runs the start as a user would, each test with its own mailbox file; the registry keys the
    /// tests write are removed after each.
    /// </summary>
    public abstract class Harness : IDisposable
    {
        protected const string ClientKey = @"Software\EvroTro\Client\Outlook";
        protected const string AppPaths = @"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\OUTLOOK.EXE";
        protected readonly string dir = Path.Combine(Path.GetTempPath(), "dravovio-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Ten in the morning, seven days after today, in local time. Written with the "s" format
        /// it becomes yyyy-MM-ddT10:00:00.
        /// </summary>
        protected readonly DateTime start = DateTime.Today.AddDays(7).AddHours(10);

        protected Harness()
        {
            Directory.CreateDirectory(dir);
            // This variable is process-wide. The stub's Application reads it whenever one is
            // created, so every later call in this test uses this file.
            Environment.SetEnvironmentVariable("OUTLOOK_STORE", Store);
        }

        protected string Store { get { return Path.Combine(dir, "outlook.xml"); } }

        public void Dispose()
        {
            // With false, a missing key is no error, so tests that wrote no keys still dispose.
            Registry.ClassesRoot.DeleteSubKeyTree("Word.Application", false);
            Registry.CurrentUser.DeleteSubKeyTree(@"Software\EvroTro", false);
            Registry.CurrentUser.DeleteSubKeyTree(AppPaths, false);
            Directory.Delete(dir, true);
        }

        /// <summary>What the start printed, after checking its exit code.</summary>
        protected string Run(int exit, params string[] args)
        {
            TextWriter stdout = Console.Out, stderr = Console.Error;
            StringWriter printed = new StringWriter();
            Console.SetOut(printed);
            // Both streams go to one writer, so the returned text and the failure message both
            // include error output such as the usage line.
            Console.SetError(printed);
            int rc;
            try
            {
                rc = Program.Main(args);
            }
            finally
            {
                Console.SetOut(stdout);
                Console.SetError(stderr);
            }
            Assert.True(rc == exit, rc + ": " + printed);
            return printed.ToString().Trim();
        }

        /// <summary>An input file holding the value as JSON.</summary>
        protected string Input(object value)
        {
            string path = Path.Combine(dir, Guid.NewGuid().ToString("N") + ".json");
            File.WriteAllText(path, new JavaScriptSerializer().Serialize(value));
            return path;
        }

        /// <summary>SetMeeting of a meeting a week ahead, with the fields given as name, value pairs.</summary>
        protected string SetMeeting(int exit, params object[] fields)
        {
            Dictionary<string, object> mp = new Dictionary<string, object>
            {
                { "subject", "Budget review" }, { "location", "Room 4" },
                { "startTime", start.ToString("s") }, { "endTime", start.AddHours(1).ToString("s") },
                { "hostedbyText", "Hosted by" }, { "host", "Ann Smith" },
                { "participantCodeLabel", "Participant code:" }, { "participantCode", "246810" },
                { "additionalCallingInfoLabel", "More:" }, { "additionalCallingInfo", "Dial 9 first" },
                { "organizers", new[] { new { name = "Ann Smith", email = "ann@example.test" } } },
            };
            // Arguments come as name, value pairs that replace or add entries; for example,
            // SetMeeting(0, "subject", "X") changes only the subject. An odd count reads past the
            // end and throws.
            for (int i = 0; i < fields.Length; i += 2)
                mp[(string)fields[i]] = fields[i + 1];
            return Run(exit, "SetMeeting", Input(mp));
        }

        protected void Seed(string mailbox) { File.WriteAllText(Store, mailbox); }

        protected XElement Mailbox() { return XElement.Load(Store); }

        /// <summary>
        /// The stub's Save appends a new appointment to the calendar, so the last one is the latest
        /// saved.
        /// </summary>
        protected XElement Appointment() { return Mailbox().Element("calendar").Elements("appointment").Last(); }

        protected string Body() { return (string)Appointment().Element("RTFBody"); }
    }
}
