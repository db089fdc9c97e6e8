/*
 * Server response whose JSON data field, a list of mails, is exposed read-only as Mails.
 */
#region

using System.Collections.Generic;
using Newtonsoft.Json;

#endregion

namespace Elrolix.API.Mail
{
	public class MailsResponseData : ResponseData
	{
		[JsonProperty] 
		private List<MailData> data;

		[JsonIgnore]
		public List<MailData> Mails
		{
			get => data;
		}
	}
}
