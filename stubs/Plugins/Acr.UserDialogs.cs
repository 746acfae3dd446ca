// Stand-in for Acr.UserDialogs: alerts, confirmations and prompts are shown on the phone's screen
// through Ixdavo.Stubs.PhoneDevice.ShowDialog and finish when the phone answers (ok / cancel /
// answer TEXT). Loading indicators and toasts are only written to the phone's log.
using System;
using System.Threading;
using System.Threading.Tasks;
using Ixdavo.Stubs;

namespace Acr.UserDialogs
{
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
        public Action OnAction { get; set; }

        public AlertConfig SetTitle(string title) { Title = title; return this; }
        public AlertConfig SetMessage(string message) { Message = message; return this; }
        public AlertConfig SetOkText(string okText) { OkText = okText; return this; }
        public AlertConfig SetAction(Action action) { OnAction = action; return this; }
    }

    public class ConfirmConfig
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public string OkText { get; set; } = "OK";
        public string CancelText { get; set; } = "Cancel";
        public Action<bool> OnAction { get; set; }

        public ConfirmConfig SetTitle(string title) { Title = title; return this; }
        public ConfirmConfig SetMessage(string message) { Message = message; return this; }
        public ConfirmConfig SetOkText(string okText) { OkText = okText; return this; }
        public ConfirmConfig SetCancelText(string cancelText) { CancelText = cancelText; return this; }
        public ConfirmConfig SetAction(Action<bool> action) { OnAction = action; return this; }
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
        public Action<PromptResult> OnAction { get; set; }

        public PromptConfig SetTitle(string title) { Title = title; return this; }
        public PromptConfig SetMessage(string message) { Message = message; return this; }
        public PromptConfig SetOkText(string okText) { OkText = okText; return this; }
        public PromptConfig SetCancelText(string cancelText) { CancelText = cancelText; return this; }
        public PromptConfig SetPlaceholder(string placeholder) { Placeholder = placeholder; return this; }
        public PromptConfig SetText(string text) { Text = text; return this; }
        public PromptConfig SetInputMode(InputType inputType) { InputType = inputType; return this; }
        public PromptConfig SetAction(Action<PromptResult> action) { OnAction = action; return this; }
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
        public string Value => Text;
    }

    public interface IUserDialogs
    {
        IDisposable Alert(string message, string title = null, string okText = null);
        IDisposable Alert(AlertConfig config);
        Task AlertAsync(string message, string title = null, string okText = null, CancellationToken? cancelToken = null);
        Task AlertAsync(AlertConfig config, CancellationToken? cancelToken = null);

        IDisposable Confirm(ConfirmConfig config);
        Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null, CancellationToken? cancelToken = null);
        Task<bool> ConfirmAsync(ConfirmConfig config, CancellationToken? cancelToken = null);

        IDisposable Prompt(PromptConfig config);
        Task<PromptResult> PromptAsync(string message, string title = null, string okText = null, string cancelText = null,
            string placeholder = "", InputType inputType = InputType.Default, CancellationToken? cancelToken = null);
        Task<PromptResult> PromptAsync(PromptConfig config, CancellationToken? cancelToken = null);

        void ShowLoading(string title = null);
        void HideLoading();
        IDisposable Toast(string title, TimeSpan? dismissTimer = null);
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
        private sealed class Closer : IDisposable
        {
            private readonly PhoneDialog _dialog;
            public Closer(PhoneDialog dialog) { _dialog = dialog; }
            public void Dispose() => _dialog?.Answer.TrySetResult((false, null));
        }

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

        private static PhoneDialog PromptDialog(PromptConfig c) =>
            new PhoneDialog { Kind = "Prompt", Title = c.Title, Message = c.Message, OkText = c.OkText ?? "OK", CancelText = c.CancelText ?? "Cancel", Placeholder = c.Placeholder };

        public IDisposable Alert(string message, string title = null, string okText = null) =>
            Alert(new AlertConfig { Message = message, Title = title, OkText = okText ?? "OK" });

        public IDisposable Alert(AlertConfig config)
        {
            var dialog = AlertDialog(config);
            Then(Show(dialog, null), answer => config.OnAction?.Invoke());
            return new Closer(dialog);
        }

        public Task AlertAsync(string message, string title = null, string okText = null, CancellationToken? cancelToken = null) =>
            AlertAsync(new AlertConfig { Message = message, Title = title, OkText = okText ?? "OK" }, cancelToken);

        public async Task AlertAsync(AlertConfig config, CancellationToken? cancelToken = null)
        {
            await Show(AlertDialog(config), cancelToken);
            config.OnAction?.Invoke();
        }

        public IDisposable Confirm(ConfirmConfig config)
        {
            var dialog = ConfirmDialog(config);
            Then(Show(dialog, null), answer => config.OnAction?.Invoke(answer.Ok));
            return new Closer(dialog);
        }

        public Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null, CancellationToken? cancelToken = null) =>
            ConfirmAsync(new ConfirmConfig { Message = message, Title = title, OkText = okText ?? "OK", CancelText = cancelText ?? "Cancel" }, cancelToken);

        public async Task<bool> ConfirmAsync(ConfirmConfig config, CancellationToken? cancelToken = null)
        {
            var answer = await Show(ConfirmDialog(config), cancelToken);
            config.OnAction?.Invoke(answer.Ok);
            return answer.Ok;
        }

        public IDisposable Prompt(PromptConfig config)
        {
            var dialog = PromptDialog(config);
            Then(Show(dialog, null), answer => config.OnAction?.Invoke(ToResult(answer)));
            return new Closer(dialog);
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
            config.OnAction?.Invoke(result);
            return result;
        }

        public void ShowLoading(string title = null) => PhoneDevice.Report("loading: " + (title ?? ""));

        public void HideLoading() => PhoneDevice.Report("loading done");

        public IDisposable Toast(string title, TimeSpan? dismissTimer = null)
        {
            PhoneDevice.Report("toast: " + title);
            return new Closer(null);
        }

        private static PromptResult ToResult((bool Ok, string Text) answer) =>
            new PromptResult(answer.Ok, answer.Ok ? answer.Text ?? "" : "");

        // Runs the callback once the phone answers, back on the caller's context (the main thread).
        private static async void Then(Task<(bool Ok, string Text)> answer, Action<(bool Ok, string Text)> then)
        {
            try
            {
                then(await answer);
            }
            catch (Exception ex)
            {
                PhoneDevice.Report("error: " + ex);
            }
        }
    }
}
