// The start of the app on this machine (`dotnet run --project host`): starts the web back end's
// stand-in at the app's AppUrl setting, runs dalvetra.App in the console host, and reads the
// user's commands from standard input, a line at a time, until quit or the end of the input.
using System;
using System.IO;
using Microsoft.Extensions.Configuration;
using WebBackEnd;

namespace dalvetra.Host
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var backEnd = StartBackEnd();
            try
            {
                var host = new ConsoleHost(Console.Out);
                Console.Out.WriteLine("dalvetra on the console. Type help for the commands.");
                host.Start(() => new dalvetra.App());
                string line;
                // Console.In is read a line at a time, so that a confirmation asked by the app
                // reads its own answer from the next line.
                while ((line = Console.In.ReadLine()) != null && host.Execute(line))
                {
                }
                return 0;
            }
            finally
            {
                backEnd?.Stop();
            }
        }

        /// <summary>The AppUrl setting, from the app's embedded appsettings.json (as App reads it).</summary>
        public static string AppUrl()
        {
            using (Stream stream = typeof(dalvetra.App).Assembly.GetManifestResourceStream("dalvetra.appsettings.json"))
            {
                return stream == null ? null : new ConfigurationBuilder().AddJsonStream(stream).Build()["AppUrl"];
            }
        }

        private static WebBackEndServer StartBackEnd()
        {
            var url = AppUrl();
            try
            {
                return WebBackEndServer.Start(url);
            }
            catch (Exception e)
            {
                Console.Out.WriteLine("(the web back end's stand-in could not start at " + url + ": " + e.Message + ")");
                return null;
            }
        }
    }
}
