// Small working replacement for the Jayrock.Json library, which isn't served here: only what
// Util.GetOutlookFolders calls. The JSON text is written by JavaScriptSerializer.
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Web.Script.Serialization;

namespace Jayrock.Json
{
    /// <summary>A JSON object whose members keep the order they were added in.</summary>
    public class JsonObject : OrderedDictionary { }

    public class JsonArray : List<object> { }

    public class JsonTextWriter
    {
        internal string text = "";

        /// <summary>How deep the written value may nest.</summary>
        public int MaxDepth { get; set; }

        public override string ToString() { return text; }
    }
}

namespace Jayrock.Json.Conversion
{
    public static class JsonConvert
    {
        public static void Export(object value, JsonTextWriter writer)
        {
            writer.text += new JavaScriptSerializer { RecursionLimit = writer.MaxDepth }.Serialize(value);
        }
    }
}
