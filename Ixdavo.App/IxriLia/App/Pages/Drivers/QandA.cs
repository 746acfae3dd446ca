/*
 * Holds one question card's text, chosen answer and visibility flags as a bindable view model.
 * Each command updates Answer and the flags first and then invokes its callback, so the owner must
 * assign all four actions before any button is used. Properties marked DependsUpon derive from
 * Answer and are declared to refresh whenever it changes.
 */
using System;
using IxriLia.App.Base;
using System.Windows.Input;
using Xamarin.Forms;

namespace IxriLia.App.Pages.Drivers
{
    /// <summary>
    /// State for one question card. The Yes and No commands store an Answer; Yes, No and Number
    /// hide the answer buttons, and Reset shows them again.
    /// </summary>
    public class QandA : BaseViewModel {
        string _question;
        string _answer;
        bool _questionIsVisible;
        bool _answerIsVisible;

        public string Question { 
            get => _question;
            set => SetProperty(ref _question, value);
        }

        public string Answer { 
            get=> _answer;
            set => SetProperty(ref _answer, value);
        }

        [DependsUpon(nameof(Answer))]
        public bool QuestionIsVisible {
            // Once an answer exists, the question stays visible whatever the stored flag says. For
            // example, after Yes, setting it to false still reads true until Reset clears Answer.
            get=> !string.IsNullOrEmpty(Answer) || _questionIsVisible;
            set => SetProperty(ref _questionIsVisible, value);
        }
        public bool AnswerIsVisible {
            get=>_answerIsVisible;
            set=> SetProperty(ref _answerIsVisible, value);
        }

        /// <summary>
        /// A write-only shortcut that sets both visibility flags to the same value.
        /// </summary>
        public bool IsVisible {
            set {
                QuestionIsVisible = value;
                AnswerIsVisible = value;
            }
        }

        [DependsUpon(nameof(Answer))]
        public string QuestionColour => string.IsNullOrEmpty(Answer) ? "FFFFFF" : "77ffffff";

        [DependsUpon(nameof(Answer))]
        public string Label => Question + " " + Answer;

        public Action ResetAction { get; set; }
        public Action YesAction { get; set; }
        public Action NoAction { get; set; }
        public Action NumberAction { get; set; }

        /// <summary>
        /// Each read of a command property builds a new Command instance.
        /// </summary>
        public ICommand Reset => new Command(() => {
            // Clearing Answer first makes QuestionIsVisible fall back to its stored flag, which is
            // then set to true.
            Answer = null;
            QuestionIsVisible = true;
            AnswerIsVisible = true;
            ResetAction();
        });

        public ICommand Yes => new Command(() => {
            Answer = "Yes";
            AnswerIsVisible = false;
            YesAction();
        });

        public ICommand No => new Command(() => {
            Answer = "No";
            AnswerIsVisible = false;
            NoAction();
        });

        /// <summary>
        /// Leaves Answer unchanged and only hides the answer buttons before NumberAction runs.
        /// </summary>
        public ICommand Number => new Command(() => {
            AnswerIsVisible = false;
            NumberAction();
        });
    }
}
