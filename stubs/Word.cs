// Stand-in for Word's object model, which is a host program that doesn't run here: only what
// SHMPVMailMessage.GetRTFBody calls. It opens an HTML page and saves its text as an RTF document;
// the pages it opens have no fields, shapes or inline shapes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace Microsoft.Office.Interop.Word
{
    public enum WdSaveFormat { wdFormatRTF }
    public enum WdFieldType { wdFieldIncludePicture }

    public class _Application
    {
        public void Quit(ref object saveChanges, ref object originalFormat, ref object routeDocument) { }
    }

    public class Application : _Application
    {
        public Application() { Documents = new Documents(this); }

        public Documents Documents { get; private set; }
        public Document ActiveDocument { get; internal set; }
    }

    public class Documents
    {
        readonly Application app;

        internal Documents(Application app) { this.app = app; }

        /// <summary>Reads the HTML file in the code page given as the 11th argument.</summary>
        public Document Open(ref object FileName, ref object ConfirmConversions, ref object ReadOnly, ref object AddToRecentFiles,
            ref object PasswordDocument, ref object PasswordTemplate, ref object Revert, ref object WritePasswordDocument,
            ref object WritePasswordTemplate, ref object Format, ref object Encoding, ref object Visible, ref object OpenAndRepair,
            ref object DocumentDirection, ref object NoEncodingDialog, ref object XMLTransform)
        {
            app.ActiveDocument = new Document(File.ReadAllText((string)FileName, System.Text.Encoding.GetEncoding((int)Encoding)));
            return app.ActiveDocument;
        }
    }

    public class _Document
    {
        internal string html;

        /// <summary>
        /// Writes the page's text as RTF: tags dropped, entities decoded, a paragraph break for
        /// each paragraph, table row and line break, a space between table cells, RTF's special
        /// characters escaped and characters past ASCII as \u escapes.
        /// </summary>
        public void SaveAs(ref object FileName, ref object FileFormat, ref object LockComments, ref object Password,
            ref object AddToRecentFiles, ref object WritePassword, ref object ReadOnlyRecommended, ref object EmbedTrueTypeFonts,
            ref object SaveNativePictureFormat, ref object SaveFormsData, ref object SaveAsAOCELetter, ref object Encoding,
            ref object InsertLineBreaks, ref object AllowSubstitutions, ref object LineEnding, ref object AddBiDiMarks)
        {
            if ((WdSaveFormat)FileFormat != WdSaveFormat.wdFormatRTF)
                throw new NotSupportedException("Only RTF is written");
            string text = Regex.Replace(html, @"\s+", " ");
            text = Regex.Replace(text, @"</td>", " ", RegexOptions.IgnoreCase);
            text = Regex.Replace(text, @"\s*(<br\s*/?>|</p>|</tr>)\s*", "\n", RegexOptions.IgnoreCase);
            text = WebUtility.HtmlDecode(Regex.Replace(text, "<[^>]*>", "")).Trim();
            StringBuilder rtf = new StringBuilder(@"{\rtf1\ansi\deff0{\fonttbl{\f0 Arial;}}\f0\fs20" + "\r\n");
            foreach (char c in text)
            {
                if (c == '\\' || c == '{' || c == '}')
                    rtf.Append('\\').Append(c);
                else if (c == '\n')
                    rtf.Append("\\par\r\n");
                else if (c > 127)
                    rtf.Append("\\u").Append((short)c).Append('?');
                else
                    rtf.Append(c);
            }
            File.WriteAllText((string)FileName, rtf.Append('}').ToString(), System.Text.Encoding.ASCII);
        }
    }

    public class Document : _Document
    {
        internal Document(string html) { this.html = html; }

        public List<Field> Fields { get; } = new List<Field>();
        public List<Shape> Shapes { get; } = new List<Shape>();
        public List<InlineShape> InlineShapes { get; } = new List<InlineShape>();
    }

    public class Field
    {
        public WdFieldType Type { get; set; }
        public LinkFormat LinkFormat { get; set; }
    }

    public class Shape
    {
        public LinkFormat LinkFormat { get; set; }
    }

    public class InlineShape
    {
        public LinkFormat LinkFormat { get; set; }
    }

    /// <summary>A link to a picture; the pages here have none, so there is nothing to break.</summary>
    public class LinkFormat
    {
        public bool SavePictureWithDocument { get; set; }

        public void BreakLink() { }
    }
}
