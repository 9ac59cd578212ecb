using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Web.Script.Serialization;



namespace dravovio
{

	/// <summary>
	/// Property names must match the JSON keys exactly as written, since JavaScriptSerializer maps
	/// them by name. The list fields start empty, so a JSON document that omits them still gives
	/// empty lists instead of null.
	/// </summary>
	public class MeetingParams
	{
		//
		// Basic setup, input
		//
		public string subject { get; set; }
		public string location { get; set; }
		public DateTime startTime { get; set; }
		public DateTime endTime { get; set; }
		public Boolean allDayFlag { get; set; }
		public Boolean hasReminder { get; set; }
		public int reminderTime { get; set; }   // minutes
		public Boolean isRecurring { get; set; }
		public string recurrence = ""; // as needed

		public string plainTextContent { get; set; }
		/// <summary>
		/// The comment on requestResponses refers to meetingType, and nothing in this code enforces
		/// that match.
		/// </summary>
		public Boolean requestResponses { get; set; } // should match MeetingType == 2
		public MeetingAttendee organizer { get; set; }
		public List<MeetingAttendee> organizers = new List<MeetingAttendee>(); //  outlook takes on organizer, others "presenters"
		public List<MeetingAttendee> presenters = new List<MeetingAttendee>(); // outlook takes on are "Required"
		public List<MeetingAttendee> participants = new List<MeetingAttendee>(); // for optional participants, outlook takes on are "Optional"
		public List<MeetingAttendee> optionalAttendees = new List<MeetingAttendee>();
		public List<MeetingAttendee> resourceAttendees = new List<MeetingAttendee>();  // not supported


		//
		// System outputs based on MAVS inputs
		//  
		public int ucbID { get; set; }    // MyBridgeID on EX, UcbID on MOS
		public string leaderCode { get; set; }
		public string leaderCodeFormatted { get; set; }
		public string participantCode { get; set; }
		public string participantCodeFormatted { get; set; }
		public string leaderURL { get; set; }
		public string participantURL { get; set; }
		public string localDialIn { get; set; }
		public string overview { get; set; }     // description of user meeting - pass through, both MAVS and in email
		public string ewsUID { get; set; }
		public string ewsItemId { get; set; }
		public string ewsChangeKey { get; set; }
		public EditMode editMode { get; set; }

		//
		//  Templates will pull these as labels are in the template
		//

		public string hostedbyText { get; set; } // "Hosted by" -- parameterized 
		public string host { get; set; }


		public string overviewLabel { get; set; }
		public string attendeesLabel { get; set; }

		public string JoinURL { get; set; }
		public string howToJoinLabel { get; set; }
		public string howToJoinButton { get; set; }
		public string UCBIDLabel { get; set; }
		public string leaderCodeLabel { get; set; }
		public string participantCodeLabel { get; set; }
		public string localDialInLabel { get; set; }
		public string additionalCallingInfoLabel { get; set; }


		public string additionalCallingInfo { get; set; }
		public string agendaLabel { get; set; }
		public string minutesLabel { get; set; }
		public string filesLabel { get; set; }
		public string UCBpasswordLabel { get; set; }
		public string UCBpassword { get; set; }
		public Boolean isCreator { get; set; } // false if delegate is scheduling on behalf of organizer, otherwise true (at least for now)
		public Boolean isDelegate { get; set; } // true if the currently signed-in user is a delegate, otherwise false
		public Boolean isOrganizer { get; set; } // this is just the opposite of isDelegate, provided as a convenience

		public List<MeetingAgendaItem> agenda = new List<MeetingAgendaItem>();
		public List<MeetingFile> files = new List<MeetingFile>();

		public string mobileAutoDialLabel { get; set; }
		public string voipLabel { get; set; }
		public string voipNumber { get; set; }
		public string iOSDevicesLabel { get; set; }
		public string iosDevicesNumber { get; set; }
		public string otherDevicesLabel { get; set; }
		public string otherDevicesNumber { get; set; }
		public string dialInExtensionLabel { get; set; }
		public string dialInExtension { get; set; }

		public int duration { get; set; }
		public string MeetingId { get; set; }               // returned from MyBridge to use in modifying meeting
		public int meetingType { get; set; }   // marketing name for this value
		public Boolean muteOnEntry { get; set; }
		public Boolean showEveryonesNames { get; set; }
		public Boolean IMWithEveryone { get; set; }
		public Boolean automaticallyAddedToAudio { get; set; }
		public int audioFeedback { get; set; }
		public string callbackNumber { get; set; }

		public Boolean isVideoMeeting { get; set; }

		public string mpvTitleLable { get; set; }     // Title: could be used in file names and isn't always in outlook. 
		public string mpvDescriptionLable { get; set; }
		public string mpvJoinFromLabel { get; set; }
		public string mpvInviteText { get; set; }
		public string mpvAccessCodeLable { get; set; }     // ParticipantCodeLabel
		public string mpvDialInNumbersText { get; set; }
		public string mpvMoreInfoText { get; set; }
		public string mpvTollFreeText { get; set; }
		public string mpvDialInfoUrl { get; set; }

		/// <summary>
		/// setUpDailInfo reads the first two entries of this list.
		/// </summary>
		public List<PstnNumbers> mpvPstnNumbers = new List<PstnNumbers>();
		
		public Boolean useMyBridge { get; set; }
	}

	public class MeetingAttendee
	{
		public string name { get; set; }
		public string email { get; set; }
	}

	public class MeetingAgendaItem
	{
		public string name { get; set; }
		public string time { get; set; }
		public int percent { get; set; }   // share of the meeting, 0 to 100
	}

	public class MeetingFile
	{
		public string url { get; set; }
		public string filename { get; set; }
	}

	public class PstnNumbers
	{
		public string pstnNumber { get; set; }
		public string countryCode { get; set; }
	}

	/// <summary>
	/// The fields DortaDor.SetContact fills the new contact from, or the EntryID of a stored one.
	/// </summary>
	public class ContactParams
	{
		public string UniqueNativeID { get; set; }
		public string PhoneNumber { get; set; }
		public string EmailAddress { get; set; }
	}

	/// <summary>
	/// ADD comes first, so a JSON document without editMode adds a meeting.
	/// </summary>
	public enum EditMode
	{
		ADD,
		MODIFY,
		CANCEL
	}

	public class SHMeeting
	{
		/// <summary>
		/// The writer is not disposed, because disposing it would also close the stream being
		/// returned. The stream is rewound so that reading starts at the beginning. StreamWriter
		/// defaults to UTF-8 without a byte-order mark.
		/// </summary>
		public static Stream GenerateStreamFromString(string s)
		{
			var stream = new MemoryStream();
			var writer = new StreamWriter(stream);
			writer.Write(s);
			writer.Flush();
			stream.Position = 0;
			return stream;
		}



		public static MeetingParams DeSerializeJSS(string data)
		{
			// An empty string gives null instead of a deserializer error. A null string throws
			// here.
			if (data.Length == 0)
			{
				return null;
			}

			JavaScriptSerializer json_serializer = new JavaScriptSerializer();
			return json_serializer.Deserialize<MeetingParams>(data);
		}

		public static void test()
		{
			string s = System.IO.File.ReadAllText("args.txt");
		 	MeetingParams p= DeSerializeJSS(s);
			System.Console.WriteLine(p);

		}

	}   // SHMeeting


	class SHMPVMailMessage
	{

		/// <summary>
		/// The page opened and closed by these strings wraps the title, description, join and
		/// dial-in sections in that order. SHMailMessage wraps its own sections in them too.
		/// </summary>
		internal static string htmlStarting = "<!DOCTYPE html><html><head></head><body style='font-family: Arial, Helvetica, sans-serif;padding-left:10px'>";
		internal static string htmlEnding = "</body></html>";
		

		private static string setUpMeetingTitle(MeetingParams mp)
		{
			return @"<p style='font-size:18px'> [InviteText] </p><table style='width:600px;font-size:14px'><tr><td style='width:100px; color:#595959; vertical-align:top;'><span>[TitleLable]</span></td><td style='width:400px; vertical-align:top;'><b>[Subject]</b></td></tr></table><br>"
				.Replace("[InviteText]", RemoveBrackets(mp.mpvInviteText))
				.Replace("[TitleLable]", RemoveBrackets(mp.mpvTitleLable))
				.Replace("[Subject]", RemoveBrackets(mp.subject));

		}

		private static string setUpDescription(MeetingParams mp)
		{
			
			// An empty or whitespace overview drops the whole description table instead of showing
			// a label with no text.
			if(string.IsNullOrWhiteSpace(mp.overview))
			{
				return "";
			}
			
			return @"<table style='width:600px;font-size:14px'><tr><td style='width:100px; color:#595959; vertical-align:top;'><span>[DescriptionLable]</span></td><td style='width:400px; vertical-align:top;'><b>[Description]</b></td></tr></table style='width:600px'><br>"
			.Replace("[DescriptionLable]", RemoveBrackets(mp.mpvDescriptionLable))
			.Replace("[Description]", RemoveBrackets(mp.overview));

		}

		internal static string setUpJoin(MeetingParams mp)
		{
			return @"<table style='width: 600px;'><tr style='height:28px;'><td style='text-align: center; border-radius: 5px;  background-color: #09CF94;'><a href='[JoinURL]' style='font-size: 15px; color: white; font-family: Arial;'>[HowToJoinButton]</a></td></tr></table><br>"
				.Replace("[JoinURL]", LinkTarget(mp.JoinURL))
				.Replace("[HowToJoinButton]", RemoveBrackets(mp.howToJoinButton));
		}
		private static string setUpDailInfo(MeetingParams mp)
		{
			// The template below always reads index 0 and index 1, so the default numbers fill
			// what the list lacks: both when it is empty, the second when it holds one. The
			// defaults are written into the caller's MeetingParams, so a later call sees them as
			// supplied.
			if (mp.mpvPstnNumbers.Count == 0){
				mp.mpvPstnNumbers.Add(new PstnNumbers() { pstnNumber = "+1 800 555 0100", countryCode="US"});
			}
			if (mp.mpvPstnNumbers.Count == 1){
				mp.mpvPstnNumbers.Add(new PstnNumbers() { pstnNumber = "+44 (0)20 7946 0000", countryCode = "GB" });
			}
			// The first number is shown with the toll-free text and the second without it,
			// whatever their country codes are.
			return @"<p>[mpvJoinFromLabel]</p><table style='color:#595959'><tr><td><span style='color:#3366BB'>[USNumber]</span> ([USCode] [mpvTollFreeText])</td></tr><tr><td><span style='color:#3366BB'>[GBNumber]</span> ([GBCode])</td></tr><tr><td><a href='[mpvDialInfoUrl]' style='color:#3366BB'>[mpvDialInNumbersText]</a></td></tr><tr><td>[mpvParticipantCodeLabel] [ParticipantCodeFormatted]</td></tr></table><br><p>[mpvMoreInfoText] <a href='https://support.example/s/support' style='color:#3366BB'>https://support.example/s/support</a></p>"
				.Replace("[mpvJoinFromLabel]", RemoveBrackets(mp.mpvJoinFromLabel))
				.Replace("[mpvParticipantCodeLabel]", RemoveBrackets(mp.mpvAccessCodeLable))
				.Replace("[mpvDialInNumbersText]", RemoveBrackets(mp.mpvDialInNumbersText))
				.Replace("[mpvMoreInfoText]", RemoveBrackets(mp.mpvMoreInfoText))
				.Replace("[mpvTollFreeText]", RemoveBrackets(mp.mpvTollFreeText))
				.Replace("[ParticipantCodeFormatted]", RemoveBrackets(mp.participantCodeFormatted))
				.Replace("[mpvDialInfoUrl]", LinkTarget(mp.mpvDialInfoUrl))
				.Replace("[USNumber]", RemoveBrackets(mp.mpvPstnNumbers[0].pstnNumber))
				.Replace("[USCode]", RemoveBrackets(mp.mpvPstnNumbers[0].countryCode))
				.Replace("[GBNumber]", RemoveBrackets(mp.mpvPstnNumbers[1].pstnNumber))
				.Replace("[GBCode]", RemoveBrackets(mp.mpvPstnNumbers[1].countryCode));

		}




	
		/// <summary>
		/// Every value placed into the templates passes through here. Null, empty or whitespace
		/// input yields "", so missing labels leave an empty cell rather than the text "null".
		/// </summary>
		internal static string RemoveBrackets(string s)
		{
			if(string.IsNullOrWhiteSpace(s))
			{
				return "";
			}
			// Backslashes are doubled before the braces are escaped, so the backslash added before
			// each brace stays single. HTML encoding runs last and leaves the backslashes untouched.
			s = s.Replace(@"\", @"\\");
			s = s.Replace("{", "\\{");
			s = s.Replace("}", "\\}");
			return WebUtility.HtmlEncode(s);

		}

		internal static string LinkTarget(string s)
		{
			Uri uri;
			// Only absolute http or https addresses survive; anything else, including a relative
			// path or another scheme, becomes an empty href. The trimmed value is then encoded
			// like any other text.
			if (string.IsNullOrWhiteSpace(s)
				|| !Uri.TryCreate(s.Trim(), UriKind.Absolute, out uri)
				|| (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps))
			{
				return "";
			}
			return RemoveBrackets(s.Trim());
		}
		private static string SetContent(MeetingParams mp)
		{
			 // Each section returns a complete HTML fragment, so sections can be reordered or
			 // dropped independently.
			 return htmlStarting + "\n"
				+ setUpMeetingTitle(mp)
				+ setUpDescription(mp)
				+ setUpJoin(mp)
				+ setUpDailInfo(mp) 
				+ htmlEnding;

		}

		/// <summary>
		/// Builds the HTML and has Word convert it to RTF.
		/// </summary>
		public static byte[] GetRTFBody(MeetingParams mp)
		{
			return GetRTFBody(mp, SetContent(mp));
		}

		/// <summary>
		/// Has Word convert the HTML to RTF through a file on disk, and returns the RTF bytes, or
		/// SHrtf's body when Word writes nothing. Word must be installed for its Application to be
		/// created.
		/// </summary>
		internal static byte[] GetRTFBody(MeetingParams mp, string rtfContent)
		{
			string localAppDataDirPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
			// Both paths sit under a fixed folder in local app data, so concurrent calls overwrite
			// each other's files. File.WriteAllText does not create that folder.
			string filePath = localAppDataDirPath + @"\Mitel\args\meeting.html";
			string rtfPath = localAppDataDirPath + @"\Mitel\args\meetingRtf.rtf";

			// Passed to Documents.Open as its encoding argument, so the HTML file is read as
			// UTF-8.
			int encoding = 65001; // 65001 - UTF-8

			// Write the html to the local app data folder
			File.WriteAllText(filePath, rtfContent);

			// Start Word
			Microsoft.Office.Interop.Word.Application wordApp = new Microsoft.Office.Interop.Word.Application();
			object objfilePath = filePath;
			object objrtfPath = rtfPath;
			object missing = System.Reflection.Missing.Value;
			object defaultEncoding = encoding;

			//Open the source file path (not sure if the encoding argument is valid)
			wordApp.Documents.Open(ref objfilePath, ref missing,ref  missing, ref  missing, ref  missing, ref  missing, ref  missing, ref  missing, ref  missing, ref  missing,
				ref defaultEncoding, ref  missing, ref  missing, ref  missing, ref  missing, ref  missing);

			//Save the Word doc in RTF
			object saveFormat = Microsoft.Office.Interop.Word.WdSaveFormat.wdFormatRTF;
			//Handle Pictures
			foreach (Microsoft.Office.Interop.Word.Field field in wordApp.ActiveDocument.Fields)
			{
				// Linked pictures are embedded and their links broken, so the RTF does not depend
				// on external files. The same is done for shapes and inline shapes below.
				if (field.Type == Microsoft.Office.Interop.Word.WdFieldType.wdFieldIncludePicture){
					if (field.LinkFormat != null)
					{
						// use the folling flag to indicate that pictures should be saved with the document.
						field.LinkFormat.SavePictureWithDocument = true;
						//Break Link
						field.LinkFormat.BreakLink();
					}
				}
			}

			foreach (Microsoft.Office.Interop.Word.Shape shape in wordApp.ActiveDocument.Shapes)
			{
				if (shape.LinkFormat != null)
				{
					// use the folling flag to indicate that pictures should be saved with the document.
					shape.LinkFormat.SavePictureWithDocument = true;
					//Break Link
					shape.LinkFormat.BreakLink();
				}
			}
			
			foreach (Microsoft.Office.Interop.Word.InlineShape ishape in wordApp.ActiveDocument.InlineShapes)
			{
				if (ishape.LinkFormat != null)
				{
					// use the folling flag to indicate that pictures should be saved with the document.
					ishape.LinkFormat.SavePictureWithDocument = true;
					//Break Link
					ishape.LinkFormat.BreakLink();
				}
			}
			
			//Save it as RTF
			wordApp.ActiveDocument.SaveAs(
				ref objrtfPath, ref saveFormat, ref missing, ref missing, ref missing,
				ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing,
				ref missing, ref missing, ref missing);

			//Close Word app

			((Microsoft.Office.Interop.Word._Application)wordApp).Quit(ref missing, ref missing, ref missing);
			// OK RTF formatted file should be created -------------

			//Read the file
			string fileContent = null;
			// Word may still be writing or holding the RTF file after Quit, so reading is retried
			// up to 10 times, 500 ms apart (about 5 s in all). Read errors are swallowed, and an
			// empty read counts as a failure.
			for (int i = 0; i < 10; i++) // 10 * 500ms = 5s
			{
				try
				{
					System.Threading.Thread.Sleep(500); // 500 ms
					fileContent = File.ReadAllText(
						rtfPath);
					if (!string.IsNullOrWhiteSpace(fileContent))
					{
						break;
					}
				}
				catch
				{
					// ignore, repeat attempt after 500ms
				}
			}
			// If no content could be read in that time, the body comes from SHrtf instead of
			// Word's output.
			if (string.IsNullOrWhiteSpace(fileContent))
			{
				return SHrtf.GetRTFBody(mp);
			}

			// ASCII turns any character above 127 into "?", so the RTF is expected to carry
			// non-ASCII text as RTF escapes.
			return Encoding.ASCII.GetBytes(fileContent);

		} // end GetRTFBody






	}  // end class SHMPVMailMessage


	/// <summary>
	/// The invitation body of a meeting that isn't a video meeting: it holds what SHrtf's body
	/// holds, in SHrtf's order, as HTML that Word converts to RTF as SHMPVMailMessage's does.
	/// </summary>
	class SHMailMessage
	{

		private static string setUpLabel(string label)
		{
			return @"<p style='font-size:16px; color:#595959'>[Label]</p>"
				.Replace("[Label]", SHMPVMailMessage.RemoveBrackets(label));
		}

		private static string setUpLink(string url, string text)
		{
			return @"<a href='[Link]' style='color:#3366BB'>[Text]</a>"
				.Replace("[Link]", SHMPVMailMessage.LinkTarget(url))
				.Replace("[Text]", SHMPVMailMessage.RemoveBrackets(text));
		}

		private static string setUpLine(string label, string value)
		{
			return @"<tr><td>[Label] [Value]</td></tr>"
				.Replace("[Label]", SHMPVMailMessage.RemoveBrackets(label))
				.Replace("[Value]", SHMPVMailMessage.RemoveBrackets(value));
		}

		private static string setUpSubject(MeetingParams mp)
		{
			return @"<p style='font-size:24px'>[Subject]</p><p style='font-size:14px'>[Hostedby] [Host]</p><br>"
				.Replace("[Subject]", SHMPVMailMessage.RemoveBrackets(mp.subject))
				.Replace("[Hostedby]", SHMPVMailMessage.RemoveBrackets(mp.hostedbyText))
				.Replace("[Host]", SHMPVMailMessage.RemoveBrackets(mp.host));
		}

		private static string setUpOverview(MeetingParams mp)
		{
			// Without overview text the section is left out, label and all.
			if(string.IsNullOrWhiteSpace(mp.overview))
			{
				return "";
			}

			return setUpLabel(mp.overviewLabel)
				+ @"<p style='font-size:14px'>[OverviewText]</p><br>"
				.Replace("[OverviewText]", SHMPVMailMessage.RemoveBrackets(mp.overview));
		}

		private static string setUpAgenda(MeetingParams mp)
		{
			if (mp.agenda == null || mp.agenda.Count == 0)
			{
				return "";
			}

			string items = "";
			foreach (MeetingAgendaItem mai in mp.agenda)
			{
				items += @"<tr><td style='width:400px'>[ItemText]</td><td>[ItemTime] [MinutesLabel]</td></tr>"
					.Replace("[ItemText]", SHMPVMailMessage.RemoveBrackets(mai.name))
					.Replace("[ItemTime]", SHMPVMailMessage.RemoveBrackets(mai.time))
					.Replace("[MinutesLabel]", SHMPVMailMessage.RemoveBrackets(mp.minutesLabel));
			}
			return setUpLabel(mp.agendaLabel) + "<table style='width:600px;font-size:14px'>" + items + "</table><br>";
		}

		private static string setUpFiles(MeetingParams mp)
		{
			if (mp.files == null || mp.files.Count == 0)
			{
				return "";
			}

			string files = "";
			foreach (MeetingFile mf in mp.files)
			{
				files += "<tr><td>" + setUpLink(mf.url, mf.filename) + "</td></tr>";
			}
			return setUpLabel(mp.filesLabel) + "<table style='font-size:14px'>" + files + "</table><br>";
		}

		/// <summary>
		/// The label, the join button, then the dial-in lines, each label with its value.
		/// </summary>
		private static string setUpJoin(MeetingParams mp)
		{
			return setUpLabel(mp.howToJoinLabel)
				+ SHMPVMailMessage.setUpJoin(mp)
				+ "<table style='font-size:14px'>"
				+ setUpLine(mp.localDialInLabel, mp.localDialIn)
				+ setUpLine(mp.dialInExtensionLabel, mp.dialInExtension)
				+ setUpLine(mp.participantCodeLabel, mp.participantCode)
				+ "<tr><td>" + setUpLink(mp.participantURL, mp.participantURL) + "</td></tr>"
				+ setUpLine(mp.UCBpasswordLabel, mp.UCBpassword)
				+ setUpLine(mp.mobileAutoDialLabel, "")
				+ setUpLine(mp.voipLabel, mp.voipNumber)
				+ setUpLine(mp.iOSDevicesLabel, mp.iosDevicesNumber)
				+ setUpLine(mp.otherDevicesLabel, mp.otherDevicesNumber)
				+ setUpLine(mp.additionalCallingInfoLabel, mp.additionalCallingInfo)
				+ "</table><br>";
		}

		private static string SetContent(MeetingParams mp)
		{
			return SHMPVMailMessage.htmlStarting + "\n"
				+ setUpSubject(mp)
				+ setUpOverview(mp)
				+ setUpAgenda(mp)
				+ setUpFiles(mp)
				+ setUpJoin(mp)
				+ SHMPVMailMessage.htmlEnding;
		}

		/// <summary>
		/// Builds the HTML and has Word convert it to RTF, falling back to SHrtf's body.
		/// </summary>
		public static byte[] GetRTFBody(MeetingParams mp)
		{
			return SHMPVMailMessage.GetRTFBody(mp, SetContent(mp));
		}

	}  // end class SHMailMessage
} // end dravovio
