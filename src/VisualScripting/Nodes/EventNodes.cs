/*
 * Pauses a visual-script flow until a time goal is reached or a purchase or offer purchase is
 * reported. Each node's Run arms its wait in RunInnerLogic and then leaves through EXIT at once,
 * while the wait later leaves through EVENT via EventTriggered. Timer nodes keep their goal in the
 * CACHE output so a rerun of the node reuses the same target, and they poll toward it in short
 * steps; the other nodes subscribe to purchase events. A node left waiting stores a cancel handle
 * with CacheData, which Stop reads back with GetData to end the timer or drop the subscription.
 */
using System;
using System.Threading;
using Elrolix.Data.SmartObjects;
using Elrolix.Server;

namespace Elrolix.VisualScripting.Nodes
{
    internal abstract class EventNodeLogicBase : NodeLogicBase
    {
        public override void Run(PortEnter portEnter, INodeRun nodeRun, OnExitDelegate doneCallback)
        {
            // Inner logic runs first so the timer or subscription is armed before the flow moves
            // on; if the condition already holds, EVENT fires from inside this call, before EXIT.
            RunInnerLogic(portEnter, nodeRun, doneCallback);
            RunExit(nodeRun, doneCallback, EXIT, false);
        }

        protected override bool CanNodeBeAutoStarted()
        {
            return true;
        }

        protected void EventTriggered(INodeRun nodeRun, OnExitDelegate doneCallback)
        {
            RunExit(nodeRun, doneCallback, EVENT, true);
        }
    }

    internal class EventNodeOnPlayTimePassed : EventNodeOnTimeBase
    {
        protected override int GetTimeNow(IUserScriptEnvironment userData)
        {
            return userData.Profile.GeneralInfo.PlayTime;
        }
    }

    internal abstract class EventNodeOnTimeBase : EventNodeLogicBase
    {
        protected abstract int GetTimeNow(IUserScriptEnvironment userData);

        public override void RunInnerLogic(PortEnter portEnter, INodeRun nodeRun, OnExitDelegate doneCallback)
        {
            base.RunInnerLogic(portEnter, nodeRun, doneCallback);

            var paramValue = nodeRun.GetIntInputByPortName(VALUE);

            // A non-null CACHE value means the goal was already computed for this node, so it is
            // reused instead of being recomputed from the current time.
            var cached = nodeRun.GetOutputByPortName(CACHE);
            int goalTime;
            if (cached == null)
            {
                goalTime = GetGoalTime(nodeRun.GetEnvironment().GetUserData(), paramValue);
                nodeRun.SetPortOutValue(CACHE, goalTime);
                // Marks a server-clock goal that was computed before the clock synchronized, so
                // RebaseGoalOntoServerClock can shift it once later.
                nodeRun.GoalOnUnsynchronizedClock = IsGoalOnServerClock && !IxvotraTime.IsTimeSynchronized;
            }
            else
            {
                goalTime = Convert.ToInt32(cached);
            }

            Wait(nodeRun, doneCallback, goalTime);
        }

        /// <summary>
        /// The default goal is now plus the VALUE input; a now of 100 and a VALUE of 30 give a goal
        /// of 130.
        /// </summary>
        protected virtual int GetGoalTime(IUserScriptEnvironment userData, int waitTime)
        {
            return GetTimeNow(userData) + waitTime;
        }

        protected virtual bool IsGoalOnServerClock => false;

        /// <summary>
        /// Each pass compares the goal with the current time and either fires EVENT or waits again.
        /// With goal 130 and now 118, 12 remains, so it waits 5, then 5, then 2, and the next pass
        /// sees 0 or less and triggers.
        /// </summary>
        private void Wait(INodeRun nodeRun, OnExitDelegate doneCallback, int goalTime)
        {
            goalTime = RebaseGoalOntoServerClock(nodeRun, goalTime);
            var timeNow = GetTimeNow(nodeRun.GetEnvironment().GetUserData());
            var timeToWait = goalTime - timeNow;

            if (timeToWait <= 0)
            {
                EventTriggered(nodeRun, doneCallback);
                return;
            }

            // Capping each step at 5 lets every pass re-read the clock and pick up a rebase; the
            // new token source is cached on each pass so Stop cancels the wait that is pending
            // now.
            var cts = Tasks.Wait(Math.Min(timeToWait, 5), () => Wait(nodeRun, doneCallback, goalTime));
            CacheData(nodeRun, cts);
        }

        /// <summary>
        /// Shifts only once: the flag is cleared before SynchShiftSeconds is added, and the shifted
        /// goal is written back to CACHE so a later run does not shift it again. With a zero shift
        /// only the flag is cleared.
        /// </summary>
        private int RebaseGoalOntoServerClock(INodeRun nodeRun, int goalTime)
        {
            if (!IxvotraTime.IsTimeSynchronized || !nodeRun.GoalOnUnsynchronizedClock)
                return goalTime;

            nodeRun.GoalOnUnsynchronizedClock = false;
            if (IxvotraTime.SynchShiftSeconds == 0)
                return goalTime;

            goalTime += IxvotraTime.SynchShiftSeconds;
            nodeRun.SetPortOutValue(CACHE, goalTime);
            return goalTime;
        }

        public override void Stop(INodeRun nodeRun)
        {
            base.Stop(nodeRun);
            // GetData holds the token source from the latest Wait pass; a node that triggered on
            // its first pass has cached none for this run.
            Tasks.StopTaskRemotely((CancellationTokenSource) GetData(nodeRun));
        }
    }

    internal class EventNodeOnTimePassed : EventNodeOnTimeBase
    {
        protected override int GetTimeNow(IUserScriptEnvironment userData)
        {
            return userData.Profile.GeneralInfo.GetTimeSinceInstallNow();
        }

        /// <summary>
        /// Of the timers here, only this one overrides the flag to true, so only it is marked for a
        /// later synchronization shift.
        /// </summary>
        protected override bool IsGoalOnServerClock => true;
    }

    internal class NodeWaitDocumentPurchased : EventNodeLogicBase
    {
        public override void RunInnerLogic(PortEnter portEnter, INodeRun nodeRun, OnExitDelegate doneCallback)
        {
            base.RunInnerLogic(portEnter, nodeRun, doneCallback);
            var ixvotraId = nodeRun.GetStringInputByPortName(ID);
            var userData = nodeRun.GetEnvironment().GetUserData();
            var payments = userData.Profile.Payments;
            // A purchase already on record, hard or soft, fires EVENT at once, and no subscription
            // is made.
            if (payments.GetPurchaseByItemId(ixvotraId) != null || payments.GetSoftPurchaseByItemId(ixvotraId) != null)
            {
                EventTriggered(nodeRun, doneCallback);
                return;
            }

            // The handler stays subscribed until Stop, so each later purchase of the same item
            // fires EVENT again.
            void CallBackPurchase(UserData user, PurchaseBase p)
            {
                if (p.Item == ixvotraId)
                    EventTriggered(nodeRun, doneCallback);
            }

            userData.SmartManagerScript.SubscribeNewAnyPurchase(CallBackPurchase);
            // Both delegate conversions target the same local function and closure, so the
            // unsubscribe in this action matches the subscribe.
            CacheData(nodeRun, () => { userData.SmartManagerScript.UnsubscribeNewAnyPurchase(CallBackPurchase); });
        }

        public override void Stop(INodeRun nodeRun)
        {
            base.Stop(nodeRun);
            ((Action) GetData(nodeRun))?.Invoke();
        }
    }

    internal class NodeWaitForOfferPurchase : EventNodeLogicBase
    {
        public override void RunInnerLogic(PortEnter portEnter, INodeRun nodeRun, OnExitDelegate doneCallback)
        {
            base.RunInnerLogic(portEnter, nodeRun, doneCallback);
            var offerInstance = nodeRun.GetStringInputByPortName(ID);

            void CallBackOffer(OfferInfo offerInfo, Elrolix.API.Payments.PaymentInfo paymentInfo,
                Elrolix.API.Payments.PurchaseData purchaseData, bool validatedSuccess)
            {
                // Only the offer whose InstanceId equals the ID input fires EVENT; other offers
                // are ignored.
                if (offerInfo.InstanceId == offerInstance)
                    EventTriggered(nodeRun, doneCallback);
            }

            InternalEvents.SmartObjects.OfferPurchasedEvent += CallBackOffer;
            CacheData(nodeRun, () => { InternalEvents.SmartObjects.OfferPurchasedEvent -= CallBackOffer; });
        }

        public override void Stop(INodeRun nodeRun)
        {
            base.Stop(nodeRun);
            ((Action) GetData(nodeRun))?.Invoke();
        }
    }

    internal class NodeWaitHardPurchase : EventNodeLogicBase
    {
        public override void RunInnerLogic(PortEnter portEnter, INodeRun nodeRun, OnExitDelegate doneCallback)
        {
            base.RunInnerLogic(portEnter, nodeRun, doneCallback);

            void CallBack(UserData u, Elrolix.Data.SmartObjects.Purchase purchase,
                Elrolix.API.Payments.PaymentInfo info, Elrolix.API.Payments.PurchaseData o)
            {
                // Every hard purchase is accepted without a filter; its fields are written to
                // output ports before EVENT so nodes after the event can read them.
                nodeRun.SetPortOutValue("Id", purchase.Item);
                nodeRun.SetPortOutValue("ProductId", purchase.ProductId);
                nodeRun.SetPortOutValue("Price", purchase.PriceUSD);
                nodeRun.SetPortOutValue("Multiplier", purchase.Multiplier);
                nodeRun.SetPortOutValue("Session", purchase.Session);
                nodeRun.SetPortOutValue("TimeStamp", purchase.Time);
                EventTriggered(nodeRun, doneCallback);
            }

            InternalEvents.SmartObjects.NewPurchaseEvent += CallBack;
            CacheData(nodeRun, () => { InternalEvents.SmartObjects.NewPurchaseEvent -= CallBack; });
        }

        public override void Stop(INodeRun nodeRun)
        {
            base.Stop(nodeRun);
            ((Action) GetData(nodeRun))?.Invoke();
        }
    }

    internal class NodeWaitSoftPurchase : EventNodeLogicBase
    {
        public override void RunInnerLogic(PortEnter portEnter, INodeRun nodeRun, OnExitDelegate doneCallback)
        {
            base.RunInnerLogic(portEnter, nodeRun, doneCallback);

            void CallBack(Elrolix.Data.SmartObjects.SoftPurchase purchase)
            {
                nodeRun.SetPortOutValue("Id", purchase.Item);
                nodeRun.SetPortOutValue("Price", purchase.Price);
                nodeRun.SetPortOutValue("Multiplier", purchase.Multiplier);
                nodeRun.SetPortOutValue("Session", purchase.Session);
                nodeRun.SetPortOutValue("TimeStamp", purchase.Time);
                EventTriggered(nodeRun, doneCallback);
            }

            InternalEvents.SmartObjects.NewSoftPurchaseEvent += CallBack;
            CacheData(nodeRun, () => { InternalEvents.SmartObjects.NewSoftPurchaseEvent -= CallBack; });
        }

        public override void Stop(INodeRun nodeRun)
        {
            base.Stop(nodeRun);
            ((Action) GetData(nodeRun))?.Invoke();
        }
    }

    internal class NodeWaitTimeSinceLastPurchase : EventNodeOnTimeBase
    {
        protected override int GetTimeNow(IUserScriptEnvironment userData)
        {
            // Measures time elapsed since the last payment, or since first login when
            // LastPaymentTime is 0.
            var profile = userData.Profile;
            var lastPaymentTime = profile.Payments.LastPaymentTime == 0
                ? profile.GeneralInfo.FirstLoginTime
                : profile.Payments.LastPaymentTime;
            return (int) IxvotraTime.GetServerTime() - lastPaymentTime;
        }

        /// <summary>
        /// The goal is the VALUE input itself, since this clock already counts from the last
        /// payment. With VALUE 3600, last payment 1000 and server time 2000, now is 1000 and 2600
        /// remains; a new payment moves now back toward 0 and delays the event.
        /// </summary>
        protected override int GetGoalTime(IUserScriptEnvironment userData, int waitTime)
        {
            return waitTime;
        }
    }
}
