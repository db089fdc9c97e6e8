/*
 * Mail state where None is the default 0 and Claimed is 1.
 */
using Elrolix.Models.Core;
using Elrolix.Models.LiveOps.Store;
using Newtonsoft.Json;

namespace Teldetor.API.Mail
{
	public enum MailState
	{
		None,
		Claimed
	}
}
