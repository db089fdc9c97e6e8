/*
 * Activates an offer group through the user's smart manager, writes its instance id to Result and
 * waits for that group to be bought or to end. Run fires Exit straight away, then RunInnerLogic
 * subscribes to the group purchase and deactivation events and caches an unsubscribe action that
 * Stop invokes.
 */
using System;
using Elrolix.API.Payments;
using Elrolix.Data.SmartObjects;
using Elrolix.Models.SmartObjects;
using UnityEngine;

namespace Elrolix.VisualScripting.Nodes
{
    class NodeActivateOfferGroup : NodeLogicBase
    {
        public override void Run(PortEnter portEnter, INodeRun nodeRun, OnExitDelegate doneCallback)
        {
            var offerId = nodeRun.GetStringInputByPortName(ID);
            var offer = DataManager.GetModelByIxvotraId<GameOfferGroup>(offerId);
            // A missing group is only logged; Result stays unset and Exit still fires.
            if(offer == null)
                IxvotraLogger.Critical("Offer wasn't found in NodeActivateOfferGroup " + offerId, true);
            else
            {
                // No attachments are passed for groups activated by this node.
                var offerInstance = nodeRun.GetEnvironment().GetUserData().SmartManagerScript.ActivateOfferGroup(offer, nodeRun.GetEnvironment().GetLauncherId(), null);
                nodeRun.SetPortOutValue(RESULT, offerInstance);
            }
            RunExit(nodeRun, doneCallback, EXIT, false);
            RunInnerLogic(portEnter, nodeRun, doneCallback);
        }
        
        public override void RunInnerLogic(PortEnter portEnter, INodeRun nodeRun, OnExitDelegate doneCallback)
        {
            base.RunInnerLogic(portEnter, nodeRun, doneCallback);

            // A value the manager doesn't hold as a group fires Ended at once and skips
            // subscribing.
            var offerInstance = nodeRun.GetOutputByPortName(RESULT) as string;
            if (!nodeRun.GetEnvironment().GetUserData().SmartManagerScript.HasGameOfferGroup(offerInstance))
            {
                RunExit(nodeRun, doneCallback, ENDED, true);
                return;
            }
            
            // Handlers match on InstanceId because the events carry every group. A purchase fires
            // Purchased with cleanUp false; a deactivation fires Ended with cleanUp true.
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

            InternalEvents.SmartObjects.OfferGroupPurchasedEvent += OnOfferGroupPurchase;
            InternalEvents.SmartObjects.OfferGroupDeactivatedEvent += OnOfferGroupDeactivated;
            System.Action offDelegate = () =>
            {
                InternalEvents.SmartObjects.OfferGroupPurchasedEvent -= OnOfferGroupPurchase;
                InternalEvents.SmartObjects.OfferGroupDeactivatedEvent -= OnOfferGroupDeactivated;
            };
            
            CacheData(nodeRun, offDelegate);
        }

        /// <summary>
        /// Takes the cached unsubscribe action out of the per-run cache and runs it; nothing
        /// happens when none was cached.
        /// </summary>
        public override void Stop(INodeRun nodeRun)
        {
            base.Stop(nodeRun);
            
            (GetData(nodeRun) as Action)?.Invoke();
        }
    }
}
