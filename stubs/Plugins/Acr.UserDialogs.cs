// Stand-in for Acr.UserDialogs: alerts, confirmations and prompts are shown on the phone's screen
// through Ixdavo.Stubs.PhoneDevice.ShowDialog and finish when the phone answers (ok / cancel /
// answer TEXT).
using System.Threading;
using System.Threading.Tasks;
using Ixdavo.Stubs;

namespace Acr.UserDialogs
{
    /// <summary>
    /// Each dialog call builds a PhoneDialog, makes any cancellation token answer it as cancelled,
    /// and waits on PhoneDevice.ShowDialog. A confirm returns the Ok flag, and a prompt returns its
    /// text only when Ok is true.
    /// </summary>
    public enum InputType
    {
        Default,
        Email,
        Name,
        Number,
        DecimalNumber,
        Password,
        NumericPassword,
        Phone,
        Url
    }

    public class AlertConfig
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public string OkText { get; set; } = "OK";
    }

    public class ConfirmConfig
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public string OkText { get; set; } = "OK";
        public string CancelText { get; set; } = "Cancel";
    }

    public class PromptConfig
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public string OkText { get; set; } = "OK";
        public string CancelText { get; set; } = "Cancel";
        public string Placeholder { get; set; }
        public string Text { get; set; }
        public InputType InputType { get; set; } = InputType.Default;
    }

    public class PromptResult
    {
        public PromptResult(bool ok, string text)
        {
            Ok = ok;
            Text = text;
        }

        /// <summary>True when the user pressed OK, false when cancelled.</summary>
        public bool Ok { get; }
        public string Text { get; }
    }

    public interface IUserDialogs
    {
        Task AlertAsync(string message, string title = null, string okText = null, CancellationToken? cancelToken = null);
        Task AlertAsync(AlertConfig config, CancellationToken? cancelToken = null);

        Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null, CancellationToken? cancelToken = null);
        Task<bool> ConfirmAsync(ConfirmConfig config, CancellationToken? cancelToken = null);

        Task<PromptResult> PromptAsync(string message, string title = null, string okText = null, string cancelText = null,
            string placeholder = "", InputType inputType = InputType.Default, CancellationToken? cancelToken = null);
        Task<PromptResult> PromptAsync(PromptConfig config, CancellationToken? cancelToken = null);
    }

    public static class UserDialogs
    {
        public static IUserDialogs Instance { get; set; } = new PhoneUserDialogs();

        /// <summary>The Android head hands over its activity; the phone needs nothing from it.</summary>
        public static void Init(object activity)
        {
        }
    }

    /// <summary>The dialogs on the phone's screen.</summary>
    public class PhoneUserDialogs : IUserDialogs
    {
        private static Task<(bool Ok, string Text)> Show(PhoneDialog dialog, CancellationToken? cancelToken)
        {
            if (cancelToken.HasValue)
                cancelToken.Value.Register(() => dialog.Answer.TrySetResult((false, null)));
            return PhoneDevice.ShowDialog(dialog);
        }

        private static PhoneDialog AlertDialog(AlertConfig c) =>
            new PhoneDialog { Kind = "Alert", Title = c.Title, Message = c.Message, OkText = c.OkText ?? "OK" };

        private static PhoneDialog ConfirmDialog(ConfirmConfig c) =>
            new PhoneDialog { Kind = "Confirm", Title = c.Title, Message = c.Message, OkText = c.OkText ?? "OK", CancelText = c.CancelText ?? "Cancel" };

        /// <summary>
        /// The prompt's InputType and starting Text are not passed to the phone. The field shows no
        /// preset text and no particular keyboard, unlike Acr.UserDialogs, which fills the field
        /// with Text and picks the keyboard from InputType.
        /// </summary>
        private static PhoneDialog PromptDialog(PromptConfig c) =>
            new PhoneDialog { Kind = "Prompt", Title = c.Title, Message = c.Message, OkText = c.OkText ?? "OK", CancelText = c.CancelText ?? "Cancel", Placeholder = c.Placeholder };

        public Task AlertAsync(string message, string title = null, string okText = null, CancellationToken? cancelToken = null) =>
            AlertAsync(new AlertConfig { Message = message, Title = title, OkText = okText ?? "OK" }, cancelToken);

        public async Task AlertAsync(AlertConfig config, CancellationToken? cancelToken = null)
        {
            await Show(AlertDialog(config), cancelToken);
        }

        public Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null, CancellationToken? cancelToken = null) =>
            ConfirmAsync(new ConfirmConfig { Message = message, Title = title, OkText = okText ?? "OK", CancelText = cancelText ?? "Cancel" }, cancelToken);

        public async Task<bool> ConfirmAsync(ConfirmConfig config, CancellationToken? cancelToken = null)
        {
            var answer = await Show(ConfirmDialog(config), cancelToken);
            return answer.Ok;
        }

        public Task<PromptResult> PromptAsync(string message, string title = null, string okText = null, string cancelText = null,
            string placeholder = "", InputType inputType = InputType.Default, CancellationToken? cancelToken = null) =>
            PromptAsync(new PromptConfig
            {
                Message = message, Title = title, OkText = okText ?? "OK", CancelText = cancelText ?? "Cancel",
                Placeholder = placeholder, InputType = inputType
            }, cancelToken);

        public async Task<PromptResult> PromptAsync(PromptConfig config, CancellationToken? cancelToken = null)
        {
            var result = ToResult(await Show(PromptDialog(config), cancelToken));
            return result;
        }

        private static PromptResult ToResult((bool Ok, string Text) answer) =>
            new PromptResult(answer.Ok, answer.Ok ? answer.Text ?? "" : "");
    }
}
