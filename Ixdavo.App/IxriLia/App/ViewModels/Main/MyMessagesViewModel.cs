/*
 * Loads the user's messages from the message service and exposes them for binding, along with the
 * state of a panel that shows one message as a web page. Every service call sends the stored
 * PreviousToken from app settings. GetMessages replaces the whole Messages list, and
 * DeleteMessages reloads through it after each delete. ViewMessage marks a message as read before
 * it opens the panel with that message's URL and title. CloseMessageCommand hides the panel again.
 */
using System.Threading.Tasks;
using OrderService;
using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;
using Newtonsoft.Json;
using System;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;
using System.Collections.Generic;
using System.Linq;
using IxriLia.App.Base;
using IxriLia.App.Model.Helpers;

namespace IxriLia.App.ViewModels.Main
{
    public class MyMessagesViewModel : BaseViewModel
    {
        private readonly IAppSettings _settings;
        private readonly MessagesServiceClient _messageService;

        private List<Message> _messages;
        private bool _messageVisible;
        private string _messageSource;
        private string _messageTitle;
        private bool _messageWebViewIsVisible;
        private long _viewMessageId;
        private bool _isRefreshing;

        public MyMessagesViewModel(IAppSettings settings)
        {
            _settings = settings;
            _messageService = new MessagesServiceClient();
        }

        /// <summary>
        /// IsRefreshing is lowered both after the call returns and in the catch, so the refresh
        /// indicator clears whether the call succeeds or throws. A null result leaves the current
        /// list as it was.
        /// </summary>
        public async Task GetMessages()
        {
            try
            {
                IsRefreshing = true;

                var result = await _messageService.GetMessagesAsync(_settings.PreviousToken);

                IsRefreshing = false;

                if (result == null) return;

                Messages = result.Messages;
            }
            catch (Exception)
            {
                IsRefreshing = false;
            }
        }

        /// <summary>
        /// Rather than removing the item locally, this reloads the full list from the server, so
        /// Messages matches server state. Failures of either step are reported to App Center
        /// Crashes.
        /// </summary>
        public async Task DeleteMessages(long messageId)
        {
            try
            {
                await _messageService.DeleteMessageAsync(_settings.PreviousToken, messageId);
                await GetMessages();
            }
            catch (Exception e)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
            }
        }

        /// <summary>
        /// Exceptions are swallowed here, so ViewMessage still opens the message when marking it as
        /// read fails.
        /// </summary>
        public async Task ReadMessages(long messageId)
        {
            try
            {
                await _messageService.ReadMessageAsync(_settings.PreviousToken, messageId);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The lookup only searches the list already loaded. If Messages is null or the id is not
        /// found, nothing is shown.
        /// </summary>
        public async Task ViewMessage(long messageId)
        {
            var message = Messages?.FirstOrDefault(m => m.MessageId == messageId);
            if (message != null) await ViewMessage(message);
        }

        /// <summary>
        /// The old source is cleared and the web view hidden before the awaited read call. This
        /// keeps the previous message's page from staying bound while the new one is prepared. The
        /// panel is made visible before its source and title are assigned.
        /// </summary>
        public async Task ViewMessage(Message message)
        {
            MessageSource = null;
            MessageWebViewIsVisible = false;
            await ReadMessages(message.MessageId);
            MessageVisible = true;
            MessageSource = message.Url;
            MessageTitle = message.Title;
        }

        #region Binding

        public List<Message> Messages
        {
            get => _messages;
            set => SetProperty(ref _messages, value);
        }
        
        /// <summary>
        /// This is re-evaluated when Messages changes. It is true for both a null list and an empty
        /// list.
        /// </summary>
        [DependsUpon(nameof(Messages))]
        public bool NoMessages => Messages == null || !Messages.Any();

        public bool MessageVisible
        {
            get => _messageVisible;
            set => SetProperty(ref _messageVisible, value);
        }
        
        
        public bool IsRefreshing
        {
            get => _isRefreshing;
            set => SetProperty(ref _isRefreshing, value);
        }
        
        /// <summary>
        /// ViewMessage and CloseMessageCommand only ever set this to false.
        /// </summary>
        public bool MessageWebViewIsVisible {
            get => _messageWebViewIsVisible;
            set {
                SetProperty(ref _messageWebViewIsVisible, value);
            }
        }
        /// <summary>
        /// Each read of this property builds a new Command instance.
        /// </summary>
        public ICommand RefreshCommand => new Command(async () =>
        {
            await GetMessages();
        });
        /// <summary>
        /// This resets the same panel state that ViewMessage clears before it opens a message.
        /// </summary>
        public ICommand CloseMessageCommand => new Command(() =>
        {
            MessageVisible = false;
            MessageSource = null;
            MessageWebViewIsVisible = false;
        });
        public string MessageSource
        {
            get => _messageSource;
            set => SetProperty(ref _messageSource, value);
        }

        public string MessageTitle
        {
            get => _messageTitle;
            set => SetProperty(ref _messageTitle, value);
        }


        #endregion
    }
}
