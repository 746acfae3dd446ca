/*
 * Wraps the per-user messages endpoints: list, delete and mark-as-read. The user token forms part
 * of each URL path, and all three calls share one RestService rooted at api/Messages/. Message
 * maps its status to an icon file name for display.
 */
using System.Collections.Generic;
using System.Net.WebSockets;
using System.Threading.Tasks;
using Ixdavo.App.Data.Services;

namespace OrderService
{
    public class MessagesServiceClient
    {
        private readonly RestService _client =
            new RestService("api/Messages/");

        /// <summary>
        /// The value handed over with the path holds an empty, non-null Messages list.
        /// </summary>
        public async Task<MyMessages> GetMessagesAsync(string userToken)
        {
            return
                await _client.GetAsync("User/" + userToken + "/List",
                    new MyMessages {Messages = new List<Message>()});
        }

        public async Task DeleteMessageAsync(string userToken, long messageId)
        {
            await _client.DeleteAsync($"User/{userToken}/Message/{messageId}", new object());
        }

        public async Task ReadMessageAsync(string userToken, long messageId)
        {
            // A POST with a null body; the user token and message id in the path carry all the
            // request data.
            await _client.PostAsync($"User/{userToken}/Message/{messageId}/Read", null, new object());
        }
    }


    public class MyMessages
    {
        public List<Message> Messages { get; set; }
    }
    public class Message
    {
        public long MessageId { get; set; }
        public string Username { get; set; }
        public string Title { get; set; }
        public string Summary { get; set; }
        public string Url { get; set; }
        public MessageStatus Status { get; set; }

        /// <summary>
        /// Hidden and Sent each get their own icon. Read and any other status value return
        /// email.png, so a new MessageStatus member shows that icon until it gets its own case.
        /// </summary>
        public string IconFromStatus {
            get
            {
                switch (Status)
                {
                    case MessageStatus.Hidden:
                        return "icon_cancelled.png";
                    case MessageStatus.Sent:
                        return "email_closed.png";
                    case MessageStatus.Read:
                        return "email.png";
                    default:
                        return "email.png";
                }
            }
        }
    }
}
