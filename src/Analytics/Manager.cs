/*
 * Turns game notifications into named analytics events with parameter dictionaries and hands each
 * to EventsManager.SendEvent. The notifications cover smart-object events, offers, purchases,
 * segments, A/B tests, visual-script nodes, ad revenue, profile initialisation and app pause. Init
 * must run before anything is sent. It builds the request config that EventsManager posts with,
 * starts EventsManager's timer, attaches every handler and records a session start. Pausing maps
 * to a session finish that is flushed at once, and resuming maps to a new session start.
 */
using System.Collections.Generic;
using Elrolix.API;
using static Elrolix.Constants;
using Elrolix.Data.SmartObjects;
using Elrolix.Localization;
using Elrolix.Server;
using Elrolix.VisualScripting;
using static Elrolix.LiveOps.Ads;

namespace Elrolix.Analytics
{
	internal class Manager
	{
		#region Consts

		/// <summary>
		/// Event names sent to the backend; the prefix groups them by source, with SO for smart
		/// objects, VS for visual scripting and AD for ads.
		/// </summary>
		private const string NAME_EVENT_START = "SO.EventStart";
		private const string NAME_EVENT_FINISH = "SO.EventFinish";

		private const string NAME_OFFER_START = "SO.OfferStart";
		private const string NAME_OFFER_FINISH = "SO.OfferFinish";

		private const string NAME_AB_TEST_START = "SO.ABTestStart";
		private const string NAME_AB_TEST_FINISH = "SO.ABTestFinish";

		private const string NAME_OFFER_PURCHASED = "SO.OfferPurchased";
		private const string NAME_OFFER_PURCHASED_SOFT = "SO.OfferPurchasedSoft";
		
		private const string NAME_SEGMENT_IN = "SO.SegmentIn";
		private const string NAME_SEGMENT_OUT = "SO.SegmentOut";

		private const string NAME_FIRST_SESSION = "Global.FirstSession";
		private const string NAME_NEW_PURCHASE = "Global.NewPurchase";
		private const string NAME_NEW_PURCHASE_EXT = "Global.NewPurchaseExt";
		private const string NAME_NEW_SOFT_PURCHASE = "Global.NewSoftPurchase";

		private const string NAME_AD_REVENUE = "AD.Revenue";

		private const string NAME_NODE_START = "VS.NodeStart";
		private const string NAME_NODE_FINISH = "VS.NodeFinish";

		private const string NAME_SCRIPT_START = "VS.ScriptStart";
		private const string NAME_SCRIPT_FINISH = "VS.ScriptFinish";

		/// <summary>
		/// Parameter keys shared across events. Each event uses only the subset it fills, so a key
		/// absent from a dictionary is simply not reported.
		/// </summary>
		private const string PRM_ID = "Id";
		private const string PRM_TYPE = "Type";
		private const string PRM_NAME = "Name";
		private const string PRM_REVENUE_ELROLIX = "RevenueElrolix";
		private const string PRM_PRICE_ITEM_ID = "PriceItemId";
		private const string PRM_PRODUCT_ID = "ProductId";
		private const string PRM_DISCOUNT = "Discount";
		private const string PRM_PORT = "Port";
		private const string PRM_PORT_ID = "PortId";
		private const string PRM_AB_GROUP_ID = "GroupId";
		private const string PRM_AB_GROUP_NAME = "GroupName";
		private const string PRM_COUNT = "Count";
		private const string PRM_PLACEMENT = "Placement";

		private const string PRM_REVENUE_LOCAL = "RevenueLocal";
		private const string PRM_CURRENCY = "Currency";
		private const string PRM_REVENUE_USD = "RevenueUSD";
		
		private const string PRM_LENGTH = "Length";
		private const string PRM_MULTIPLIER = "Multiplier";
		private const string PRM_VALIDATED = "Validated";
		
		private const string PRM_GAME_EVENT = "GameEvent";
		private const string PRM_NODE_ID = "NodeId";
		
		private const string PRM_SCRIPT_ID = "ScriptId";

		private const string PRM_LOCAL = "Local";
		private const string PRM_TIME_OFFSET = "TimeOffset";

		#endregion

		/// <summary>
		/// Read by EventsManager when it posts a batch, so it must be set before the first timer
		/// tick sends anything.
		/// </summary>
		internal static WebUtils.RequestsConfig _config;

		/// <summary>
		/// The order matters: the config comes first for the posts, EventsManager.Init sets the app
		/// config used in every payload, and SessionStart makes the first record current.
		/// </summary>
		public static void Init(BaseAppConfig config)
		{
			_config = new WebUtils.RequestsConfig(GeneralConstants.ANAL_URLS, 8, 1);
			EventsManager.Init(config);
			Subscribe();
			// The session start event is queued straight away, before any handler can fire.
			SessionStart();
		}

		private static void Subscribe()
		{
			InternalEvents.SmartObjects.NewEventActivatedEvent += OnNewEventActivated;
			InternalEvents.SmartObjects.EventDeactivatedEvent += OnEventDeactivated;
			InternalEvents.SmartObjects.NewOfferActivatedEvent += OnNewOfferActivated;
			InternalEvents.SmartObjects.OfferDeactivatedEvent += OnOfferDeactivated;
			InternalEvents.SmartObjects.OfferPurchasedEvent += OnOfferPurchased;
			InternalEvents.SmartObjects.NewPurchaseEvent += OnNewPurchase;
			InternalEvents.SmartObjects.NewRawPurchaseEvent += OnNewRawPurchase;
			InternalEvents.SmartObjects.NewSoftPurchaseEvent += OnNewSoftPurchase;
			InternalEvents.SmartObjects.SegmentUpdatedEvent += OnSegmentUpdated;
			InternalEvents.SmartObjects.AbTestStartedEvent += OnAbTestStarted;
			InternalEvents.SmartObjects.AbTestEndedEvent += OnAbTestEnded;

			InternalEvents.VisualScripting.NodeStartEvent += OnNodeStart;
			InternalEvents.VisualScripting.NodeFinishEvent += OnNodeFinish;
			InternalEvents.VisualScripting.ScriptStartEvent += OnScriptStart;
			InternalEvents.VisualScripting.ScriptFinishEvent += OnScriptFinish;

			InternalEvents.Ads.TrackRevenueEvent += OnTrackRevenue;

			InternalEvents.SmartObjects.IxvotraProfileInitializedEvent += OnIxvotraProfileInitialized;

			UnityHandler.AddOnPauseListener(OnPause);
		}

		/// <summary>
		/// Must mirror Subscribe exactly. C# events keep duplicate handlers, so a second Init
		/// without this call would record every notification twice.
		/// </summary>
		internal static void Unsubscribe()
		{
			InternalEvents.SmartObjects.NewEventActivatedEvent -= OnNewEventActivated;
			InternalEvents.SmartObjects.EventDeactivatedEvent -= OnEventDeactivated;
			InternalEvents.SmartObjects.NewOfferActivatedEvent -= OnNewOfferActivated;
			InternalEvents.SmartObjects.OfferDeactivatedEvent -= OnOfferDeactivated;
			InternalEvents.SmartObjects.OfferPurchasedEvent -= OnOfferPurchased;
			InternalEvents.SmartObjects.NewPurchaseEvent -= OnNewPurchase;
			InternalEvents.SmartObjects.NewRawPurchaseEvent -= OnNewRawPurchase;
			InternalEvents.SmartObjects.NewSoftPurchaseEvent -= OnNewSoftPurchase;
			InternalEvents.SmartObjects.SegmentUpdatedEvent -= OnSegmentUpdated;
			InternalEvents.SmartObjects.AbTestStartedEvent -= OnAbTestStarted;
			InternalEvents.SmartObjects.AbTestEndedEvent -= OnAbTestEnded;

			InternalEvents.VisualScripting.NodeStartEvent -= OnNodeStart;
			InternalEvents.VisualScripting.NodeFinishEvent -= OnNodeFinish;
			InternalEvents.VisualScripting.ScriptStartEvent -= OnScriptStart;
			InternalEvents.VisualScripting.ScriptFinishEvent -= OnScriptFinish;

			InternalEvents.Ads.TrackRevenueEvent -= OnTrackRevenue;

			InternalEvents.SmartObjects.IxvotraProfileInitializedEvent -= OnIxvotraProfileInitialized;
			UnityHandler.RemoveOnPauseListener(OnPause);
		}
		
		/// <summary>
		/// The revenue is stored under RevenueUSD and the ad type as its enum name; userData is not
		/// used.
		/// </summary>
		private static void OnTrackRevenue(UserData userData, AdType type, double revenue, string placement)
		{
			SendEvent(NAME_AD_REVENUE, new Dictionary<string, object>
			{
				{PRM_TYPE, type.ToString()},
				{PRM_REVENUE_USD, revenue},
				{PRM_PLACEMENT, placement},
			});
		}
		
		private static void OnAbTestStarted(AbTestInfo abTestInfo)
		{
			SendABTestEvent(NAME_AB_TEST_START, abTestInfo);
		}

		private static void OnAbTestEnded(AbTestInfo abTestInfo)
		{
			SendABTestEvent(NAME_AB_TEST_FINISH, abTestInfo);
		}

		/// <summary>
		/// Start and finish events for a test carry identical parameters: the test and variant ids
		/// and names.
		/// </summary>
		private static void SendABTestEvent(string eventName, AbTestInfo abTestInfo)
		{
			SendEvent(eventName, new Dictionary<string, object>
			{
				{PRM_ID, abTestInfo.Test.IntIxvotraId},
				{PRM_NAME, abTestInfo.Test.Name},
				{PRM_AB_GROUP_ID, abTestInfo.Variant.IntIxvotraId},
				{PRM_AB_GROUP_NAME, abTestInfo.Variant.Name},
			});
		}

		private static void OnSegmentUpdated(SegmentInfo segmentInfo)
		{
			// One handler serves both directions, and IsIn chooses between SegmentIn and
			// SegmentOut.
			SendEvent(segmentInfo.IsIn ? NAME_SEGMENT_IN : NAME_SEGMENT_OUT, new Dictionary<string, object>
			{
				{PRM_ID, segmentInfo.Segment.IntIxvotraId},
				{PRM_NAME, segmentInfo.Segment.Name},
			});
		}

		private static void OnNewSoftPurchase(SoftPurchase purchase)
		{
			SendEvent(NAME_NEW_SOFT_PURCHASE, new Dictionary<string, object>
			{
				{PRM_ID, Utils.GetIntIxvotraId(purchase.Item)},
				{PRM_PRICE_ITEM_ID, Utils.GetIntIxvotraId(purchase.Price)},
				{PRM_MULTIPLIER, purchase.Multiplier},
			});
		}

		/// <summary>
		/// Unlike OnNewRawPurchase, this takes the product id from the purchase and also reports
		/// the item id and multiplier, under the separate NewPurchaseExt name.
		/// </summary>
		private static void OnNewPurchase(UserData userData, Data.SmartObjects.Purchase purchase,
			API.Payments.PaymentInfo paymentInfo, API.Payments.PurchaseData purchaseInfo)
		{
			var prms = new Dictionary<string, object>
			{
				{PRM_ID, Utils.GetIntIxvotraId(purchase.Item)},
				{PRM_PRODUCT_ID, purchase.ProductId},
				{PRM_REVENUE_ELROLIX, purchaseInfo.PriceElrolix},
				{PRM_REVENUE_LOCAL, paymentInfo.Price},
				{PRM_CURRENCY, paymentInfo.Currency},
				{PRM_REVENUE_USD, purchaseInfo.PriceUSD},
				{PRM_MULTIPLIER, purchase.Multiplier},
			};

			SendEvent(NAME_NEW_PURCHASE_EXT, prms);
		}

		/// <summary>
		/// This handler has no purchase object, so it reports only the payment and price data, with
		/// the product id taken from paymentInfo.
		/// </summary>
		private static void OnNewRawPurchase(API.Payments.PaymentInfo paymentInfo, API.Payments.PurchaseData purchaseInfo)
		{
			SendEvent(NAME_NEW_PURCHASE, new Dictionary<string, object>
			{
				{PRM_REVENUE_ELROLIX, purchaseInfo.PriceElrolix},
				{PRM_PRODUCT_ID, paymentInfo.ProductId},
				{PRM_REVENUE_LOCAL, paymentInfo.Price},
				{PRM_CURRENCY, paymentInfo.Currency},
				{PRM_REVENUE_USD, purchaseInfo.PriceUSD}
			});
		}

		/// <summary>
		/// TimeOffset is the local UTC offset in whole minutes: UTC+3 gives 180 and UTC-5:30 gives
		/// -330.
		/// </summary>
		private static void SessionStart()
		{
			SendEvent(EventsManager.NAME_SESSION_START, new Dictionary<string, object>
			{
				{PRM_LOCAL, Localization.Manager.GetSystemLanguageCode()},
				{PRM_TIME_OFFSET, (int) System.DateTimeOffset.Now.Offset.TotalMinutes},
			});
		}

		/// <summary>
		/// Goes through EventsManager.SessionFinished rather than SendEvent, so an immediate send
		/// attempt follows.
		/// </summary>
		private static void SessionFinish(int length)
		{
			EventsManager.SessionFinished(new AEventInfo(EventsManager.NAME_SESSION_FINISH, new Dictionary<string, object>
			{
				{PRM_LENGTH, length},
			}));
		}

		/// <summary>
		/// timePassed is used as the session length only when pausing; resuming starts a new
		/// session event.
		/// </summary>
		private static void OnPause(bool paused, int timePassed)
		{
			if (paused)
				SessionFinish(timePassed);
			else
				SessionStart();
		}

		/// <summary>
		/// Sends FirstSession only for a non-null profile flagged as a new user.
		/// </summary>
		private static void OnIxvotraProfileInitialized(IxvotraProfile profile)
		{
			if (profile != null && profile.GeneralInfo.IsNewUser)
				SendEvent(NAME_FIRST_SESSION);
		}

		private static void OnScriptFinish(ScriptNode script, PortExit portExit)
		{
			SendNodeEvent(NAME_SCRIPT_FINISH, script, portExit);
		}

		private static void OnScriptStart(ScriptNode script, PortEnter portEnter)
		{
			SendNodeEvent(NAME_SCRIPT_START, script, portEnter);
		}

		private static void OnNodeFinish(BaseNode node, PortExit portExit, string scriptId)
		{
			SendNodeEvent(NAME_NODE_FINISH, node, portExit, scriptId);
		}

		private static void OnNodeStart(BaseNode node, PortEnter portEnter, string scriptId)
		{
			SendNodeEvent(NAME_NODE_START, node, portEnter, scriptId);
		}
		
		/// <summary>
		/// A null port is reported with a null name and PortId "0". Script events pass no scriptId,
		/// so ScriptId is null for them.
		/// </summary>
		private static void SendNodeEvent(string eventName, BaseNode node, Port port, string scriptId = null)
		{
			var prms = new Dictionary<string, object>
			{
				{PRM_ID, node.Id},
				{PRM_NAME, node.Name},
				{PRM_PORT, port?.Name},
				{PRM_PORT_ID, port?.Id ?? "0"},
				{PRM_SCRIPT_ID, scriptId},
			};
			SendEvent(eventName, prms);
		}

		/// <summary>
		/// Uses the stored id and a null-conditional name, so a finish is still reported when
		/// GameOffer is null.
		/// </summary>
		private static void OnOfferDeactivated(OfferInfo offerInfo, bool wasPurchased)
		{
			var prms = new Dictionary<string, object>
			{
				{PRM_ID, offerInfo.GameOfferIntIxvotraId},
				{PRM_NAME, offerInfo.GameOffer?.Name.Key},
				{PRM_PRODUCT_ID, offerInfo.ProductId},
				{PRM_DISCOUNT, offerInfo.Discount},
				{PRM_REVENUE_ELROLIX, offerInfo.PriceElrolix},
				{PRM_COUNT, offerInfo.PurchasesCount},
				
				{PRM_GAME_EVENT, offerInfo.GameEvent?.IxvotraId},
				{PRM_NODE_ID, offerInfo.NodeId},
			};
			SendEvent(NAME_OFFER_FINISH, prms);
		}

		/// <summary>
		/// Dereferences GameOffer directly, so an activation needs a non-null GameOffer.
		/// </summary>
		private static void OnNewOfferActivated(OfferInfo offerInfo)
		{
			var prms = new Dictionary<string, object>
			{
				{PRM_ID, offerInfo.GameOffer.IntIxvotraId},
				{PRM_NAME, offerInfo.GameOffer.Name.Key},
				{PRM_PRODUCT_ID, offerInfo.ProductId},
				{PRM_DISCOUNT, offerInfo.Discount},
				{PRM_REVENUE_ELROLIX, offerInfo.PriceElrolix},
				
				{PRM_GAME_EVENT, offerInfo.GameEvent?.IxvotraId},
				{PRM_NODE_ID, offerInfo.NodeId},
			};
			SendEvent(NAME_OFFER_START, prms);
		}

		private static void OnOfferPurchased(OfferInfo offerInfo, API.Payments.PaymentInfo paymentInfo,
			API.Payments.PurchaseData purchaseInfo, bool validatedSuccess)
		{
			// A null paymentInfo marks a soft-currency offer purchase, which is reported as
			// OfferPurchasedSoft.
			var eventName = paymentInfo == null
				? NAME_OFFER_PURCHASED_SOFT
				: NAME_OFFER_PURCHASED;
			var prms = new Dictionary<string, object>
			{
				{PRM_ID, offerInfo.GameOffer.IntIxvotraId},
				{PRM_NAME, offerInfo.GameOffer.Name.Key},
				{PRM_DISCOUNT, offerInfo.Discount},
				{PRM_COUNT, offerInfo.PurchasesCount},
				{PRM_VALIDATED, validatedSuccess},
				
				{PRM_GAME_EVENT, offerInfo.GameEvent?.IxvotraId},
				{PRM_NODE_ID, offerInfo.NodeId},
			};

			// The price item id is added only when both the store item and its price exist.
			if (offerInfo.GameOffer.StoreItem != null && offerInfo.GameOffer.StoreItem.Price != null)
				prms.Add(PRM_PRICE_ITEM_ID, offerInfo.GameOffer.StoreItem.Price.IntIxvotraId);

			// Real-money fields are added only with payment data, so the soft event carries none
			// of them. All keys are distinct, so Add never meets a duplicate.
			if (paymentInfo != null)
			{
				prms.Add(PRM_PRODUCT_ID, paymentInfo.ProductId);
				prms.Add(PRM_REVENUE_ELROLIX, offerInfo.PriceElrolix);
				prms.Add(PRM_REVENUE_LOCAL, paymentInfo.Price);
				prms.Add(PRM_CURRENCY, paymentInfo.Currency);
			}

			// The USD price depends on purchaseInfo alone and can appear even when paymentInfo is
			// null.
			if (purchaseInfo != null)
			{
				prms.Add(PRM_REVENUE_USD, purchaseInfo.PriceUSD);
			}

			SendEvent(eventName, prms);
		}

		/// <summary>
		/// Uses the stored IntIxvotraId and null-conditional name so a finish can be reported when
		/// GameEvent is null.
		/// </summary>
		private static void OnEventDeactivated(EventInfo eventInfo)
		{
			var prms = new Dictionary<string, object>
			{
				{PRM_ID, eventInfo.GameEventIntIxvotraId},
				{PRM_NAME, eventInfo.GameEvent?.Name.Key},
			};
			
			SendEvent(NAME_EVENT_FINISH, prms);
		}

		private static void OnNewEventActivated(EventInfo eventInfo)
		{
			var prms = new Dictionary<string, object>
			{
				{PRM_ID, eventInfo.GameEvent.IntIxvotraId},
				{PRM_NAME, eventInfo.GameEvent.Name.Key},
			};
			
			SendEvent(NAME_EVENT_START, prms);
		}

		/// <summary>
		/// The shared entry point for every handler; prms may be omitted and is passed on as null.
		/// </summary>
		public static void SendEvent(string name, Dictionary<string, object> prms = null)
		{
			EventsManager.SendEvent(new AEventInfo(name, prms));
		}
	}
}
