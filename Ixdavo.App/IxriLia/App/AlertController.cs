/*
 * Wraps the shared Acr.UserDialogs instance to show alerts, yes/no confirmations and text prompts.
 * Each callback method awaits its Task-returning counterpart and passes the result to the caller's
 * delegate.
 */
using System;
using System.Threading.Tasks;
using Acr.UserDialogs;

namespace IxriLia.App
{
    /// <summary>
    /// Shows the app's alerts, confirmations and questions through the platform's dialogs.
    /// </summary>
    public class AlertController : IAlertController
    {
        public Task ShowMessage(string alertMessage)
        {
            return UserDialogs.Instance.AlertAsync(alertMessage);
        }

        /// <summary>
        /// Returns to the caller before the user answers. onResult runs once the prompt closes, and
        /// because the method is async void, the caller cannot await it.
        /// </summary>
        public async void AskQuestion(string question, Action<PromptResult> onResult, string title, string okText, string cancelText, string placeholder, InputType inputType)
        {
            onResult(await AskQuestionAsync(question, title, okText, cancelText, placeholder, inputType));
        }

        /// <summary>
        /// Gives onResult the result of ConfirmAsync.
        /// </summary>
        public async void Confirm(string question, Action<bool> onResult, string title, string okText = "OK", string cancelText = "Cancel")
        {
            onResult(await ConfirmAsync(question, title, okText, cancelText));
        }

        public Task<bool> ConfirmAsync(string question, string title, string okText = "OK", string cancelText = "Cancel")
        {
            return UserDialogs.Instance.ConfirmAsync(question, title, okText, cancelText);
        }

        public Task<PromptResult> AskQuestionAsync(string question, string title, string okText, string cancelText, string placeholder, InputType inputType)
        {
            return UserDialogs.Instance.PromptAsync(question, title, okText, cancelText, placeholder, inputType);
        }
    }
}
