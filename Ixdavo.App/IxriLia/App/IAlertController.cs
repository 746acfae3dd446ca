/*
 * Contract for user dialogs built on Acr.UserDialogs: messages, confirmations and text prompts.
 * Confirm and AskQuestion report the answer through callbacks, while their Async forms return it
 * as a task.
 */
using Acr.UserDialogs;
using System;
using System.Threading.Tasks;

namespace IxriLia.App
{
    public interface IAlertController
    {
        Task ShowMessage(string alertMessage);
        void AskQuestion(string question, Action<PromptResult> onResult, string title, string okText, string cancelText, string placeholder, InputType inputType);
        /// <summary>
        /// When omitted, the button labels default to OK and Cancel.
        /// </summary>
        void Confirm(string question, Action<bool> onResult, string title, string okText = "OK", string cancelText = "Cancel");
        Task<bool> ConfirmAsync(string question, string title, string okText = "OK", string cancelText = "Cancel");
        Task<PromptResult> AskQuestionAsync(string question, string title, string okText, string cancelText, string placeholder, InputType inputType);
    }
}
