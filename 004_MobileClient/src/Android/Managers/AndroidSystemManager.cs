/*
 * Hands dialing, browsing, mail, map lookups and calendar events to other Android apps and
 * providers, through intents and content resolvers started from the static CurrentActivity. Each
 * intent method builds a URI from its arguments and escapes user text into it. All of them except
 * Call wrap the intent in a chooser so the user picks the handling app. Map and Directions ignore
 * the coordinate and fall back to an address search.
 */
using System;
using System.Linq;
using System.Text;
using Android.App;
using MobileClient.Core;
using MobileClient.Core.Controllers;
using Android.Content;
using Android.Database;
using Android.Net;
using Android.Provider;
using Debug = System.Diagnostics.Debug;
using Uri = Android.Net.Uri;

namespace MobileClient.Android.Managers
{
	class AndroidSystemManager : SystemManagerBase
	{
		/// <summary>
		/// Shared by every instance. It must be set before any method that starts an activity or
		/// loads a cursor, or those calls throw NullReferenceException.
		/// </summary>
		public static Activity CurrentActivity
		{
			get;
			set;
		}

		public override void Call(string display, string number)
		{
			// Call phone.
			if (String.IsNullOrEmpty(number))
				return;
			
			// ActionDial opens the dialer with the number filled in and does not place the call.
			// EscapeUriString turns a space into %20, so "12 34" becomes tel:12%2034.
			var phoneIntent = new Intent(Intent.ActionDial);
			phoneIntent.SetData(Uri.Parse(String.Format("tel:{0}", System.Uri.EscapeUriString(number))));

			CurrentActivity.StartActivity(phoneIntent);
		}

		public override void WWW(string www)
		{
			// Open web page.
			if (String.IsNullOrEmpty(www))
				return;

			var browserIntent = new Intent(Intent.ActionView);
			browserIntent.SetData(Uri.Parse(www));
			browserIntent = Intent.CreateChooser(browserIntent, null);

			CurrentActivity.StartActivity(browserIntent);
		}

		public override void SMS(string recipient, string message)
		{
		}

		public override void Mail(string subject, string body, string[] to, string[] cc, string[] bcc, AttachmentData[] attachments = null)
		{
			// Compose and send e-mail.
			var mailIntent = new Intent(Intent.ActionSendto);
			// Every recipient goes into the address, and subject, body, cc and bcc follow as its
			// fields; with no recipients the address is empty. A mailto address carries no
			// attachments.
			var fields = new StringBuilder();
			AppendMailField(fields, "subject", subject);
			AppendMailField(fields, "body", body);
			AppendMailField(fields, "cc", cc == null ? null : String.Join(",", cc));
			AppendMailField(fields, "bcc", bcc == null ? null : String.Join(",", bcc));
			// Example: recipients X and Y, subject "Hi there" and body "ok" give
			// mailto:X,Y?subject=Hi%20there&body=ok, with the empty cc and bcc left out.
			mailIntent.SetData(Uri.Parse(String.Format("mailto:{0}{1}", System.Uri.EscapeUriString(to == null ? "" : String.Join(",", to)), fields)));

			mailIntent = Intent.CreateChooser(mailIntent, null);

			CurrentActivity.StartActivity(mailIntent);
		}

		static void AppendMailField(StringBuilder fields, string name, string value)
		{
			// The first field with a value opens the query with "?" and later ones join with "&".
			// EscapeDataString also escapes "&" and "=" inside a value, so a value cannot split
			// the query.
			if (!String.IsNullOrEmpty(value))
				fields.Append(fields.Length == 0 ? "?" : "&").Append(name).Append('=').Append(System.Uri.EscapeDataString(value));
		}

		public override void Map(string address)
		{
			if (String.IsNullOrEmpty(address))
				return;

			var mapIntent = new Intent(Intent.ActionView);
			// The 0,0 centre with a q query asks the map app to search for the address instead of
			// showing a fixed point.
			mapIntent.SetData(Uri.Parse(String.Format("geo:0,0?q={0}", System.Uri.EscapeUriString(address))));
			mapIntent = Intent.CreateChooser(mapIntent, null);

			CurrentActivity.StartActivity(mapIntent);
		}

		public override void Map(MapCoordinate coordinate, string address)
		{
			Map(address);
		}

		public override void Directions(MapCoordinate coordinate, string address)
		{
			Map(address);
		}

		public override bool CreateCalendarEvent(CalendarSync calendarSync)
		{
			Uri CALENDARS_URI = CalendarContract.Calendars.ContentUri;
			string[] CALENDARS_PROJECTION = new string[] { "_id", "calendar_displayName", "account_name", "account_type" };
			// Calling LoadInBackground directly runs the query on the calling thread and returns
			// the cursor at once.
			ICursor cur = (ICursor)new CursorLoader(CurrentActivity, CALENDARS_URI, CALENDARS_PROJECTION, null, null, null).LoadInBackground();
			String calId = "";
			while (cur.MoveToNext())
			{
				// Picks the first calendar of this account type; if none matches, the device's
				// first calendar.
				if (calId == "")
					calId = cur.GetString(0);
				if (cur.GetString(3) == "com.google.android.gm.exchange")
				{
					calId = cur.GetString(0);
					break;
				}
			}

			Uri EVENT_URI = CalendarContract.Events.ContentUri;
			string[] EVENTS_PROJECTION = new string[] { "original_id", "title" };
			ICursor events = (ICursor)new CursorLoader(CurrentActivity, EVENT_URI, EVENTS_PROJECTION, String.Format("calendar_id={0}", calId), null, null).LoadInBackground();
			while (events.MoveToNext())
			{
				if (events.GetString(0) == "123546")
				{
					var name = events.GetString(0);
					var id = events.GetInt(0);
				}
			}

			// The event goes into the chosen calendar with start and end as epoch milliseconds
			// marked UTC. The original_id written here is read back from the inserted row into
			// calendarSync.OutlookID.
			ContentValues cVal = new ContentValues();
			cVal.Put("calendar_id", calId);
			cVal.Put("title", calendarSync.Subject);
			cVal.Put("description", calendarSync.Notes);
			cVal.Put("dtstart", GetDateTimeMS(calendarSync.Start));
			cVal.Put("dtend", GetDateTimeMS(calendarSync.End));
			cVal.Put("eventTimezone", "UTC");
			cVal.Put("eventEndTimezone", "UTC");
			cVal.Put("original_id", "123546");

			Uri newEvent = CurrentActivity.ContentResolver.Insert(CalendarContract.Events.ContentUri, cVal);

			var newEventCursor = CurrentActivity.ContentResolver.Query(newEvent, null, null, null, null);
			while (newEventCursor.MoveToNext())
			{
				for (int x = newEventCursor.ColumnCount; x > 0; x--)
				{
					calendarSync.OutlookID = newEventCursor.GetString(newEventCursor.GetColumnIndex("original_id"));
				}
			}

			return true;
		}

		long GetDateTimeMS(DateTime date)
		{
			// Subtraction ignores DateTimeKind, so the clock value of date is counted as UTC
			// whatever its kind; a date one day after the epoch gives 86,400,000.
			return (long)(date - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds;
		}
	}
}
