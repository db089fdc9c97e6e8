/*
 * Fetches the player's mail from /v1/mail, either all of it or filtered by state.
 */
using System;
using Teldetor.API;

namespace Elrolix
{
    using API;
    using API.Mail;

    public class Mail
    {
        public static void GetMails(Action<MailsResponseData> doneCallback)
        {
            ElrolixApi.CreateDefaultGetRequest($"/v1/mail", doneCallback);
        }
    
        public static void GetMails(Teldetor.API.Mail.MailState state, Action<MailsResponseData> doneCallback)
        {
            // The state is sent as its integer value, for example 2 gives "?state=2".
            ElrolixApi.CreateDefaultGetRequest($"/v1/mail?state={(int)state}", doneCallback);
        }
    }
}
