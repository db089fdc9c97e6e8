/*
 * Activates an offer, or an offer group when no offer has the given id, through the user's smart
 * manager, then waits for that instance to be bought or to end. Run writes the returned instance
 * id to Result, fires Exit at once and then calls RunInnerLogic. RunInnerLogic reads the id back,
 * subscribes to the shared offer and group events, and caches one unsubscribe action per run for
 * Stop to invoke.
 */
using System;
using System.Collections.Generic;
using Elrolix.API.Payments;
using Elrolix.Data.SmartObjects;
using Elrolix.Models.SmartObjects;

namespace Elrolix.VisualScripting.Nodes
{
    class NodeActivateOffer : NodeLogicBase
    {
        public override void Run(PortEnter portEnter, INodeRun nodeRun, OnExitDelegate doneCallback)
        {
            var offerId = nodeRun.GetStringInputByPortName(ID);
            var discount = nodeRun.GetNumberInputByPortName(DISCOUNT);
            var offer = DataManager.GetModelByIxvotraId<GameOffer>(offerId);
            var manager = nodeRun.GetEnvironment().GetUserData().SmartManagerScript;
            var attachments = GetAttachments(nodeRun);
            // The same Id is tried as a GameOffer first, and as a GameOfferGroup only when that
            // lookup returns null.
            if (offer == null)
            {
                var offerGroup =  DataManager.GetModelByIxvotraId<GameOfferGroup >(offerId);
                // When neither model is found, only a log entry is made and Result is not set
                // here; Exit still fires below.
                if(offerGroup == null)
                    IxvotraLogger.Critical("Offer wasn't found in NodeActivateOffer " + offerId, true);
                else
                {
                    var offerInstance = manager.ActivateOfferGroup(offerGroup, nodeRun.GetEnvironment().GetLauncherId(), attachments);
                    nodeRun.SetPortOutValue(RESULT, offerInstance);
                }
            }
            else
            {
                // Unlike groups, offers also take the Discount input, narrowed to float, and this
                // node's id.
                var offerInstance = manager.ActivateOffer(offer, (float)discount, nodeRun.GetEnvironment().GetLauncherId(), nodeRun.GetNode().Id, attachments);
                nodeRun.SetPortOutValue(RESULT, offerInstance);
            }
            // Exit fires before waiting begins, so downstream nodes go on at once; Purchased and
            // Ended come later from the event handlers.
            RunExit(nodeRun, doneCallback, EXIT, false);
            RunInnerLogic(portEnter, nodeRun, doneCallback);
        }

        /// <summary>
        /// Reads every input except Id and Discount as a string, in input order. For inputs Id,
        /// Discount, Note and Tag this yields the Note and Tag values; with no other inputs it
        /// yields an empty array.
        /// </summary>
        string[] GetAttachments(INodeRun nodeRun)
        {
            var allData = nodeRun.GetNode().Input;
            var list = new List<string>();
            foreach (var data in allData)
            {
                if (data.Name == ID || data.Name == DISCOUNT)
                    continue;
                var att = nodeRun.GetStringInputByPortName(data.Name);
                list.Add(att);
            }
            return list.ToArray();
        }

        public override void RunInnerLogic(PortEnter portEnter, INodeRun nodeRun, OnExitDelegate doneCallback)
        {
            base.RunInnerLogic(portEnter, nodeRun, doneCallback);

            // A non-string value on Result leaves offerInstance null.
            var offerInstance = nodeRun.GetOutputByPortName(RESULT) as string;
            var manager = nodeRun.GetEnvironment().GetUserData().SmartManagerScript;
            // An id held by neither the offer list nor the group list fires Ended at once and
            // caches nothing.
            if (!manager.HasGameOffer(offerInstance) && !manager.HasGameOfferGroup(offerInstance))
            {
                RunExit(nodeRun, doneCallback, ENDED, true);
                return;
            }

            // Each handler filters on InstanceId because these events carry every offer. Offer and
            // group events are both watched because Result may name either kind.
            void OnOfferPurchased(OfferInfo offerInfo, PaymentInfo paymentInfo, PurchaseData purchaseData, bool validatedSuccess)
            {
                if (offerInfo.InstanceId == offerInstance)
                    RunExit(nodeRun, doneCallback, PURCHASED, false);
            }

            void OnOfferDeactivated(OfferInfo offerInfo, bool wasPurchased)
            {
                if (offerInfo.InstanceId == offerInstance)
                    RunExit(nodeRun, doneCallback, ENDED, true);
            }

            void OnOfferGroupPurchase(OfferGroupInfo offerGroupInfo, StoreItem storeItem, PaymentInfo paymentInfo, PurchaseData purchaseData, bool validatedSuccess)
            {
                if (offerGroupInfo.InstanceId == offerInstance)
                    RunExit(nodeRun, doneCallback, PURCHASED, false);
            }

            void OnOfferGroupDeactivated(OfferGroupInfo offerGroupInfo, bool wasPurchased)
            {
                if (offerGroupInfo.InstanceId == offerInstance)
                    RunExit(nodeRun, doneCallback, ENDED, true);
            }

            InternalEvents.SmartObjects.OfferPurchasedEvent += OnOfferPurchased;
            InternalEvents.SmartObjects.OfferDeactivatedEvent += OnOfferDeactivated;
            InternalEvents.SmartObjects.OfferGroupPurchasedEvent += OnOfferGroupPurchase;
            InternalEvents.SmartObjects.OfferGroupDeactivatedEvent += OnOfferGroupDeactivated;
            System.Action offDelegate = () =>
            {
                InternalEvents.SmartObjects.OfferPurchasedEvent -= OnOfferPurchased;
                InternalEvents.SmartObjects.OfferDeactivatedEvent -= OnOfferDeactivated;
                InternalEvents.SmartObjects.OfferGroupPurchasedEvent -= OnOfferGroupPurchase;
                InternalEvents.SmartObjects.OfferGroupDeactivatedEvent -= OnOfferGroupDeactivated;
            };
            CacheData(nodeRun, offDelegate);
        }

        /// <summary>
        /// GetData takes the cached action out of the cache and runs it; a run that cached nothing
        /// invokes nothing.
        /// </summary>
        public override void Stop(INodeRun nodeRun)
        {
            base.Stop(nodeRun);

            (GetData(nodeRun) as Action)?.Invoke();
        }
    }
}
