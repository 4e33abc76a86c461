// Stand-in for the app's web back end at the AppUrl setting, which sends the confirmation e-mail
// (asked with GET AppUrl + ConfirmationEmailPath, e.g. api/users/{id}/confirmation-email). A tiny
// HTTP listener on this machine, answering on its own thread: every GET is answered 200 and said on
// the console, and the user ids that appear as ".../users/{id}/..." are kept in
// ConfirmationEmailUserIds.
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace WebBackEnd
{
    public sealed class WebBackEndServer : IDisposable
    {
        private static readonly Regex UserIdInPath = new Regex("/users/([^/?#]+)", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

        private readonly HttpListener listener = new HttpListener();
        private readonly Thread thread;
        private readonly object gate = new object();
        private readonly List<string> userIds = new List<string>();
        private readonly List<string> paths = new List<string>();

        private WebBackEndServer(string baseUrl)
        {
            BaseUrl = baseUrl.EndsWith("/") ? baseUrl : baseUrl + "/";
            listener.Prefixes.Add(BaseUrl);
            listener.Start();
            thread = new Thread(Serve) { IsBackground = true, Name = "WebBackEnd stand-in" };
            thread.Start();
        }

        /// <summary>Starts listening at baseUrl, e.g. "http://localhost:5080/".</summary>
        public static WebBackEndServer Start(string baseUrl)
        {
            if (string.IsNullOrWhiteSpace(baseUrl))
            {
                throw new ArgumentException("A base URL is needed, e.g. http://localhost:5080/.", nameof(baseUrl));
            }

            return new WebBackEndServer(baseUrl);
        }

        public string BaseUrl { get; }

        /// <summary>The user ids for which a confirmation e-mail was asked, oldest first.</summary>
        public IReadOnlyList<string> ConfirmationEmailUserIds
        {
            get { lock (gate) { return userIds.ToArray(); } }
        }

        /// <summary>The paths of every GET answered, oldest first.</summary>
        public IReadOnlyList<string> RequestedPaths
        {
            get { lock (gate) { return paths.ToArray(); } }
        }

        public void Stop()
        {
            if (listener.IsListening)
            {
                listener.Stop();
                listener.Close();
                thread.Join(TimeSpan.FromSeconds(5));
            }
        }

        public void Dispose()
        {
            Stop();
        }

        private void Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception exception) when (exception is HttpListenerException || exception is ObjectDisposedException || exception is InvalidOperationException)
                {
                    return;
                }

                try
                {
                    Answer(context);
                }
                catch (Exception exception)
                {
                    Console.WriteLine($"[web back end] error answering {context.Request.Url}: {exception.Message}");
                }
            }
        }

        private void Answer(HttpListenerContext context)
        {
            var request = context.Request;
            var response = context.Response;
            var path = request.Url.AbsolutePath;
            string body;

            if (request.HttpMethod != "GET")
            {
                response.StatusCode = 405;
                body = "{\"error\":\"only GET is served\"}";
            }
            else
            {
                var match = UserIdInPath.Match(path);
                var userId = match.Success ? Uri.UnescapeDataString(match.Groups[1].Value) : null;
                lock (gate)
                {
                    paths.Add(path);
                    if (userId != null)
                    {
                        userIds.Add(userId);
                    }
                }

                Console.WriteLine(userId != null
                    ? $"[web back end] GET {path}: a confirmation e-mail was asked for user {userId}."
                    : $"[web back end] GET {path}");
                response.StatusCode = 200;
                body = "{\"success\":true}";
            }

            var bytes = Encoding.UTF8.GetBytes(body);
            response.ContentType = "application/json";
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
            response.Close();
        }
    }
}
