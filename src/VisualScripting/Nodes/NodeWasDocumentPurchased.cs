/*
 * Checks the user's payment records for a purchase of the item given by ID, passing along the
 * values of the other inputs, and leaves through TRUE or FALSE. A real purchase is looked up
 * first, and a soft purchase only when no real one exists. On a hit, it fills the price, time,
 * product id, session and multiplier outputs. On a miss, those outputs are left unset.
 */
using System.Collections.Generic;
using Elrolix.Data.SmartObjects;
using Elrolix.Models.LogicGraph;

namespace Elrolix.VisualScripting.Nodes
{
	internal class NodeWasDocumentPurchased : NodeLogicBase
	{
		public override void Run(PortEnter portEnter, INodeRun nodeRun, OnExitDelegate doneCallback)
		{
			var packageId = nodeRun.GetStringInputByPortName(ID);

			var env = nodeRun.GetEnvironment();
			var userData = env.GetUserData();
			var userPayment = userData.Profile.Payments;
			
			string resultExit = FALSE;
			
			var attachments = GetAttachments(nodeRun);

			var purchase = userPayment.GetPurchaseByItemId(packageId, attachments);
			if (purchase != null)
			{
				resultExit = TRUE;
				nodeRun.SetPortOutValue(PRICE, purchase.PriceUSD);
				nodeRun.SetPortOutValue(TIME_STAMP, purchase.Time);
				nodeRun.SetPortOutValue(PRODUCT_ID, purchase.ProductId);
				nodeRun.SetPortOutValue(SESSION, purchase.Session);
				nodeRun.SetPortOutValue(MULTIPLIER, purchase.Multiplier);
			}
			else
			{
				var softPurchase = userPayment.GetSoftPurchaseByItemId(packageId, attachments);
				if (softPurchase != null)
				{
					resultExit = TRUE;
					// A soft purchase has no price or product id here, so PRICE is written as 0
					// and PRODUCT_ID as null.
					nodeRun.SetPortOutValue(PRICE, 0.0f);
					nodeRun.SetPortOutValue(TIME_STAMP, softPurchase.Time);
					nodeRun.SetPortOutValue(PRODUCT_ID, null);
					nodeRun.SetPortOutValue(SESSION, softPurchase.Session);
					nodeRun.SetPortOutValue(MULTIPLIER, softPurchase.Multiplier);
				}
			}
			
			var portExit = nodeRun.GetNode().GetPortExitByName(resultExit);
			doneCallback?.Invoke(portExit);
		}

		/// <summary>
		/// Collects the string value of every input port except ID, in port order; both purchase
		/// lookups receive this array.
		/// </summary>
		private string[] GetAttachments(INodeRun nodeRun)
		{
			var inputs = nodeRun.GetNode().Input;
			List<string> attachments = new List<string>();
			foreach (var inputPort in inputs)
			{
				if (inputPort.Name == ID)
					continue;
				
				var p = nodeRun.GetStringInputByPortName(inputPort.Name);
				attachments.Add(p);
			}

			return attachments.ToArray();
		}
	}
}
