/*
 * Builds the RTF body of a meeting invitation from a MeetingParams object and returns it as ASCII
 * bytes. GetRTFBody calls SetContent, which writes the shared prolog, then the subject, overview,
 * agenda, files and join sections in that order, then the closing brace. Each section is a
 * self-contained brace group of table rows, filled from a template by replacing bracketed
 * placeholders, and each ends with the same thin spacer row. Most inserted values pass through
 * RemoveBrackets first. Colors are picked by index into the prolog's color table.
 */
using System;
using System.Collections.Generic;
using System.Text;
namespace dravovio
{
    public class SHrtf
    {
        /// <summary>
        /// Opens the document group but does not close it; rtfEnding does that after all sections.
        /// Index 0 of the color table is the empty auto entry, so the sections' \cfN and \cbpatN
        /// count from 1: 2 is (0,255,0) behind the join link, 3 is (0,0,255) for link text, 7 is
        /// white, 8 and 9 are the greys (220) and (230), and 11 to 15 are the last five entries
        /// used by the agenda bar.
        /// </summary>
        private static string rtfProlog = "{\\rtf1\\ansi\\deff0\r\n{\\fonttbl {\\f0 Helvetica Neue;}}\r\n{\\colortbl\r\n;\r\n\\red255\\green0\\blue0;\r\n\\red0\\green255\\blue0;\r\n\\red0\\green0\\blue255;\r\n\\red255\\green255\\blue0;\r\n\\red255\\green0\\blue255;\r\n\\red0\\green255\\blue255;\r\n\\red255\\green255\\blue255;\r\n\\red220\\green220\\blue220;\r\n\\red230\\green230\\blue230;\r\n\\red0\\green100\\blue0;\r\n\\red0\\green190\\blue255;\r\n\\red166\\green219\\blue72;\r\n\\red255\\green61\\blue150;\r\n\\red255\\green148\\blue0;\r\n\\red145\\green40\\blue150;\r\n}";
        private static string rtfEnding = "}";

        /// <summary>
        /// A full-width row (right edge at 9000 twips, the width every section uses) on white entry
        /// 7 with \fs2, a 1-point font, so it renders as a thin gap between sections.
        /// </summary>
        private static string rtfWhiteLine = "{\r\n\\trowd \\trgaph400 \\trcbpat7 \\fs2\r\n\\cellx9000\r\n\\pard\\intbl\r\n\\line\r\n\\cell\r\n\\row\r\n}";

        private static string UTF8toASCII(string text)
        {
            byte[] utf8bytes = System.Text.Encoding.UTF8.GetBytes(text);
            byte[] asciiBytes = System.Text.Encoding.Convert(System.Text.Encoding.UTF8, System.Text.Encoding.ASCII, utf8bytes);

            return System.Text.Encoding.ASCII.GetString(asciiBytes);
        }

        private static string SetContentOld(MeetingParams mp)
        {
            string rtfString = rtfProlog + "\n";

            rtfString = rtfString + "{\\f0\\fs60\\b " + mp.subject + "}\\line\n";
            rtfString = rtfString + "{\\f0\\fs20 Location: " + mp.location + "}\\line\n";
            rtfString = rtfString + "{\\f0\\fs20 Start: " + mp.startTime.ToString() + "}\\line\n";
            rtfString = rtfString + "{\\f0\\fs20 End:   " + mp.endTime.ToString() + "}\\line\\line\n";
            rtfString += "{\\f0\\fs30\\b Conference Info}\\line\n";
            rtfString = rtfString + "{\\f0\\fs20 Leader Code:  " + mp.leaderCode + "}\\line\n";
            rtfString = rtfString + "{\\field{\\*\\fldinst{HYPERLINK \"" + mp.leaderURL + "\"}}{\\fldrslt{\\ul\\cf3 " + mp.leaderURL + "}}} \\line\n";
            rtfString = rtfString + "{\\f0\\fs20 Participant Code:  " + mp.participantCode + "}\\line\n";
            rtfString = rtfString + "{\\field{\\*\\fldinst{HYPERLINK \"" + mp.participantURL + "\"}}{\\fldrslt{\\ul\\cf3 " + mp.participantURL + "}}} \\line\n";
            rtfString = rtfString + "{\\f0\\fs20 Local Dial in:  " + mp.localDialIn + "}\\line\n";


            return rtfEnding;

        }
        /// <summary>
        /// Escapes RTF control characters in user text. Null, empty or whitespace-only input gives
        /// an empty string, so an unset field leaves its slot blank. Backslashes must be doubled
        /// before braces are escaped: in the other order, the backslash added before each brace
        /// would itself be doubled, and RTF would read a literal backslash followed by a real group
        /// brace. Example: a\b{c} becomes a\\b\{c\}.
        /// </summary>
        private static string RemoveBrackets(string s)
        {
            if (String.IsNullOrWhiteSpace(s))
                return "";

            s = s.Replace(@"\", @"\\");
            s = s.Replace("{", @"\{");
            s = s.Replace("}", @"\}");

            return s;
        }
        /// <summary>
        /// Emits the title row on grey entry 8, with the subject at \fs40 (20 pt) and the hosted-by
        /// text and host at \fs20 in the auto color. This section is produced even when every field
        /// is empty.
        /// </summary>
        private static string SetupSubject(MeetingParams mp)
        {
            string s = "";

            s = s + "{\r\n\\trowd \\trgaph400 \\trcbpat8\r\n\\cellx9000\r\n\\pard\\intbl\r\n\\line\r\n\\fs40 [Subject] \\line\r\n\\fs20\\cf0 [Hostedby] [Host]\\line \r\n\\line\r\n\\cell\r\n\\row\r\n}";

            s = s.Replace("[Subject]", RemoveBrackets(mp.subject));
            s = s.Replace("[Hostedby]", RemoveBrackets(mp.hostedbyText));
            s = s.Replace("[Host]", RemoveBrackets(mp.host));

            s = s + rtfWhiteLine;

            return s;

        }

        /// <summary>
        /// Returns nothing for a null, empty or whitespace overview, so the whole section and its
        /// spacer row are dropped. The text sits in its own brace group so that its formatting
        /// stays local.
        /// </summary>
        private static string SetupOverview(MeetingParams mp)
        {
            if (String.IsNullOrWhiteSpace(mp.overview))
                return "";

            string s = "{\r\n\\trowd \\trgaph400 \\trcbpat9\r\n\\cellx9000\r\n\\pard\\intbl\r\n\\line\r\n\\fs25 [OverviewLabel] \r\n\\line\\line\r\n\\fs20 {[OverviewText]}\r\n\\line\r\n\\cell\r\n\\row\r\n}";

            s = s.Replace("[OverviewLabel]", RemoveBrackets(mp.overviewLabel));
            s = s.Replace("[OverviewText]", RemoveBrackets(mp.overview));

            s = s + rtfWhiteLine;
            return s;

        }

        class AgendaHelper
        {
            public string strCellSize = "\\cellx200";
            public List<string> strCellColors = new List<string>();
        }
        /// <summary>
        /// Builds three rows: a label row; a two-cell row whose left cell (up to 4000 twips, green
        /// entry 2, centered) holds the join link and whose right cell is empty; and a detail row
        /// of dial-in numbers, codes, password and device numbers. String.Replace substitutes every
        /// occurrence, so [ParticipantURL] fills both the link target and its visible text. Each
        /// placeholder ends in ']', so pairs like [LocalDialInLabel] and [LocalDialIn] cannot match
        /// each other.
        /// </summary>
        private static string SetupJoin(MeetingParams mp)
        {
            string s = "";

            s = s + "{\r\n\\trowd \\trgaph400 \\trcbpat9\r\n\\cellx9000\r\n\\pard\\intbl\r\n\\line\r\n\\fs25 [HowToJoinLabel]\r\n\\line\r\n\\cell\r\n\\row\r\n}";

            s = s + "{\r\n\\trowd \\trgaph400 \\trcbpat9\r\n\\cellx4000\\cellx9000\r\n\\pard\\intbl\\fs20\\cbpat2\\qc\r\n\\line\r\n{\\field{\\*\\fldinst{HYPERLINK \"[JoinURL]\"}}\r\n{\\fldrslt{\\ul\\cf3 [HowToJoinButton]}}}\r\n\\line\r\n\\cell\r\n\\pard\\intbl\\fs20  \\cell\r\n\\row\r\n}";

            s = s + "{\r\n\\trowd \\trgaph400 \\trcbpat9 \\fs20\r\n\\cellx9000\r\n\\pard\\intbl\r\n\\line\r\n[LocalDialInLabel] [LocalDialIn]\r\n\\line\r\n[dialInExtensionLabel] [dialInExtension]\r\n\\line\r\n[ParticipantCodeLabel] [ParticipantCode]\r\n\\line\r\n{\\field{\\*\\fldinst{HYPERLINK \"[ParticipantURL]\"}}\r\n{\\fldrslt{\\ul\\cf3 [ParticipantURL]}}}\r\n\\line\r\n[UCBpasswordLabel] [UCBpassword]\r\n\\line\r\n[mobileAutoDialLabel]\r\n\\line\r\n[voipLabel] [voipNumber]\r\n\\line\r\n[iOSDevicesLabel] [iosDevicesNumber]\r\n\\line\r\n[otherDevicesLabel] [otherDevicesNumber]\r\n\\line\r\n[AdditionalCallingInfoLabel] [AdditionalCallingInfo]\r\n\\line\r\n\r\n\\cell\r\n\\row\r\n}";

            s = s.Replace("[JoinURL]", RemoveBrackets(mp.JoinURL));
            s = s.Replace("[HowToJoinLabel]", RemoveBrackets(mp.howToJoinLabel));
            s = s.Replace("[HowToJoinButton]", RemoveBrackets(mp.howToJoinButton));

            s = s.Replace("[LocalDialInLabel]", RemoveBrackets(mp.localDialInLabel));
            s = s.Replace("[LocalDialIn]", RemoveBrackets(mp.localDialIn));

            s = s.Replace("[dialInExtensionLabel]", RemoveBrackets(mp.dialInExtensionLabel));
            s = s.Replace("[dialInExtension]", RemoveBrackets(mp.dialInExtension));

            s = s.Replace("[ParticipantCodeLabel]", RemoveBrackets(mp.participantCodeLabel));
            s = s.Replace("[ParticipantCode]", RemoveBrackets(mp.participantCode));

            s = s.Replace("[ParticipantURL]", RemoveBrackets(mp.participantURL));

            s = s.Replace("[AdditionalCallingInfoLabel]", RemoveBrackets(mp.additionalCallingInfoLabel));
            s = s.Replace("[AdditionalCallingInfo]", RemoveBrackets(mp.additionalCallingInfo));

            s = s.Replace("[UCBpasswordLabel]", RemoveBrackets(mp.UCBpasswordLabel));
            s = s.Replace("[UCBpassword]", RemoveBrackets(mp.UCBpassword));

            s = s.Replace("[mobileAutoDialLabel]", RemoveBrackets(mp.mobileAutoDialLabel));

            s = s.Replace("[voipLabel]", RemoveBrackets(mp.voipLabel));
            s = s.Replace("[voipNumber]", RemoveBrackets(mp.voipNumber));

            s = s.Replace("[iOSDevicesLabel]", RemoveBrackets(mp.iOSDevicesLabel));
            s = s.Replace("[iosDevicesNumber]", RemoveBrackets(mp.iosDevicesNumber));

            s = s.Replace("[otherDevicesLabel]", RemoveBrackets(mp.otherDevicesLabel));
            s = s.Replace("[otherDevicesNumber]", RemoveBrackets(mp.otherDevicesNumber));


            s = s + rtfWhiteLine;

            return s;
        }
        /// <summary>
        /// Renders a heading, then three rows that share one \cellx list (a colored bar, item names
        /// and item times), then a blank row. Because the boundaries are shared, column N lines up
        /// across the three rows, and each row has a leading and a trailing spacer cell. Returns an
        /// empty string for a null or empty agenda.
        /// </summary>
        private static string SetAgenda(MeetingParams mp)
        {
            if (mp.agenda == null || mp.agenda.Count == 0)
                return "";

            string s = "{\r\n\\trowd \\trgaph400 \\trcbpat9\r\n\\cellx9000\r\n\\pard\\intbl\r\n\\line\r\n\\fs25 [Agenda]\r\n\\line\r\n\\cell\r\n\\row\r\n}";
            s += "{\r\n\\trowd \\trgaph0 \\trcbpat9\r\n[CellSizes]\r\n\\pard\\intbl\\fs10\\cbpat9 \\cell\r\n[CellColors]\r\n\\pard\\intbl\\fs10\\cbpat9 \\cell\r\n\\row\r\n}";
            s += "{\r\n\\trowd \\trgaph0 \\trcbpat9\r\n[CellSizes]\r\n\\pard\\intbl\\fs15  \\cell\r\n[AgendaItems]\r\n\\pard\\intbl\\fs15  \\cell\r\n\\row\r\n}";
            s += "{\r\n\\trowd \\trgaph0 \\trcbpat9\r\n[CellSizes]\r\n\\pard\\intbl\\fs15  \\cell\r\n[AgendaTimes]\r\n\\pard\\intbl\\fs15  \\cell\r\n\\row\r\n}";
            s += "{\r\n\\trowd \\trgaph400 \\trcbpat9\r\n\\cellx9000\r\n\\pard\\intbl\r\n\\line\r\n\\cell\r\n\\row\r\n}";

            const int MINCELLSIZE = 200;

            string strCellSize = "\\cellx" + MINCELLSIZE;
            string strItems = "";
            string strTimes = "";
            string strColors = "";
            int cellMarker = MINCELLSIZE;
            int colorIndex = 0;

            foreach (MeetingAgendaItem mai in mp.agenda)
            {
                // Each item gets its percentage of the 8600 twips between the two 200-twip
                // spacers; the double cast avoids integer division and the int cast truncates.
                // Example: 25 and 75 give 2150 and 6450, so the boundaries are 200, 2350, 8800 and
                // then 9000. Three items of 33 give 2838 each and end at 8714, so truncation or a
                // total under 100 widens the right spacer.
                int cellSize = (int)(((double)mai.percent / 100) * (9000 - MINCELLSIZE - MINCELLSIZE));
                cellMarker = cellMarker + cellSize;
                strCellSize = strCellSize + "\\cellx" + cellMarker.ToString();

                // Item names, times and the minutes label are escaped like the other sections.
                string strItem = "\\pard\\intbl\\fs15 {[ItemText]} \\cell \n";
                strItem = strItem.Replace("[ItemText]", RemoveBrackets(mai.name));
                strItems = strItems + strItem;

                string strTime = "\\pard\\intbl\\fs15 {[ItemTime] [MinutesLabel]} \\cell \n";
                strTime = strTime.Replace("[ItemTime]", RemoveBrackets(mai.time));
                strTime = strTime.Replace("[MinutesLabel]", RemoveBrackets(mp.minutesLabel));
                strTimes = strTimes + strTime;

                string strColor = "\\pard\\intbl\\fs10\\cbpat[ColorNum] \\cell \n";
                // Bar colors cycle through table entries 11 to 15: the first item gets 11, the
                // fifth gets 15 and the sixth gets 11 again.
                int colorNum = 11 + (colorIndex++ % 5);
                strColor = strColor.Replace("[ColorNum]", colorNum.ToString());
                strColors = strColors + strColor;
            }

            // Closes the right spacer at the same 9000-twip edge the other sections use.
            strCellSize = strCellSize + "\\cellx9000";

            s = s.Replace("[Agenda]", mp.agendaLabel);
            s = s.Replace("[CellSizes]", strCellSize);
            s = s.Replace("[AgendaItems]", strItems);
            s = s.Replace("[AgendaTimes]", strTimes);
            s = s.Replace("[CellColors]", strColors);

            s = s + rtfWhiteLine;
            return s;

        }

        /// <summary>
        /// Lists each file as a hyperlink, one per line. Returns an empty string when there are no
        /// files. URLs and names are escaped, and a quote in a URL is percent-encoded so it cannot
        /// end the link.
        /// </summary>
        private static string SetFiles(MeetingParams mp)
        {
            if (mp.files == null || mp.files.Count == 0)
                return "";

            string s = "{\r\n\\trowd \\trgaph400 \\trcbpat9\r\n\\cellx9000\r\n\\pard\\intbl\r\n\\line\r\n\\fs25 [FilesLabel] \r\n\\line\r\n\\cell\r\n\\row\r\n}";
            // Every file link goes into this single cell, each followed by a \line break.
            s += "{\r\n\\trowd \\trgaph400 \\trcbpat9\r\n\\cellx9000\r\n\\pard\\intbl\r\n[FILES]\r\n\\cell\r\n\\row\r\n}";

            string filenames = "";

            foreach (MeetingFile mf in mp.files)
            {
                string filename = "{\\field{\\*\\fldinst{HYPERLINK \"[FileLink]\"}}\r\n{\\fldrslt{\\ul\\cf3 [FileName]}}}\r\n\\line";
                filename = filename.Replace("[FileLink]", RemoveBrackets(mf.url).Replace("\"", "%22"));
                filename = filename.Replace("[FileName]", RemoveBrackets(mf.filename));
                filenames += filename;
            }

            s = s.Replace("[FilesLabel]", mp.filesLabel);
            s = s.Replace("[FILES]", filenames);

            s = s + rtfWhiteLine;

            return s;
        }


        /// <summary>
        /// A section that returns an empty string simply disappears. The subject and join sections
        /// are always present, while overview, agenda and files appear only when they have content.
        /// Every section is a balanced brace group, so sections can be concatenated between the
        /// prolog and rtfEnding.
        /// </summary>
        private static string SetContent(MeetingParams mp)
        {
            string s = rtfProlog + "\n";

            s += SetupSubject(mp);
            s += SetupOverview(mp);
            s += SetAgenda(mp);
            s += SetFiles(mp);
            s += SetupJoin(mp);
            s += rtfEnding;

            return s;
        }
        public static byte[] GetRTFBody(MeetingParams mp)
        {
            string s = SetContent(mp);
            // Encoding.ASCII turns every character above 127 into '?', so non-ASCII names and
            // labels arrive as question marks.
            return System.Text.Encoding.ASCII.GetBytes(s);
        }
    }
}
