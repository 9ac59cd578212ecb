/*
 * Looks up a user's EvroTroServer attribute in Active Directory and exports the Outlook contacts
 * folder tree as JSON. The string overload of GetServerNameFromADAttribute parses JSON
 * credentials, fills a missing user or domain from the environment and hands them to the
 * LoginParam overload, which searches the domain by account name. GetOutlookFolders starts at the
 * default Contacts folder and recurses through GetChildren, skipping folders that
 * SkipSpecialFolder flags. It can also append shared people folders from the navigation pane as
 * extra top-level entries. Exceptions on both paths are rethrown to the caller.
 */
using Jayrock.Json;
using Jayrock.Json.Conversion;
using Microsoft.Win32;
using System;
using System.DirectoryServices;
using System.Linq;
using System.Text;
using System.Web.Script.Serialization;

namespace dravovio
{
    class Util
    {

        /// <summary>
        /// Shape of the JSON read by the string overload; JavaScriptSerializer fills the properties
        /// it finds and leaves absent ones null.
        /// </summary>
        public class LoginParam
        {
            public string UserName { get; set; }
            public string DomainName { get; set; }
            public string Password { get; set; }
        }

        public static string GetServerNameFromADAttribute(string strParam)
        {
            JavaScriptSerializer js = new JavaScriptSerializer();
            LoginParam myParam = js.Deserialize<LoginParam>(strParam);

            // A missing domain or user defaults to the process's identity, so "{}" looks up the
            // current Windows user in their own domain without a password.
            if (String.IsNullOrEmpty(myParam.DomainName))
                myParam.DomainName = Environment.UserDomainName;

            if (String.IsNullOrEmpty(myParam.UserName))
                myParam.UserName = Environment.UserName;
            
            return GetServerNameFromADAttribute(myParam);
        }

        /// <summary>
        /// Binds to the domain with the given credentials, or with the current identity when no
        /// password is given, then finds the account by SAMAccountName. Returns an empty string
        /// when the user or the EvroTroServer attribute is not found.
        /// </summary>
        public static string GetServerNameFromADAttribute(LoginParam param)
        {
            string szServerName = "";
            DirectoryEntry objStart = null;
            DirectorySearcher adsSearcher = null;
            DirectoryEntry dirEntry = null;

            try
            {
                // A password switches to an explicit-credential bind; without one, the process's
                // own credentials are used. Either way, Secure authentication is set just below.
                if (!String.IsNullOrEmpty(param.Password))
                    objStart = new DirectoryEntry("LDAP://" + param.DomainName, param.UserName, param.Password);
                else
                    objStart = new DirectoryEntry("LDAP://" + param.DomainName);

                objStart.AuthenticationType = AuthenticationTypes.Secure;
                //set the search filter using our current identity
                adsSearcher = new DirectorySearcher(objStart);
                // Escaping the account name keeps characters such as '*' or ')' from changing the
                // filter's structure.
                adsSearcher.Filter = "(&(objectClass=user)(SAMAccountName=" + EscapeLdapFilterValue(param.UserName) + "))";
                adsSearcher.SearchScope = SearchScope.Subtree;

                // FindOne returns at most the first match, so only one account is consulted.
                SearchResult resultSearch = adsSearcher.FindOne();

                if ((resultSearch != null) && (resultSearch.Properties.Count > 0))
                {
                    dirEntry = resultSearch.GetDirectoryEntry();

                    if (dirEntry != null && dirEntry.Properties.Contains("EvroTroServer"))
                    {
                        szServerName = dirEntry.Properties["EvroTroServer"].Value.ToString();
                    }
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                // The entries and the searcher hold the directory connection.
                if (dirEntry != null)
                    dirEntry.Dispose();
                if (adsSearcher != null)
                    adsSearcher.Dispose();
                if (objStart != null)
                    objStart.Dispose();
            }

            return szServerName;
        }

        /// <summary>
        /// Replaces each filter-special character with a backslash and its two-digit hex code; null
        /// or empty input is returned unchanged. Example: a*(b) becomes a\2a\28b\29.
        /// </summary>
        private static string EscapeLdapFilterValue(string value)
        {
            if (String.IsNullOrEmpty(value))
                return value;

            StringBuilder sb = new StringBuilder();

            foreach (char c in value)
            {
                switch (c)
                {
                    case '\\': sb.Append("\\5c"); break;
                    case '*': sb.Append("\\2a"); break;
                    case '(': sb.Append("\\28"); break;
                    case ')': sb.Append("\\29"); break;
                    case '\0': sb.Append("\\00"); break;
                    default: sb.Append(c); break;
                }
            }

            return sb.ToString();
        }

        public static string GetOutlookFolders()
        {
            JsonObject jValue = new JsonObject();
            JsonArray root_folders = new JsonArray();

            try
            {

                // Creates or attaches to Outlook itself instead of using the add-in host's
                // application object.
                Microsoft.Office.Interop.Outlook.Application app = new Microsoft.Office.Interop.Outlook.Application();
                // The tree's root is the profile's default Contacts folder; its title and EntryID
                // form the first array element.
                Microsoft.Office.Interop.Outlook.MAPIFolder root = app.Session.GetDefaultFolder(Microsoft.Office.Interop.Outlook.OlDefaultFolders.olFolderContacts);

                JsonObject rFolder = new JsonObject();
                rFolder.Add("title", root.Name);
                rFolder.Add("id", root.EntryID);

                JsonArray children = GetChildren(root.Folders);
                rFolder.Add("children", children);

                root_folders.Add(rFolder);

                // Unless RegistryData.DoNotWalkSharedFolders is set, shared people folders are
                // appended after the root as further top-level elements.
                if (!RegistryData.DoNotWalkSharedFolders)
                {
                    GetSharedOutlookFolders(app, ref root_folders);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            jValue.Add("OUTLOOKFOLDERS", root_folders);
            JsonTextWriter textWriter = new JsonTextWriter();
            // Each folder level adds both an object and a children array to the nesting, so this
            // depth limit covers about half as many folder levels.
            textWriter.MaxDepth = 100;
            JsonConvert.Export(jValue, textWriter);

            return textWriter.ToString();
        }

        /// <summary>
        /// Walks depth-first. A folder that SkipSpecialFolder flags is dropped together with its
        /// whole subtree, because its children are never visited.
        /// </summary>
        private static JsonArray GetChildren(Microsoft.Office.Interop.Outlook.Folders folders)
        {
            JsonArray children = new JsonArray();

            foreach (Microsoft.Office.Interop.Outlook.MAPIFolder child in folders)
            {
                if(!SkipSpecialFolder(child))
                { 
                    JsonObject jFolder = new JsonObject();
                    jFolder.Add("title", child.Name);
                    jFolder.Add("id", child.EntryID);

                    JsonArray subchildren = GetChildren(child.Folders);
                    jFolder.Add("children", subchildren);

                    children.Add(jFolder);
                }
            }

            return children;
        }

        /// <summary>
        /// Reads the Contacts module of the active explorer's navigation pane. Each folder in its
        /// people-folder groups is added as a top-level entry with an empty children list, so
        /// shared folders are not walked any deeper.
        /// </summary>
        private static void GetSharedOutlookFolders(Microsoft.Office.Interop.Outlook.Application outlookObj, ref JsonArray jRootFolders)
        {
            //##########################################################
            // Note: Workaround for accessing shared folders
            //       Created thanks do the active explorer and reading
            //       of the NavigationFolder collection
            //##########################################################           
            Microsoft.Office.Interop.Outlook._ContactsModule oCM = null;

            try
            {
                try
                {
                    // With no explorer window open, ActiveExplorer returns null and this line
                    // throws; the catch leaves oCM null, so no shared folders are added.
                    oCM = (Microsoft.Office.Interop.Outlook._ContactsModule)outlookObj.ActiveExplorer().NavigationPane.Modules.GetNavigationModule(Microsoft.Office.Interop.Outlook.OlNavigationModuleType.olModuleContacts);
                }
                catch (Exception)
                {
                    //ignore this exception
                }

                if (oCM != null)
                {
                    // NavigationGroups is a 1-based COM collection, hence the loop from 1 through
                    // Count inclusive.
                    for (int nCurrentNavigationGroupIndex = 1; nCurrentNavigationGroupIndex <= oCM.NavigationGroups.Count; nCurrentNavigationGroupIndex++)
                    {
                        if (oCM.NavigationGroups[nCurrentNavigationGroupIndex].GroupType == Microsoft.Office.Interop.Outlook.OlGroupType.olPeopleFoldersGroup)
                        {
                            foreach (Microsoft.Office.Interop.Outlook.NavigationFolder oNF in oCM.NavigationGroups[nCurrentNavigationGroupIndex].NavigationFolders)
                            {
                                JsonObject jFolder = new JsonObject();
                                jFolder.Add("title", oNF.DisplayName);
                                jFolder.Add("id", oNF.Folder.EntryID);

                                JsonArray subchildren = new JsonArray();
                                jFolder.Add("children", subchildren);
                                
                                jRootFolders.Add(jFolder);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Skips folders whose hidden attribute, MAPI property 0x10F4000B, reads true. A folder
        /// where the property cannot be read is kept.
        /// </summary>
        private static bool SkipSpecialFolder(Microsoft.Office.Interop.Outlook.MAPIFolder folder)
        {
            bool? returnval = false;
            try
            {
                string attributeHidden = "http://schemas.microsoft.com/mapi/proptag/0x10F4000B";

                // GetProperty's result is converted to bool? here; if the read fails, control
                // jumps to the catch before returnval changes.
                returnval = folder.PropertyAccessor.GetProperty(attributeHidden);
                return (bool)returnval;
            }
            catch (Exception)
            {
               
            }

            return (bool)returnval;
        }

    }
}
