// The phone stand-in's start: dotnet run --project stubs/Phone -- chat --data alice --server http://127.0.0.1:5080
// (records: the Android records app, with --server http://127.0.0.1:5090; circles: the circles app, with
// --server http://127.0.0.1:5100, and --push to start it as a tapped push notification does)
using System;
using System.Linq;

namespace Phone
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string Option(string name, string fallback)
            {
                var index = Array.IndexOf(args, "--" + name);
                return index >= 0 && index + 1 < args.Length ? args[index + 1] : fallback;
            }

            var app = args.FirstOrDefault() ?? "chat";
            if (app == "records")
            {
                return AndroidPhone.Run("MobileClient.Android", Option("data", "phone"), Option("server", "http://127.0.0.1:5090"));
            }

            if (app != "chat" && app != "circles")
            {
                Console.Error.WriteLine("usage: Phone chat|records|circles --data FOLDER --server URL [--push]");
                return 2;
            }

            var phone = app == "circles"
                ? CirclesPhone.Start(Option("data", "phone"), Option("server", "http://127.0.0.1:5100"), args.Contains("--push"))
                : ChatPhone.Start(Option("data", "phone"), Option("server", "http://127.0.0.1:5080"));
            Console.WriteLine("commands: tap X | type X TEXT | enter X | pick LIST N | longpress X | tab TITLE | menu | back | answer [TEXT] | wait TEXT [SECONDS] | sleep | resume | link URL | offline | online | tap notification N | show | quit  (X#2: the second shown as X; {f0aa}: an icon character)");
            Console.Write(phone.Screen());
            while (!phone.HasQuit)
            {
                Console.Write("> ");
                var line = Console.ReadLine();
                if (line == null)
                {
                    phone.Execute("quit");
                    break;
                }

                Console.Write(phone.Execute(line));
            }

            return 0;
        }
    }
}
