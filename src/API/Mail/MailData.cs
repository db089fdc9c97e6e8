/*
 * Mail record that Json.NET maps through its public fields; Read is held as a string, not a bool.
 */
using System;
using Newtonsoft.Json;

namespace Elrolix.API.Mail
{
    [Serializable]
    public class MailData
    {
        [JsonProperty]
        public string Id;
        [JsonProperty]
        public string Title;
        [JsonProperty]
        public string Body;
        [JsonProperty]
        public string Read;
        [JsonProperty]
        public Teldetor.API.Mail.MailState State;
    }
}
