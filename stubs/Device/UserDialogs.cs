// Stand-in for the Acr.UserDialogs package, which is not served here: the dialogs of a phone
// without a screen. Messages go to the console; a prompt reads its answer from Console.In.
using System;
using System.Threading.Tasks;

namespace Acr.UserDialogs
{
    public enum MaskType { Black }

    public class PromptResult
    {
        public bool Ok { get; set; }
        public string Text { get; set; }
    }

    public interface IUserDialogs
    {
        void Toast(string message);
        void ShowLoading(string title, MaskType maskType);
        void HideLoading();
        Task AlertAsync(string message, string title);
        Task<PromptResult> PromptAsync(string message, string title);
    }

    public static class UserDialogs
    {
        public static IUserDialogs Instance { get; } = new ConsoleDialogs();

        class ConsoleDialogs : IUserDialogs
        {
            public void Toast(string message) => Console.WriteLine($"[toast] {message}");

            public void ShowLoading(string title, MaskType maskType) => Console.WriteLine($"[loading] {title}");

            public void HideLoading() => Console.WriteLine("[loading done]");

            /// <summary>
            /// Completes right after printing, whereas the AlertAsync of Acr.UserDialogs finishes
            /// only when the user dismisses the alert.
            /// </summary>
            public Task AlertAsync(string message, string title)
            {
                Console.WriteLine($"[alert] {title}: {message}");
                return Task.CompletedTask;
            }

            public Task<PromptResult> PromptAsync(string message, string title)
            {
                Console.WriteLine($"[prompt] {title}: {message}");
                var answer = Console.In.ReadLine();
                return Task.FromResult(new PromptResult { Ok = answer != null, Text = answer });
            }
        }
    }
}
