using System;
using System.IO;
using System.Linq;
using Acr.UserDialogs;
using dalvetra.Host;
using WebBackEnd;
using Xamarin.Essentials;

namespace dalvetra.Tests.App
{
    /// <summary>
    /// The real app in the console host on fresh data and device folders, driven by the host's
    /// own commands as a member types them. What the app prints (alerts, the back end's notes)
    /// is gathered in Output.
    /// </summary>
    public sealed class AppSession : IDisposable
    {
        private static WebBackEndServer backEnd;
        private readonly StringWriter output = new StringWriter();
        private readonly TextWriter consoleOut = Console.Out;
        private readonly TextReader consoleIn = Console.In;

        public AppSession(string realmDataDir = null)
        {
            backEnd ??= WebBackEndServer.Start(Program.AppUrl());
            RealmDataDir = realmDataDir ?? NewFolder();
            Environment.SetEnvironmentVariable("REALM_DATA_DIR", RealmDataDir);
            Environment.SetEnvironmentVariable("DEVICE_DATA_DIR", DeviceDataDir);
            Environment.SetEnvironmentVariable("DEVICE_LOCATION", null);
            Connectivity.NetworkAccess = NetworkAccess.Internet;
            UserDialogs.Instance = new ConsoleUserDialogs();
            Console.SetOut(output);
            Host = new ConsoleHost(output);
        }

        /// <summary>One device for all the sessions of a test, as the stored credentials are.</summary>
        public static string DeviceDataDir { get; set; } = NewFolder();

        public static WebBackEndServer BackEnd => backEnd;

        public string RealmDataDir { get; }

        public ConsoleHost Host { get; }

        public string Output => output.ToString();

        public string Screen => Host.Screen;

        /// <summary>Starts the app as on a phone: the process starts with nobody logged in.</summary>
        public AppSession Start()
        {
            dalvetra.App.IsLoggedIn = false;
            dalvetra.App.CurrentUser = null;
            dalvetra.App.Location = null;
            Host.Start(() => new dalvetra.App());
            return this;
        }

        /// <summary>Runs commands; answers are the lines that a confirmation or a photo asks for.</summary>
        public string Do(string command, params string[] answers)
        {
            Console.SetIn(new StringReader(string.Join("\n", answers)));
            output.GetStringBuilder().Clear();
            Host.Execute(command);
            return Output;
        }

        public string Alert => Output.Split('\n').LastOrDefault(l => l.StartsWith("ALERT: "))?.Substring(7).Trim();

        public AppSession SignUp(string name, string email, string password = "Secret1")
        {
            Do("tap \"No account yet\"");
            Do($"type \"Display name\" {name}");
            Do($"type \"E-mail\" {email}");
            Do($"type \"Password\" {password}");
            Do($"type \"Repeat password\" {password}");
            Do("tap \"I agree\"");
            Do("tap \"Sign up\"");
            return this;
        }

        public AppSession LogIn(string email, string password = "Secret1")
        {
            Do($"type \"E-mail\" {email}");
            Do($"type \"Password\" {password}");
            Do("tap \"Log in\"");
            return this;
        }

        public static string NewFolder()
        {
            return Directory.CreateTempSubdirectory("dalvetra-tests-").FullName;
        }

        public void Dispose()
        {
            Host.Execute("quit");
            Console.SetOut(consoleOut);
            Console.SetIn(consoleIn);
        }
    }
}
