/*
 * Gives the game one static entry point per feature: offers, events, store, daily bonus, profile
 * fields, inventories, analytics, conditions, A/B tests and ad revenue. Most calls go to
 * IxvotraProfileManager or to its Profile and UserData objects, while push tokens go to
 * ElrolixApi, analytics events to Elrolix.Analytics.Manager and script lookup to
 * VisualScripting.Controller. The class stores nothing, so each read reflects whatever the manager
 * holds at that moment. Subscriptions and writes made before the profile loads are dropped after a
 * log message, not queued, so callers must repeat them once loading ends.
 */
using System;
using System.Collections.Generic;
using Elrolix.API;
using Elrolix.API.Payments;
using Elrolix.Data;
using Elrolix.Data.SmartObjects;
using Elrolix.Models.Core;
using Elrolix.Models.SmartObjects;
using Elrolix.Models.SmartObjects.Conditions;
using Elrolix.SmartObjects;
using UnityEngine;

namespace Elrolix
{
    /// <summary>
    /// Static facade that groups the service features by nested class. Most members forward to
    /// IxvotraProfileManager. Where the profile or user data may not be loaded yet, getters fall
    /// back to a fixed value and setters log an error and do nothing.
    /// </summary>
    public static class LiveOps
    {
        public static class Pushes
        {
            /// <summary>
            /// No profile check is made here; the outcome reaches the caller only through
            /// doneCallback.
            /// </summary>
            public static void RegisterFirebaseToken(string firebaseToken, Action<ResponseData> doneCallback)
            {
                ElrolixApi.RegisterFirebaseToken(firebaseToken, doneCallback);
            }
        }
        
        /// <summary>
        /// Each purchase call comes in two forms: one for a single OfferInfo and one for an
        /// OfferGroupInfo paired with the StoreItem picked from that group.
        /// </summary>
        public static class GameOffers
        {
            public static void PurchaseOffer(OfferInfo offerInfo, Action<PurchaseProductResponseData> callback)
            {
                IxvotraProfileManager.PurchaseOffer(offerInfo, callback);
            }

            public static void PurchaseOffer(OfferGroupInfo offerInfo, StoreItem storeItem, Action<PurchaseProductResponseData> callback)
            {
                IxvotraProfileManager.PurchaseOffer(offerInfo, storeItem, callback);
            }
        
            /// <summary>
            /// Takes PaymentInfo and reports through the callback; the Validated variants below add
            /// the Constants.Platform the payment came from.
            /// </summary>
            public static void OfferWasPurchased(OfferInfo offerInfo, PaymentInfo paymentInfo, Action<PurchaseProductResponseData> callback)
            {
                IxvotraProfileManager.OfferWasPurchased(offerInfo, paymentInfo, callback);
            }
        
            public static void OfferWasPurchased(OfferGroupInfo offerInfo, StoreItem storeItem, PaymentInfo paymentInfo, Action<PurchaseProductResponseData> callback)
            {
                IxvotraProfileManager.OfferWasPurchased(offerInfo, storeItem, paymentInfo, callback);
            }
        
            public static void OfferWasPurchasedAndValidated(OfferInfo offerInfo, PaymentInfo paymentInfo, Constants.Platform paymentPlatform, Action<PurchaseProductResponseData> callback)
            {
                IxvotraProfileManager.OfferWasPurchasedAndValidated(offerInfo, paymentInfo, paymentPlatform, callback);
            }
        
            public static void OfferWasPurchasedAndValidated(OfferGroupInfo offerInfo, StoreItem storeItem, PaymentInfo paymentInfo, Constants.Platform paymentPlatform, Action<PurchaseProductResponseData> callback)
            {
                IxvotraProfileManager.OfferWasPurchasedAndValidated(offerInfo, storeItem, paymentInfo, paymentPlatform, callback);
            }

            /// <summary>
            /// Returns a bool at once instead of using a callback, and takes no PaymentInfo.
            /// </summary>
            public static bool OfferWasPurchasedSoft(OfferInfo offerInfo)
            {
                return IxvotraProfileManager.OfferWasPurchasedSoft(offerInfo);
            }

            public static bool OfferWasPurchasedSoft(OfferGroupInfo offerInfo, StoreItem storeItem)
            {
                return IxvotraProfileManager.OfferWasPurchasedSoft(offerInfo, storeItem);
            }

            /// <summary>
            /// An offer can be deactivated by its OfferInfo, by its OfferGroupInfo, or by its
            /// instance id string; each form returns the manager's bool.
            /// </summary>
            public static bool DeactivateOffer(OfferInfo offerInfo)
            {
                return IxvotraProfileManager.DeactivateOffer(offerInfo);
            }
        
            public static bool DeactivateOffer(OfferGroupInfo offerInfo)
            {
                return IxvotraProfileManager.DeactivateOffer(offerInfo);
            }
        
            public static bool DeactivateOffer(string offerInstanceId)
            {
                return IxvotraProfileManager.DeactivateOffer(offerInstanceId);
            }
        
            /// <summary>
            /// The array comes straight from the manager; no empty-array fallback is added here.
            /// </summary>
            public static OfferInfo[] GetActiveOffers()
            {
                return IxvotraProfileManager.GetActiveOffers();
            }
        
            public static OfferGroupInfo[] GetActiveOfferGroups()
            {
                return IxvotraProfileManager.GetActiveOfferGroups();
            }
        }

        public static class GameEvents
        {
            public static EventInfo[] GetActiveEvents()
            {
                return IxvotraProfileManager.GetActiveEvents();
            }
        }

        /// <summary>
        /// Store purchases mirror the offer calls: plain, with PaymentInfo, validated with a
        /// platform, or the soft form returning a bool.
        /// </summary>
        public static class Store
        {
            public static float GetResourcesMultiplier()
            {
                return IxvotraProfileManager.GetResourcesMultiplier();
            }
        
            public static void PurchaseStoreItem(StoreItem storeItem, Action<PurchaseProductResponseData> callback) 
            {
                IxvotraProfileManager.PurchaseStoreItem(storeItem, callback);
            }

            public static void ItemWasPurchased(StoreItem storeItem, PaymentInfo paymentInfo, Action<PurchaseProductResponseData> callback)
            {
                IxvotraProfileManager.ItemWasPurchased(storeItem, paymentInfo, callback);
            }
        
            public static void ItemWasPurchasedAndValidated(StoreItem storeItem, PaymentInfo paymentInfo, Constants.Platform paymentPlatform, Action<PurchaseProductResponseData> callback)
            {
                IxvotraProfileManager.ItemWasPurchasedAndValidated(storeItem, paymentInfo, paymentPlatform, callback);
            }

            public static bool ItemWasPurchasedSoft(StoreItem storeItem)
            {
                return IxvotraProfileManager.ItemWasPurchasedSoft(storeItem);
            }

            /// <summary>
            /// Null when UserData or its StoreManager is not set; no error is logged in that case.
            /// </summary>
            public static SmartConfig DefaultStore =>IxvotraProfileManager.UserData?.StoreManager?.SmartConfig;
            
            public static void AdWasWatchedForStoreItem(StoreItem storeItem)
            {
                // Without a profile this does nothing and logs nothing, unlike the property
                // setters below.
                IxvotraProfileManager.Profile?.AdsInfo.AdWasWatchedForStoreItem(storeItem);
            }

            /// <summary>
            /// Returns whatever store object the manager hands back, which is what the caller
            /// should keep using.
            /// </summary>
            public static GameStoreBase InitCustomStore(GameStoreBase store)
            {
                return IxvotraProfileManager.InitCustomStore(store);
            }
        }

        public static class DailyBonus
        {
            /// <summary>
            /// Each status is derived in GetAllRewards from the next reward number and whether it
            /// can be claimed now.
            /// </summary>
            public enum RewardStatus
            {
                Claimed,
                Available,
                Locked
            }
         
            /// <summary>
            /// A struct, so entries in the returned array are copies and changing one does not
            /// affect the bonus data.
            /// </summary>
            public struct RewardInfo
            {
                public Reward Reward;
                public RewardStatus Status;
            }
            
            public static RewardInfo[] GetAllRewards()
            {
                var allRewards = IxvotraProfileManager.UserData?.DailyBonusManager.GetAllRewards();
                // No user data, or a null list, gives null, not an empty array.
                if (allRewards == null) return null;
                var result = new RewardInfo[allRewards.Length];
                // Read once before the loop, so every entry is judged against the same answer.
                var isAvailable = CanClaimNextReward();
                // The next reward number counts from 1, so subtracting 1 gives the zero-based
                // index of the next reward; every earlier index is already claimed. If the number
                // falls back to -1, claimedStep is -2 and every entry comes out Locked.
                int claimedStep = GetNextRewardNumber() - 1;
                for (int i = 0; i < allRewards.Length; i++)
                {
                    RewardInfo rewardInfo = new RewardInfo();
                    rewardInfo.Reward = allRewards[i];
                    // Example with 7 rewards and next number 3: claimedStep is 2, so indexes 0 and
                    // 1 are Claimed, index 2 is Available if it can be claimed now and Locked
                    // otherwise, and indexes 3 to 6 are Locked.
                    if (i < claimedStep)
                        rewardInfo.Status = RewardStatus.Claimed;
                    else
                        rewardInfo.Status = i == claimedStep && isAvailable ? RewardStatus.Available : RewardStatus.Locked;
                    result[i] = rewardInfo;
                }

                return result;
            }
            
            /// <summary>
            /// Null when there is no user data, so a null reward cannot be told apart from missing
            /// data.
            /// </summary>
            public static Reward ClaimNextReward() => IxvotraProfileManager.UserData?.DailyBonusManager.ClaimNextReward();
            public static Reward GetNextReward() => IxvotraProfileManager.UserData?.DailyBonusManager.GetNextReward();
            /// <summary>
            /// -1 marks missing user data; real numbers count from 1, as GetAllRewards assumes.
            /// </summary>
            public static int GetNextRewardNumber() => IxvotraProfileManager.UserData?.DailyBonusManager.GetNextRewardNumber() ?? -1;

            /// <summary>
            /// Comparing with true turns a null result into false, so missing data reads as "cannot
            /// claim".
            /// </summary>
            public static bool CanClaimNextReward() => IxvotraProfileManager.UserData?.DailyBonusManager?.CanClaimNextReward() == true;
            
            /// <summary>
            /// -1 means no user data, not that the reward is ready now.
            /// </summary>
            public static int GetSecondsTillTheNextReward() => IxvotraProfileManager.UserData?.DailyBonusManager.GetSecondsTillTheNextReward() ?? -1;
            public static bool IsNextRewardBonus() => IxvotraProfileManager.UserData?.DailyBonusManager.IsNextRewardBonus() == true;
        }

        public static class Profile
        {
            /// <summary>
            /// The callback is optional and passed on as null when omitted.
            /// </summary>
            public static void Restart(Action callback = null)
            {
                IxvotraProfileManager.ClearAndRestartProfile(callback);
            }
        
            public static void ResetScripts()
            {
                IxvotraProfileManager.ResetScripts();
            }

            public static void ResetGameEventsAndOffers()
            {
                IxvotraProfileManager.ResetGameEventsAndOffers();
            }
            
            /// <summary>
            /// Passes on which of the two conflicting profile versions to keep.
            /// </summary>
            public static void SolveConflict(ConflictsManager.VersionType selectedVersion)
            {
                IxvotraProfileManager.SolveConflict(selectedVersion);
            }

            public static Data.SmartObjects.Payments GetPaymentsInfo() => IxvotraProfileManager.GetPaymentsInfo();

            /// <summary>
            /// A subscription made before the profile exists is dropped after a log message;
            /// subscribe again once the profile is loaded.
            /// </summary>
            public static void SubscribeForFieldUpdate(string path, ParentBaseData.OnFieldChangedDelegate callback)
            {
                if (IxvotraProfileManager.Profile != null)
                    IxvotraProfileManager.Profile.SubscribeForFieldUpdate(path, callback);
                else
                    Debug.LogError("Profile is not ready yet");
            }

            /// <summary>
            /// Mirrors SubscribeForFieldUpdate, including logging and doing nothing when there is
            /// no profile.
            /// </summary>
            public static void UnsubscribeFromFieldUpdate(string path, ParentBaseData.OnFieldChangedDelegate callback)
            {
                if (IxvotraProfileManager.Profile != null)
                    IxvotraProfileManager.Profile.UnsubscribeFromFieldUpdate(path, callback);
                else
                    Debug.LogError("Profile is not ready yet");
            }

            /// <summary>
            /// Getters return 0 without a profile, so a 0 does not tell a missing profile from a
            /// real zero.
            /// </summary>
            public static class AdsInfo
            {
                public static float InterstitialAdsPeriod
                {
                    get => IxvotraProfileManager.Profile?.AdsInfo.InterstitialAdsPeriod ?? 0;
                    set
                    {
                        if (IxvotraProfileManager.Profile != null)
                            IxvotraProfileManager.Profile.AdsInfo.InterstitialAdsPeriod = value;
                        else
                            Debug.LogError("Profile is not ready yet");
                    }
                }

                public static double RevenueToday
                {
                    get => IxvotraProfileManager.Profile?.AdsInfo.RevenueToday ?? 0;
                    set
                    {
                        if (IxvotraProfileManager.Profile != null)
                            IxvotraProfileManager.Profile.AdsInfo.RevenueToday = value;
                        else
                            Debug.LogError("Profile is not ready yet");
                    }
                }

                public static double RevenueTotal
                {
                    get => IxvotraProfileManager.Profile?.AdsInfo.RevenueTotal ?? 0;
                    set
                    {
                        if (IxvotraProfileManager.Profile != null)
                            IxvotraProfileManager.Profile.AdsInfo.RevenueTotal = value;
                        else
                            Debug.LogError("Profile is not ready yet");
                    }
                }
            }

            /// <summary>
            /// Fallbacks without a profile: null for strings, -1 for numbers, true for IsNewUser
            /// and DontDisturb. Session, ProfileId, DeviceId, InstallVersion, TimeSinceInstall,
            /// TimeSincePurchase and Country have no setter.
            /// </summary>
            public static class GeneralInfo
            {
                public static string TrafficSource {
                    get => IxvotraProfileManager.Profile?.GeneralInfo.TrafficSource;
                    set
                    {
                        if (IxvotraProfileManager.Profile != null)
                            IxvotraProfileManager.Profile.GeneralInfo.TrafficSource = value;
                        else
                            Debug.LogError("Profile is not ready yet");
                    }
                }
            
                public static string TrafficCampaign {
                    get => IxvotraProfileManager.Profile?.GeneralInfo.TrafficCampaign;
                    set
                    {
                        if (IxvotraProfileManager.Profile != null)
                            IxvotraProfileManager.Profile.GeneralInfo.TrafficCampaign = value;
                        else
                            Debug.LogError("Profile is not ready yet");
                    }
                }

                /// <summary>
                /// -1 stands for a missing profile in both Level and TutorialStep.
                /// </summary>
                public static int Level
                {
                    get => IxvotraProfileManager.Profile?.GeneralInfo.Level ?? -1;
                    set
                    {
                        if (IxvotraProfileManager.Profile != null)
                            IxvotraProfileManager.Profile.GeneralInfo.Level = value;
                        else
                            Debug.LogError("Profile is not ready yet");
                    }
                }
            
                public static int TutorialStep
                {
                    get => IxvotraProfileManager.Profile?.GeneralInfo.TutorialStep ?? -1;
                    set
                    {
                        if (IxvotraProfileManager.Profile != null)
                            IxvotraProfileManager.Profile.GeneralInfo.TutorialStep = value;
                        else
                            Debug.LogError("Profile is not ready yet");
                    }
                }

                /// <summary>
                /// Read-only here; the session count comes from the profile alone.
                /// </summary>
                public static int Session => IxvotraProfileManager.Profile?.GeneralInfo.Session ?? -1;

                public static bool IsNewUser
                {
                    // Without a profile the user is reported as new.
                    get => IxvotraProfileManager.Profile?.GeneralInfo.IsNewUser ?? true;
                    set
                    {
                        if (IxvotraProfileManager.Profile != null)
                            IxvotraProfileManager.Profile.GeneralInfo.IsNewUser = value;
                        else
                            Debug.LogError("Profile is not ready yet");
                    }
                }

                public static bool DontDisturb
                {
                    // Without a profile the flag reads true.
                    get => IxvotraProfileManager.Profile?.GeneralInfo.DontDisturb ?? true;
                    set
                    {
                        if (IxvotraProfileManager.Profile != null)
                            IxvotraProfileManager.Profile.GeneralInfo.DontDisturb = value;
                        else
                            Debug.LogError("Profile is not ready yet");
                    }
                }

                public static string ProfileId => IxvotraProfileManager.Profile?.GeneralInfo.ProfileId;

                public static string DeviceId => IxvotraProfileManager.Profile?.GeneralInfo.DeviceId;
                
                public static string CustomId {
                    get => IxvotraProfileManager.Profile?.GeneralInfo.CustomId;
                    set
                    {
                        if (IxvotraProfileManager.Profile != null)
                            IxvotraProfileManager.Profile.GeneralInfo.CustomId = value;
                        else
                            Debug.LogError("Profile is not ready yet");
                    }
                }

                public static string InstallVersion => IxvotraProfileManager.Profile?.GeneralInfo.InstallVersion;
                public static int TimeSinceInstall => IxvotraProfileManager.Profile?.GeneralInfo.TimeSinceInstall ?? -1;
                public static int TimeSincePurchase => IxvotraProfileManager.Profile?.GeneralInfo.TimeSincePurchase ?? -1;

                /// <summary>
                /// Reads UserData, not Profile, so it can be set or null independently of its
                /// neighbours.
                /// </summary>
                public static Language SystemLanguage => IxvotraProfileManager.UserData?.Language;

                public static string Country => IxvotraProfileManager.Profile?.GeneralInfo.Country;
            }

            /// <summary>
            /// Items and Currencies are whole Inventory objects; their setters replace the object,
            /// not single entries.
            /// </summary>
            public static class Inventories
            {
                public static Inventory Items
                {
                    get => IxvotraProfileManager.Profile?.Inventories.Items;
                    set
                    {
                        if (IxvotraProfileManager.Profile != null)
                            IxvotraProfileManager.Profile.Inventories.Items = value;
                        else
                            Debug.LogError("Profile is not ready yet");
                    }
                }

                public static Inventory Currencies
                {
                    get => IxvotraProfileManager.Profile?.Inventories.Currencies;
                    set
                    {
                        if (IxvotraProfileManager.Profile != null)
                            IxvotraProfileManager.Profile.Inventories.Currencies = value;
                        else
                            Debug.LogError("Profile is not ready yet");
                    }
                }
            
                /// <summary>
                /// -1 means there is no user data, which sets it apart from a real count of 0.
                /// </summary>
                public static int GetTotalAmountOfItems(Item item) => IxvotraProfileManager.UserData?.InventoryManager.GetTotalAmountOfItems(item) ?? -1;
                /// <summary>
                /// Spends a whole Price through the same RemoveItems method the single-item
                /// overload uses; -1 means no user data.
                /// </summary>
                public static int RemovePrice(Price price) => IxvotraProfileManager.UserData?.InventoryManager.RemoveItems(price) ?? -1;
                /// <summary>
                /// Missing user data reads as not enough.
                /// </summary>
                public static bool HaveEnoughItems(Price price) => IxvotraProfileManager.UserData?.InventoryManager.HaveEnoughItems(price) == true;
                
                /// <returns>Returns removed amount</returns>
                public static int RemoveItems(Item item, int amount) => IxvotraProfileManager.UserData?.InventoryManager.RemoveItems(item, amount) ?? -1;
                /// <returns>Returns Added amount</returns>
                public static int AddItems(Item item, int amount) => IxvotraProfileManager.UserData?.InventoryManager.AddItems(item, amount) ?? -1;
                /// <returns>Returns Added amount</returns>
                public static int AddReward(Reward reward) => IxvotraProfileManager.UserData?.InventoryManager.AddReward(reward) ?? -1;
            }
        }

        public static class Analytics
        {
            /// <summary>
            /// The full name is needed because inside LiveOps the name Analytics refers to this
            /// nested class, not the Elrolix.Analytics namespace. prms may be left null.
            /// </summary>
            public static void SendEvent(string name, Dictionary<string, object> prms = null)
            {
                Elrolix.Analytics.Manager.SendEvent(name, prms);
            }

            public static SmartList<SegmentInfo> GetSegmentsInfo()
            {
                return IxvotraProfileManager.GetSegmentsInfo();
            }

            public static bool IsInSegment(SegmentOption segment)
            {
                // Missing user data counts as not being in the segment.
                return IxvotraProfileManager.UserData?.IsInSegment(segment) == true;
            }
        }

        public static class General
        {
            /// <summary>
            /// The data object is passed along with the listener; ConditionUnsubscribe takes only
            /// that data and listener, not the logic or pass type.
            /// </summary>
            public static void ConditionSubscribe(Logic conditionLogic, object data, IConditionsListener listener, PassType passType)
            {
                IxvotraProfileManager.Subscribe(conditionLogic, data, listener, passType);
            }

            public static void ConditionUnsubscribe(object data, IConditionsListener listener)
            {
                IxvotraProfileManager.Unsubscribe(data, listener);
            }

            /// <summary>
            /// Checks a condition once and returns the result, without registering a listener.
            /// </summary>
            public static PassType CanPassCondition(Logic condition)
            {
                return IxvotraProfileManager.CanPassCondition(condition);
            }
        
            /// <summary>
            /// Internal, so only this assembly can start scripts by id or name; the string result
            /// comes from the manager unchanged.
            /// </summary>
            internal static string RunScript(string scriptId, VisualScripting.OnExitDelegatePublic onExit, Dictionary<string, object> inputs)
            {
                return IxvotraProfileManager.RunScriptById(scriptId, onExit, inputs);
            }
        
            internal static string RunScriptByName(string scriptName, VisualScripting.OnExitDelegatePublic onExit, Dictionary<string, object> inputs)
            {
                return IxvotraProfileManager.RunScriptByName(scriptName, onExit, inputs);
            }

            /// <summary>
            /// Goes to VisualScripting.Controller, not the profile manager, so it does not depend
            /// on profile state here.
            /// </summary>
            public static VisualScripting.ScriptNode GetScriptById(string scriptId)
            {
                return VisualScripting.Controller.GetScriptById(scriptId);
            }
            
            /// <summary>
            /// instantInvoke is passed through unchanged to the manager.
            /// </summary>
            public static void SubscribeForConditions<T>(ConditionalTemplatesManager.OnConditionChangedDelegate<T> callback, bool instantInvoke) where T : ConditionalTemplate
            {
                IxvotraProfileManager.SubscribeForConditions(callback, instantInvoke);
            }
            
            public static void UnsubscribeFromConditions<T>(ConditionalTemplatesManager.OnConditionChangedDelegate<T> callback) where T : ConditionalTemplate
            {
                IxvotraProfileManager.UnsubscribeFromConditions(callback);
            }

            public static List<T> GetAllActiveConditionalTemplates<T>() where T : ConditionalTemplate
            {
                return IxvotraProfileManager.GetAllActiveConditionalTemplates<T>();
            }
        }

        public static class ABTests
        {
            /// <summary>
            /// Pairs a test with the variant it uses and whether it has finished; the full Models
            /// path is needed because Analytics here would mean the nested LiveOps.Analytics class.
            /// </summary>
            public class TestData
            {
                public Models.SmartObjects.Analytics.ABTest AbTest;
                public Models.SmartObjects.Analytics.ABTestVariant Variant;
                public bool Finished;
            }
            
            public static List<TestData> GetAllTests()
            {
                return IxvotraProfileManager.GetAllTests();
            }

            /// <summary>
            /// Passes the chosen test and variant straight to the manager.
            /// </summary>
            public static void StartABTestManually(Models.SmartObjects.Analytics.ABTest abTest,
                Models.SmartObjects.Analytics.ABTestVariant abTestVariant)
            {
                IxvotraProfileManager.StartABTest(abTest, abTestVariant);
            }
        }

        public static class Ads
        {
            /// <summary>
            /// None is 0, so an unset AdType is None.
            /// </summary>
            public enum AdType
            {
                None,
                Rewarded,
                Interstitial,
                Custom,
            }
            
            /// <summary>
            /// Passes the ad type, revenue amount and placement to the manager unchanged.
            /// </summary>
            public static void TrackRevenue(AdType type, double revenue, string placement)
            {
                IxvotraProfileManager.TrackRevenue(type, revenue, placement);
            }
        }
    }
}
