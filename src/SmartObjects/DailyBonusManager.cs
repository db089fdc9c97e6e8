/*
 * Chooses one active daily bonus for the user and tracks day-by-day reward claims against it. Each
 * bonus in DataManager.LiveOps.DailyBonuses is subscribed to conditions. Bonuses that pass queue
 * in _availableDailyBonuses, and the first becomes ActiveDailyBonus when none is set. Progress
 * lives in LiveOpsInfo as a claimed count plus the time of the last claim. CheckBonusProgress runs
 * on activation and on each day change: it applies the type's reset rule, then raises a
 * reward-available event if a claim is allowed.
 */
using System;
using System.Collections.Generic;
using Elrolix.Data.SmartObjects;
using Elrolix.Models.SmartObjects;
using Elrolix.Server;
using Elrolix.Models.LiveOps;

namespace Elrolix.SmartObjects
{ 
	internal class DailyBonusManager: IConditionsListener
	{ 
		private UserData _userData;
		private LiveOpsInfo _liveOpsInfo;
		private List<DailyBonus> _availableDailyBonuses = new List<DailyBonus>();

		public DailyBonusManager(UserData userData)
		{
			_userData = userData;
			_liveOpsInfo = _userData.Profile.LiveOpsInfo;
		}

		public void Init()
		{
			// A bonus kept from the saved profile is dropped only if its condition now evaluates
			// False; a null condition or any other result keeps it.
			if (_liveOpsInfo.ActiveDailyBonus != null)
			{
				if(_liveOpsInfo.ActiveDailyBonus.Condition?.CanPass(_userData) == Models.SmartObjects.Conditions.PassType.False)
					_liveOpsInfo.ActiveDailyBonus = null;
				else
					CheckBonusProgress();
			}
			
			SubscribeForDailyBonuses();
		}

		public void Clear()
		{
			UnsubscribeFromDailyBonuses();
		}

		private void SubscribeForDailyBonuses()
		{
			foreach(var dailyBonus in DataManager.LiveOps.DailyBonuses)
			{
				// Starting at False means only bonuses that pass are reported; failing ones stay
				// silent until they pass.
				_userData.ConditionsManager.Subscribe(dailyBonus.Condition, dailyBonus, this, Models.SmartObjects.Conditions.PassType.False);
			}

			ElrolixTimer.SubscribeForDayChanged(CheckBonusProgress);
		}

		private void CheckBonusProgress()
		{
			if (!IsBonusAvailable())
				return;
			
			switch (_liveOpsInfo.ActiveDailyBonus.Type)
			{
				case DailyBonusType.CollectAllToReset:
					if (IsEverythingCollected() && CanClaimNextReward())
						ResetBonus();
					break;
			
				// For example, a last claim on day 100 and today being day 102 gives 2, meaning a
				// day was missed, so progress restarts.
				case DailyBonusType.SkipToReset:
					if (GetDaysFromLastCollection() >= 2 || 
					    (IsEverythingCollected() && CanClaimNextReward()))
						ResetBonus();
					break;
			
				case DailyBonusType.CalendarReset:
					if (IsNewMonthStarted())
						ResetBonus();
					break;
				
				case DailyBonusType.SkipToResetCurrentWeek:
					if (IsEverythingCollected() && CanClaimNextReward())
						ResetBonus();
					// reset to the start of the current week
					else if (GetDaysFromLastCollection() >= 2)
						ResetBonusCurrentWeek();
					break;
				
				default:
					throw new ArgumentOutOfRangeException();
			}

			// A reset sets the claim time to zero, which makes a claim possible at once, so this
			// event follows any reset.
			if (CanClaimNextReward())
			{
				var reward = GetNextReward();
				var number = GetNextRewardNumber();
				InternalEvents.DailyBonus.InvokeDailyRewardAvailable(reward, number);
			}
		}

        private bool IsEverythingCollected()
        {
	        var nextReward = GetNextRewardNumber();
            // With 7 rewards and a bonus reward, collecting 8 makes the next number 9, which is
            // beyond the end. A null reward array compares as false.
            return nextReward > GetAllRewards()?.Length + (_liveOpsInfo.ActiveDailyBonus.BonusReward != null ? 1 : 0);
        }

        private bool IsNewMonthStarted()
        {
	        var lastCollectionDate = IxvotraTime.EPOCH_START.AddSeconds(_liveOpsInfo.DailyRewardCollectTime);
	        var currentDate = IxvotraTime.GetAdminDate();
	        return currentDate.Year > lastCollectionDate.Year || currentDate.Month > lastCollectionDate.Month;
        }

        private void ResetBonus()
		{
			_liveOpsInfo.DailyRewardCollected = 0;
			_liveOpsInfo.DailyRewardCollectTime = 0;
		}

        private void ResetBonusCurrentWeek()
        {
	        // Rounds the count down to a multiple of 7: 10 claimed becomes 7, so the next reward
	        // is number 8, the first of the second week.
	        _liveOpsInfo.DailyRewardCollected -= _liveOpsInfo.DailyRewardCollected % 7;
	        _liveOpsInfo.DailyRewardCollectTime = 0;
        }

        private int GetDaysFromLastCollection()
        {
	        var currentDay = IxvotraTime.GetAdminDay();
	        // Gives a whole-day count; a claim time of 0 after a reset gives day 0.
	        var lastCollectionDay = _liveOpsInfo.DailyRewardCollectTime / IxvotraTime.SECONDS_IN_A_DAY;
	        return currentDay - lastCollectionDay;
        }

        private void UnsubscribeFromDailyBonuses()
		{
			foreach(var dailyBonus in DataManager.LiveOps.DailyBonuses)
			{
				_userData.ConditionsManager.Unsubscribe(dailyBonus, this);
			}
			
			ElrolixTimer.UnsubscribeFromDayChanged(CheckBonusProgress);
		}

		public void ConditionPassed(object data)
		{
			var dailyBonus = data as DailyBonus;
			_availableDailyBonuses.Add(dailyBonus);
			CheckBonus();
		}

		public void ConditionFailed(object data)
		{
			var dailyBonus = data as DailyBonus;
			_availableDailyBonuses.Remove(dailyBonus);
			// Only losing the active bonus triggers a switch, and the replacement is the
			// earliest-passed bonus still in the list.
			if (_liveOpsInfo.ActiveDailyBonus == dailyBonus)
			{
				_liveOpsInfo.ActiveDailyBonus = null;
				CheckBonus();
			}
		}

		private void CheckBonus()
		{
			var foundDailyBonus = _availableDailyBonuses.Count > 0
				? _availableDailyBonuses[0]
				: null;
			
			// A bonus that passes while another is active just waits in the list.
			if (foundDailyBonus != null && _liveOpsInfo.ActiveDailyBonus == null)
			{
				_liveOpsInfo.ActiveDailyBonus = foundDailyBonus;
				CheckBonusProgress();     // check if you can claim the reward already
			}
		}

		public Reward[] GetAllRewards()
		{
			return _liveOpsInfo.ActiveDailyBonus?.Rewards;
		}

		public Reward ClaimNextReward()
		{
			if (!CanClaimNextReward())
				return null;
			
			var reward = GetNextReward();
			// Stored in whole seconds. Claims compare only the day part, so the next claim opens
			// at the next day boundary.
			_liveOpsInfo.DailyRewardCollectTime = (int)IxvotraTime.GetAdminTime();
			_liveOpsInfo.DailyRewardCollected++;
			
			return reward;
		}

		public bool IsNextRewardBonus()
		{
			var rewards = GetAllRewards();
			return GetNextRewardNumber() > rewards.Length;
		}

		public Reward GetNextReward()
		{
			var rewards = GetAllRewards();
			if (IsNextRewardBonus())
				return _liveOpsInfo.ActiveDailyBonus.BonusReward;

			// Reward numbers start at 1, so number 5 reads rewards[4].
			return rewards[GetNextRewardNumber() - 1];
		}

		public int GetNextRewardNumber()
		{
			// Buttons are indexed from 1, not 0, so if we've collected 4, next button will be 5
			return _liveOpsInfo.DailyRewardCollected + 1;
		}

		public bool CanClaimNextReward()
		{
			if (!IsBonusAvailable())
				return false;
            
			var day = _liveOpsInfo.DailyRewardCollectTime / IxvotraTime.SECONDS_IN_A_DAY;
			return IxvotraTime.GetAdminDay() > day;
		}

		public int GetSecondsTillTheNextReward()
		{
			// Does not check for an active bonus. It returns 0 if a claim is possible now and -1
			// if the stored claim day is after today. Otherwise it returns the seconds to the next
			// day: with a day of D seconds and the time at 3D + 100, that is D - 100.
			var day = _liveOpsInfo.DailyRewardCollectTime / IxvotraTime.SECONDS_IN_A_DAY;
			var seconds = (int) IxvotraTime.GetAdminTime();
			var today = seconds / IxvotraTime.SECONDS_IN_A_DAY;
			if (today > day)
				return 0;
			if (today < day)
				return -1;
			return (today + 1) * IxvotraTime.SECONDS_IN_A_DAY - seconds;
		}

		public bool IsBonusAvailable()
		{
			return _liveOpsInfo.ActiveDailyBonus != null;
		}
	}
}
