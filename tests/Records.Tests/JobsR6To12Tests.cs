/*
 * Runs jobs R6-R12 on a scripted phone against the records server: list search and filters,
 * editing with dialogs, the calendar list, the scheduler, documents, the dashboard and shortcut
 * fields. Each test logs in as "demo" and usually opens a drawer entry. It then compares the
 * screen text returned by each command. Expected dates are formatted in the current culture, so
 * the tests hold under any locale.
 */
using System;
using System.Globalization;
using Xunit;

namespace Records.Tests
{
    /// <summary>
    /// Jobs R6-R12 through the records app's own fragments and dialogs on the Android stand-in.
    /// </summary>
    [Collection("Phone")]
    public class JobsR6To12Tests : IClassFixture<RecordsServerFixture>
    {
        private readonly RecordsServerFixture _server;

        public JobsR6To12Tests(RecordsServerFixture server)
        {
            _server = server;
        }

        /// <summary>
        /// Unlike the R13-R18 helper, this one does not wait for a screen after picking the drawer
        /// entry.
        /// </summary>
        private RecordsPhone Open(int view)
        {
            var phone = new RecordsPhone(_server.Url).Add("demo", "demo");
            phone.LogIn("demo");
            phone.OpenDrawer();
            phone.Do($"pick #drawer {view}");
            return phone;
        }

        /// <summary>
        /// "g" is the culture's short date plus short time, matching how the phone shows a date and
        /// time.
        /// </summary>
        private static string Date(int day, int hour, int minute) => new DateTime(2026, 12, day, hour, minute, 0).ToString("g", CultureInfo.CurrentCulture);

        [Fact]
        public void AListIsNarrowedBySearchAndFilterJumpsToASectionAndOpensARow()
        {
            var phone = Open(1);
            // Row 4 is the "Prospect" section header. Tapping its button keeps the accounts list
            // open.
            Assert.Contains("\"Prospect\"* #listheaderbtn", phone.Do("pick #listView 4"));
            Assert.StartsWith("== MainActivity: Accounts", phone.Do("tap Prospect"));

            // A search matching nothing gives an empty list. A later search replaces the text, so
            // "sea" finds Fabrikam Inc but not Contoso Ltd.
            Assert.Contains("<list 0 rows>", phone.Do("type #searchbartext zzz"));
            var found = phone.Do("type #searchbartext sea");
            Assert.Contains("\"Fabrikam Inc\" #listitemrow1", found);
            Assert.DoesNotContain("Contoso Ltd", found);
            phone.Do("tap #overflow_button");
            var customers = phone.Do("tap Customers");
            // The Customers filter narrows the list to two rows, and neither is Fabrikam.
            Assert.Contains("<list 2 rows>", customers);
            Assert.DoesNotContain("Fabrikam", customers);

            var detail = phone.Do("pick #listView 1");
            Assert.StartsWith("== MainActivity: Account", detail);
            Assert.Contains("\"Northwind Traders\" #headerTextView1", detail);
            Assert.DoesNotContain("#listView", detail);
        }

        [Fact]
        public void AnEditWithTextDateAndLookupIsSavedAndReadBack()
        {
            var phone = Open(3);
            phone.Do("pick #listView 0");
            phone.Do("tap #overflow_button");
            phone.Do("tap Edit");
            phone.Do("tap Subject");
            phone.Do("type Subject Wrong");
            // Cancel drops "Wrong", which the later DoesNotContain check confirms.
            phone.Do("tap Cancel");
            phone.Do("tap Subject");
            phone.Do("type Subject Contract signing");
            phone.Do("tap Confirm");
            phone.Do("tap Start");
            // After the date and time dialogs are confirmed, the start must read 16 December
            // 10:15, as the list and detail assertions show.
            phone.Do("type 2026-12-14 2026-12-16");
            phone.Do("type 09:00 10:15");
            phone.Do("tap Confirm");
            Assert.Contains("\"Contoso Ltd\" #listitemrow1", phone.Do("tap Account"));
            // Choosing row 1 of the lookup list makes Contoso Ltd the account, as the detail check
            // below shows.
            phone.Do("pick #list 1");
            phone.Do("tap #overflow_button");
            phone.Do("tap Confirm");

            var list = phone.Do("back");
            Assert.Contains($"\"Contract signing\" #title_textview\n    \"12 Pike Street, Seattle\" #subtitle_textview\n    \"{Date(16, 10, 15)}\"", list);
            Assert.DoesNotContain("Wrong", list);
            var detail = phone.Do("pick #listView 1");
            Assert.Contains("\"Account\" #fielddetail_caption\n    \"Contoso Ltd\"", detail);
            Assert.Contains($"\"Start\" #fielddetail_caption\n    \"{Date(16, 10, 15)}\"", detail);
        }

        [Fact]
        public void TheCalendarListShowsDatedRowsAndIsSearchedByItsHeader()
        {
            var phone = Open(3);
            var screen = phone.Do("show");

            Assert.Contains("<list 7 rows>", screen);
            Assert.Contains($"\"Contract review\" #title_textview\n    \"12 Pike Street, Seattle\" #subtitle_textview\n    \"{Date(14, 9, 0)}\" #date_textview", screen);
            Assert.Contains($"\"Product demo\" #title_textview\n    \"7 Ridge Lane, Denver\" #subtitle_textview\n    \"{Date(15, 14, 0)}\" #date_textview", screen);
            var found = phone.Do("type #searchbartext demo");
            Assert.Contains("<list 1 rows>", found);
            Assert.Contains("\"Product demo\" #title_textview", found);
        }

        [Fact]
        public void TheSchedulerShowsAWeekFiltersItAndOpensADaysRow()
        {
            var phone = Open(4);
            var firstDay = DateTimeFormatInfo.CurrentInfo.FirstDayOfWeek;
            // Steps back to the culture's first day of the week. Example: 2026-12-21 is a Monday.
            // With Sunday first, (1 - 0 + 7) % 7 = 1, so its week starts on 20 December; with
            // Monday first it starts on the 21st.
            DateTime WeekOf(DateTime day) => day.AddDays(-(((int)day.DayOfWeek - (int)firstDay + 7) % 7));
            phone.Do("tap #overflow_button");
            phone.Do("tap Week");
            // Pages forward by the number of whole weeks between today's week and the week of 21
            // December 2026.
            var week = phone.Do($"page {(WeekOf(new DateTime(2026, 12, 21)) - WeekOf(DateTime.Today)).Days / 7}");
            Assert.Contains("<calendar Week", week);
            Assert.Contains("\"Team planning\" 2026-12-21 08:30", week);
            phone.Do("tap #overflow_button");
            // With the "With an account" filter on, "Team planning" drops out of the week.
            Assert.DoesNotContain("Team planning", phone.Do("tap With an account"));

            // Picking a date lists that day's rows; 16 December has none and 15 December has
            // "Product demo".
            Assert.Contains("<list 0 rows>", phone.Do("date 2026-12-16"));
            Assert.Contains("\"Product demo\" #schedulerrow1", phone.Do("date 2026-12-15"));
            var detail = phone.Do("pick #listEvents 0");
            Assert.StartsWith("== MainActivity: Appointment", detail);
            Assert.Contains("\"Product demo\" #headerTextView1", detail);
        }

        [Fact]
        public void ADocumentIsPreviewedOpenedAndItsCopyDeleted()
        {
            var phone = Open(5);
            // A long press gives no menu until the document has been opened once. After that it
            // offers Delete, and after the delete there is no menu again.
            Assert.DoesNotContain("!! menu", phone.Do("longpress #listView 0"));
            phone.Do("pick #listView 0");
            phone.WaitFor("Offer%20Northwind.txt> #webview");
            var opened = phone.Do("tap Open");
            Assert.Contains("(phone) chooser: intent android.intent.action.VIEW file:///", opened);
            // The file is opened from a local copy under Documents/doc-1, with the space in its
            // name encoded as %20 and text/plain as its type.
            Assert.Contains("/Documents/doc-1/Offer%20Northwind.txt text/plain", opened);

            phone.Do("back");
            Assert.Contains("!! menu: [Delete]", phone.Do("longpress #listView 0"));
            phone.Do("tap Delete");
            Assert.DoesNotContain("!! menu", phone.Do("longpress #listView 0"));
        }

        [Fact]
        public void TheDashboardsTileAndChartPointOpenTheirViews()
        {
            // No drawer entry is picked, because the dashboard is the screen shown after login.
            var phone = new RecordsPhone(_server.Url).Add("demo", "demo");
            phone.LogIn("demo");
            // The dashboard's parts are shown a moment after its title.
            phone.WaitFor("2 NChartColumnSeries \"Seattle\": (2, 3350000, 1)");
            Assert.StartsWith("== MainActivity: Scheduler", phone.Do("tap Appointments"));
            phone.Do("back");
            Assert.Contains("\"Contoso Ltd\" #listitemrow1", phone.Do("tap Accounts"));
            phone.Do("back");
            // Point 0 of chart series 2 opens the account it stands for, Northwind Traders.
            var detail = phone.Do("point 2 0");
            Assert.StartsWith("== MainActivity: Account", detail);
            Assert.Contains("\"Northwind Traders\" #headerTextView1", detail);
        }

        [Fact]
        public void AShortcutFieldTapRunsItsAction()
        {
            var phone = Open(6);
            // Name has no action, so tapping it must not reach the phone.
            Assert.DoesNotContain("(phone)", phone.Do("tap Name"));
            Assert.Contains("(phone) chooser: intent android.intent.action.SENDTO mailto:info@northwind.example", phone.Do("tap E-mail"));
            Assert.Contains("(phone) intent android.intent.action.DIAL tel:+1%20206%20555%200101", phone.Do("tap Phone"));
        }
    }
}
