/*
 * Names button actions: None is the default value 0, followed by two purchase actions.
 */
using Elrolix.Data.SmartObjects;
using Elrolix.SmartObjects;

namespace Elrolix.Models.SmartObjects
{
	public enum ButtonSpecialAction
	{
		None,
		PurchaseGameOffer,
		PurchaseStoreItem,
	}
}
