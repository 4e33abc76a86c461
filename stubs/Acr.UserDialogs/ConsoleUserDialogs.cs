// Stand-in for the phone's dialogs behind Acr.UserDialogs (package Acr.UserDialogs), on the console.
// An alert is printed. A confirmation is printed with "(y/n)" and answered by the next line read
// from Console.In, at the moment it is asked: "y" or "yes" is OK, anything else, or the end of
// the input, is Cancel. The loading indicator is only counted, so it prints nothing.
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Acr.UserDialogs
{
    public class ConsoleUserDialogs : IUserDialogs
    {
        private int loadingCount;

        /// <summary>True between ShowLoading and the HideLoading that matches it.</summary>
        public bool IsLoading
        {
            get { return loadingCount > 0; }
        }

        public void Alert(string message, string title = null, string okText = null)
        {
            var line = string.IsNullOrEmpty(title) ? message : title + " - " + message;
            Console.Out.WriteLine("ALERT: " + line);
        }

        public void ShowLoading(string title = null, MaskType? maskType = null)
        {
            loadingCount++;
        }

        public void HideLoading()
        {
            // HideLoading without ShowLoading is harmless, as on the phone.
            if (loadingCount > 0)
            {
                loadingCount--;
            }
        }

        public Task<bool> ConfirmAsync(string message, string title = null, string okText = null,
            string cancelText = null, CancellationToken? cancelToken = null)
        {
            if (cancelToken.HasValue && cancelToken.Value.IsCancellationRequested)
            {
                return Task.FromCanceled<bool>(cancelToken.Value);
            }

            var question = string.IsNullOrEmpty(title) ? message : title + " - " + message;
            Console.Out.WriteLine("CONFIRM: " + question + " (y/n)");
            Console.Out.Flush();

            var answer = Console.In.ReadLine();
            if (answer == null)
            {
                return Task.FromResult(false);
            }

            answer = answer.Trim().ToLowerInvariant();
            return Task.FromResult(answer == "y" || answer == "yes");
        }
    }
}
