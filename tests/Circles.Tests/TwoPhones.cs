using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using CircleServer;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Circles.Tests
{
    /// <summary>
    /// Tests with phones in one circle, on a circle server in this process. InOneCircle makes phone1's
    /// trial circle and has phone2 join it with a person's invite; the steps are also callable one by one.
    /// Phones made by NewPhone are quit and the server stopped after each test.
    /// </summary>
    public abstract class TwoPhones : IAsyncLifetime
    {
        readonly List<CirclesPhone> m_phones = new List<CirclesPhone>();

        protected WebApplication Server { get; private set; }

        public async Task InitializeAsync() => Server = await CirclesPhone.StartServerAsync();

        public async Task DisposeAsync()
        {
            m_phones.ForEach(p => p.Do("quit"));
            await Server.StopAsync();
            await Server.DisposeAsync();
        }

        /// <summary>A phone on a new data folder, at Welcome.</summary>
        protected CirclesPhone NewPhone()
        {
            var phone = new CirclesPhone(Server.Urls.First());
            m_phones.Add(phone);
            phone.WaitFor("== WelcomeJoinOrCreate");
            return phone;
        }

        /// <summary>Phone1 shows its new circle, and phone2, joined as Bob (bob@example.org), shows it too; both on topic General.</summary>
        protected (CirclesPhone Phone1, CirclesPhone Phone2) InOneCircle(string circle = "Family")
        {
            var phone1 = NewPhone();
            CreateTrialCircle(phone1, circle);
            var phone2 = NewPhone();
            Join(phone2, Invite(phone1, "Bob", "bob@example.org"));
            return (phone1, phone2);
        }

        /// <summary>Welcome, or My circles, then Create: a trial circle, shown on its first topic.</summary>
        protected static void CreateTrialCircle(CirclesPhone phone, string name)
        {
            phone.Do("tap Create");
            phone.Do("tap NEXT");
            phone.Do("type #CircleNameTrial " + name);
            phone.Do("tap CREATE");
            phone.WaitFor("== MessagesPageUC: General  tabs: [Messages] Files Members");
        }

        /// <summary>3-dot menu, Invite: a person's invite to the circle shown; back on the circle, returns the codes mailed.</summary>
        protected (string Invite, string Auth) Invite(CirclesPhone from, string name, string email)
        {
            from.Do("tap threedotswhite.png");
            from.Do("tap Invite");
            from.Do("type #teName " + name);
            from.Do("type #Email " + email);
            from.Do("tap Send");
            from.WaitFor("== PendingInvites");
            from.Do("back");
            return MailedCodes(email);
        }

        /// <summary>The invite and auth codes of the last invite the server mailed to that address.</summary>
        protected (string Invite, string Auth) MailedCodes(string email)
        {
            string mail = Server.Services.GetRequiredService<CircleStore>().GetSent().Last(m => m.To == email).Text;
            return (Regex.Match(mail, "Invite code: (\\S+)").Groups[1].Value, Regex.Match(mail, "Auth code: (\\S+)").Groups[1].Value);
        }

        /// <summary>Welcome, Join with the codes: the phone shows the circle once a member device has sent its key.</summary>
        protected static void Join(CirclesPhone phone, (string Invite, string Auth) codes)
        {
            phone.Do("tap Join");
            phone.Do("type #InviteCode " + codes.Invite);
            phone.Do("type #AuthCode " + codes.Auth);
            phone.Do("tap Join");
            phone.WaitFor("== MessagesPageUC: General  tabs: [Messages] Files Members");
        }

        /// <summary>3-dot menu, Profile: name, user name and e-mail saved; back on the circle.</summary>
        protected static void SaveProfile(CirclesPhone phone, string name, string userName, string email)
        {
            phone.Do("tap threedotswhite.png");
            phone.Do("tap Profile");
            phone.Do("type \"Your name\" " + name);
            phone.Do("type #userName " + userName);
            phone.Do("type E-mail#2 " + email);
            phone.Do("tap Back");
        }

        /// <summary>Menu, the circle button, Details of the circle listed first: the details' screen.</summary>
        protected static string CircleDetails(CirclesPhone phone, string circle)
        {
            phone.Do("menu");
            phone.Do("tap " + circle);
            return phone.Do("tap Details");
        }
    }
}
