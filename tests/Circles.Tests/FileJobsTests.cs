using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace Circles.Tests
{
    /// <summary>A topic's files and their comments, on two phones (K19, K20).</summary>
    public class FileJobsTests : TwoPhones
    {
        [Fact]
        public void K19_APdfOpensInViewPdfAndAnotherTypeReachesThePhonesViewerOnceStorageIsAllowed()
        {
            var (phone1, phone2) = InOneCircle();
            File.WriteAllText(Path.Combine(TopicFolder(phone1), "report.pdf"), "%PDF-1.4\n%%EOF\n");
            File.WriteAllText(Path.Combine(TopicFolder(phone1), "notes.txt"), "milk, bread");
            phone2.Do("tab Files");
            phone2.WaitFor("\"notes.txt\"");

            // A file opens once it is ready, which may be after the tap's screen.
            Open(phone2, "report.pdf");
            phone2.WaitFor("== ViewPDF");
            phone2.Do("tap Back");
            Open(phone2, "notes.txt");
            var asked = phone2.WaitFor("!! choose");
            Assert.Contains("!! choose \"Allow MobileClient.Droid WRITE_EXTERNAL_STORAGE?\"", asked);
            Assert.DoesNotContain("(phone) intent", asked);
            var uri = Regex.Match(phone2.Do("answer Allow"), @"\(phone\) intent android\.intent\.action\.VIEW content://com\.fendador\.circle\.fileprovider/(\S+) text/plain");
            Assert.Equal("milk, bread", File.ReadAllText(Path.Combine(phone2.DataFolder, uri.Groups[1].Value)));
        }

        [Fact]
        public void K19_ACancelledOrFailedLoadClosesItsProgressAndOpensNothing()
        {
            var phone = NewPhone();
            CreateTrialCircle(phone, "Family");
            // Just over the size (FileLoaderFileSize, 1,000,000 bytes) from which a load shows its progress.
            File.WriteAllBytes(Path.Combine(TopicFolder(phone), "scan.pdf"), new byte[1000001]);
            phone.Do("tab Files");
            phone.WaitFor("\"scan.pdf\"");
            // The sealed bytes come through a pipe, so the load waits until they are written.
            var sealedFile = Directory.GetFiles(Path.Combine(Path.GetDirectoryName(Path.GetDirectoryName(TopicFolder(phone))), "files")).Single();
            var sealedBytes = File.ReadAllBytes(sealedFile);
            File.Delete(sealedFile);
            Assert.Equal(0, mkfifo(sealedFile, 0x180));

            Assert.Contains("== popup FileLoadingPopupPage", phone.Do("tap scan.pdf"));
            // The page's monitor task closes the popup when it next looks at the Cancel flag, which
            // may be after the tap's screen (the phone stops waiting on a progress popup after a second).
            phone.Do("tap Cancel");
            Assert.True(SpinWait.SpinUntil(() => !phone.Screen.Contains("== popup"), 30000), phone.Screen);
            File.WriteAllBytes(sealedFile, sealedBytes);
            Thread.Sleep(1000);
            var screen = phone.Do("show");
            Assert.StartsWith("== FilesPage", screen);
            Assert.DoesNotContain("(phone)", screen);

            // Bytes that do not open: the load fails and closes its progress too.
            Assert.Contains("== popup FileLoadingPopupPage", phone.Do("tap scan.pdf"));
            File.WriteAllBytes(sealedFile, new byte[sealedBytes.Length]);
            Assert.True(SpinWait.SpinUntil(() => !phone.Screen.Contains("== popup"), 30000), phone.Screen);
        }

        [Fact]
        public void K20_ACommentOnAFileShowsOnBothPhonesAndNotInTheChat()
        {
            var (phone1, phone2) = InOneCircle();
            File.WriteAllText(Path.Combine(TopicFolder(phone1), "report.pdf"), "%PDF-1.4\n%%EOF\n");
            foreach (var phone in new[] { phone1, phone2 })
            {
                phone.Do("tab Files");
                phone.WaitFor("\"report.pdf\"");
                Assert.Contains("!! actions: [Comments]", phone.Do("longpress report.pdf"));
                Assert.Contains("\"Comments on report.pdf\"", phone.Do("tap Comments"));
            }

            phone2.Do("type message Page 2 has the totals");
            phone2.Do("enter message");
            phone2.WaitFor("\"Page 2 has the totals\"");
            phone1.WaitFor("\"Page 2 has the totals\"");

            phone1.Do("tap Back");
            phone1.Do("tab Messages");
            phone2.Do("tap Back");
            phone2.Do("tab Messages");
            phone2.Do("type message See the files");
            phone2.Do("enter message");
            Assert.DoesNotContain("Page 2 has the totals", phone1.WaitFor("\"See the files\""));
        }

        /// <summary>Taps the file until it is on this phone (a first tap fetches it; a second tap within a second is ignored).</summary>
        static string Open(CirclesPhone phone, string file)
        {
            for (var i = 0; ; i++)
            {
                Thread.Sleep(1100);
                var screen = phone.Do("tap " + file);
                if (!screen.Contains("The file hasn't replicated yet") || i == 10)
                    return screen;
            }
        }

        /// <summary>The folder of the phone's only topic (made by the engine within a second or so): a file placed there enters the topic.</summary>
        static string TopicFolder(CirclesPhone phone)
        {
            string folder = null;
            SpinWait.SpinUntil(() => (folder = Directory.GetDirectories(Path.Combine(phone.DataFolder, "circles"), "*", SearchOption.AllDirectories)
                .SingleOrDefault(d => Path.GetFileName(Path.GetDirectoryName(d)) == "topics")) != null, 5000);
            return folder;
        }

        [DllImport("libc", SetLastError = true)]
        static extern int mkfifo(string path, uint mode);
    }
}
