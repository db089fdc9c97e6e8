/*
 * Looks up a real purchase by the product id in ID and leaves through TRUE or FALSE. On a hit, it
 * fills PRICE, TIME_STAMP, PRODUCT_ID, SESSION and MULTIPLIER. Unlike the document check, it never
 * consults soft purchases, and the outputs stay unset on a miss.
 */
using Elrolix.Models.LogicGraph;

namespace Elrolix.VisualScripting.Nodes
{
	internal class NodeWasProductPurchased : NodeLogicBase
	{
		public override void Run(PortEnter portEnter, INodeRun nodeRun, OnExitDelegate doneCallback)
		{
			var productId = nodeRun.GetStringInputByPortName(ID);

			var env = nodeRun.GetEnvironment();
			var userData = env.GetUserData();
			var userPayment = userData.Profile.Payments;

			string resultExit = FALSE;

			var purchase = userPayment.GetPurchaseByProductId(productId);
			if (purchase != null)
			{
				resultExit = TRUE;
				nodeRun.SetPortOutValue(PRICE, purchase.PriceUSD);
				nodeRun.SetPortOutValue(TIME_STAMP, purchase.Time);
				nodeRun.SetPortOutValue(PRODUCT_ID, purchase.ProductId);
				nodeRun.SetPortOutValue(SESSION, purchase.Session);
				nodeRun.SetPortOutValue(MULTIPLIER, purchase.Multiplier);
			}
			
			var portExit = nodeRun.GetNode().GetPortExitByName(resultExit);
			doneCallback?.Invoke(portExit);
		}
	}
}
