using System;
using System.IO;
using System.Web.Script.Serialization;

namespace dravovio
{
    /// <summary>
    /// The start: one call a run. The first argument names the call; the second, where the call
    /// takes one, is the path of a file holding its JSON. The result goes to standard output.
    /// </summary>
    static class Program
    {
        const string Usage = "usage: dravovio SetMeeting FILE | SetContact [FILE] | isOutlookPluginsAvailable | GetOutlookVersion"
            + " | GetOutlookFolders | GetServerNameFromADAttribute FILE | getcontactID NAME | test";

        public static int Main(string[] args)
        {
            string call = args.Length > 0 ? args[0] : "";
            string arg = args.Length > 1 ? args[1] : null;
            try
            {
                // The client puts its args here, and the invitation bodies written through Word
                // expect the folder to be there.
                Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + @"\Mitel\args\");
                switch (call)
                {
                    case "SetMeeting":
                        if (arg == null)
                            break;
                        Console.WriteLine(DortaDor.SetMeeting(SHMeeting.DeSerializeJSS(File.ReadAllText(arg))));
                        return 0;
                    case "SetContact":
                        ContactParams contact = arg == null ? null : new JavaScriptSerializer().Deserialize<ContactParams>(File.ReadAllText(arg));
                        Console.WriteLine(DortaDor.SetContact(contact));
                        return 0;
                    case "isOutlookPluginsAvailable":
                        Console.WriteLine(DortaDor.isOutlookPluginsAvailable());
                        return 0;
                    case "GetOutlookVersion":
                        Console.WriteLine(DortaDor.GetOutlookVersion());
                        return 0;
                    case "GetOutlookFolders":
                        Console.WriteLine(Util.GetOutlookFolders());
                        return 0;
                    case "GetServerNameFromADAttribute":
                        if (arg == null)
                            break;
                        Console.WriteLine(Util.GetServerNameFromADAttribute(File.ReadAllText(arg)));
                        return 0;
                    case "getcontactID":
                        if (arg == null)
                            break;
                        Console.WriteLine(DortaDor.getcontactID(arg));
                        return 0;
                    case "test":
                        SHMeeting.test();
                        return 0;
                }
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
                return 1;
            }
            Console.Error.WriteLine(Usage);
            return 2;
        }
    }
}
