/*
 * Keeps a server clock by pairing a server UTC timestamp with the Environment.TickCount value read
 * when it arrived, then adding elapsed ticks on each query. Init seeds that pair from the device
 * clock and records the local-to-UTC offset. SynchTimeFromServer later replaces the pair and, on
 * its first call after Init, records how many seconds the clock jumped. Admin and game times shift
 * server time either by the local offset or by an hour offset taken from time settings or config.
 * The delegate hooks can replace either date.
 */
using System;
using Elrolix.Dictionaries;
using Elrolix.Models.SmartObjects;
using Elrolix.Server;

namespace Elrolix
{
	public static class IxvotraTime
	{
		internal static System.DateTime EPOCH_START = new System.DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc);
		
		public const int SECONDS_IN_AN_HOUR = 3600;
		public const int SECONDS_IN_A_DAY = 3600 * 24;

		/// <summary>
		/// When set, these return the date outright and the synchronized clock is not consulted.
		/// </summary>
		public static Func<System.DateTime> OnGetServerDateRequested;
		public static Func<System.DateTime> OnGetAdminDateRequested;

		public static System.Action OnTimeSynchronizedWithServer;
		
		private static System.DateTime synchServerDateUTC;
		private static long synchTickCountMs = 0;
		private static long synchServerTimeUTCMs = 0;

		private static bool isTimeSynchronized;
		public static bool IsTimeSynchronized => isTimeSynchronized;

		public static int SynchShiftSeconds { get; private set; }
		private static TimeSpan timeDiff;
		
		internal static void SynchTimeFromServer(long serverUTCTimeMS)
		{
			// Zero is ignored: the previous sync, the flag and the event all stay untouched.
			if (serverUTCTimeMS == 0)
				return;

			var wasSynchronized = isTimeSynchronized;
			
			// Read before the pair is replaced so the difference is the jump; a device clock 100 s
			// behind the server gives SynchShiftSeconds 100.
			var serverTimeBeforeSynch = (long)GetServerTime();
			SynchTimeFromServerPrivate(serverUTCTimeMS);
			
			isTimeSynchronized = true;
			
			// Only the first sync after Init records the shift; later syncs keep that value.
			if (!wasSynchronized)
				SynchShiftSeconds = (int)((long)GetServerTime() - serverTimeBeforeSynch);
			
			OnTimeSynchronizedWithServer?.Invoke();
		}
	
		private static void SynchTimeFromServerPrivate(long serverUTCTimeMS)
		{
			synchTickCountMs = GetCurrentTicks();
			synchServerTimeUTCMs = serverUTCTimeMS;
			synchServerDateUTC = EPOCH_START.AddMilliseconds(synchServerTimeUTCMs);
		}

		private static int GetCurrentTicks() => Environment.TickCount;

		private static long GetMSPassed()
		{
			var passedMS = GetCurrentTicks() - synchTickCountMs;
			// Subtracting 2 * Int32.MinValue adds 2^32. Synch at 2147483000 and now -2147483000
			// gives -4294966000 + 4294967296 = 1296 ms.
			while (passedMS < 0) // jump from Int32.MaxValue to Int32.MinValue
				passedMS -= 2L * Int32.MinValue;

			return passedMS;
		}

		public static void Init()
		{
			isTimeSynchronized = false;
			SynchShiftSeconds = 0;

			// Captured once, so an offset change after Init, such as daylight saving, is not seen.
			timeDiff = DateTime.Now - DateTime.UtcNow;
			
			// Until the server answers, server time follows the device clock.
			SynchTimeFromServerPrivate((long)(DateTime.UtcNow - EPOCH_START).TotalMilliseconds);
			
			Random.Init(Environment.TickCount);
		}
		
		/// <summary>
		/// Whole days by integer division: 90000 s gives day 1.
		/// </summary>
		public static int GetServerDay() => (int)(GetServerTime() / SECONDS_IN_A_DAY);
		public static int GetAdminDay() => (int)(GetAdminTime() / SECONDS_IN_A_DAY);

		public static System.DateTime ConvertFromSecondsToDateTime(ulong seconds)
		{
			return EPOCH_START.AddSeconds(seconds);
		}
		
		public static System.DateTime ConvertFromSecondsToDateTimeLocal(ulong seconds)
		{
			return EPOCH_START.AddSeconds(seconds + timeDiff.TotalSeconds);
		}
		
		public static System.DateTime ConvertFromSecondsToDateTimeGame(ulong seconds)
		{
			// Settings with UseLocalTime apply the device offset, otherwise GameTimeOffset is in
			// hours (3 gives +10800 s). Without settings the result is plain UTC; unlike
			// GetAdminDate there is no config fallback.
			var timeSettings = Storage.GetTimeSettings();
			double diff = 0;
			if (timeSettings != null)
			{
				if (timeSettings.UseLocalTime)
					diff = timeDiff.TotalSeconds;
				else
					diff = timeSettings.GameTimeOffset * IxvotraTime.SECONDS_IN_AN_HOUR;
			}
			
			return EPOCH_START.AddSeconds(seconds + diff);
		}

		public static ulong ConvertFromDateTimeToSeconds(System.DateTime dateTime)
		{
			// The cast truncates fractional seconds.
			return (ulong)(dateTime - EPOCH_START).TotalSeconds;
		}
		
		public static ulong GetServerTime()
		{
			// Integer division drops the milliseconds.
			return GetServerTimeMs() / 1000;
		}
		
		public static ulong GetAdminTime()
		{
			return GetAdminTimeMs() / 1000;
		}
		
		public static ulong GetAdminTime(System.DateTime date)
		{
			return GetAdminTimeMs(date) / 1000;
		}
		
		public static ulong GetServerTimeMs()
		{
			return (ulong) (GetServerDate() - EPOCH_START).TotalMilliseconds;
		}

		private static ulong GetAdminTimeMs()
		{
			return GetAdminTimeMs(GetAdminDate());
		}

		private static ulong GetAdminTimeMs(DateTime date)
		{
			return (ulong) (date - EPOCH_START).TotalMilliseconds;
		}

		public static DateTime GetServerDate()
		{
			if (OnGetServerDateRequested != null)
				return OnGetServerDateRequested.Invoke();

			return synchServerDateUTC.AddMilliseconds(GetMSPassed());
		}

		public static DateTime GetAdminDate()
		{
			if (OnGetAdminDateRequested != null)
				return OnGetAdminDateRequested.Invoke();

			// Config comes from the current user's store when a user is loaded, else from the
			// shared smart config; either chain may yield null.
			var userData = DataManager.GetCurrentUserData();
			TimeConfig config;
 
			if (userData == null) 
				config = DataManager.SmartObjects.SmartConfig?.Get()?.Time;
			else
				config = userData.StoreManager?.SmartConfig?.Time;

			// Storage settings take precedence over config, and both offsets are whole hours added
			// to server time.
			var settings = Storage.GetTimeSettings();
			if (settings != null)
			{
				if (settings.UseLocalTime)
					return GetServerDate().Add(timeDiff);

				return GetServerDate().AddHours(settings.GameTimeOffset);
			}
			
			if (config != null)
			{
				if (config.UseLocalTime)
					return GetServerDate().Add(timeDiff);

				return GetServerDate().AddHours(config.UTCTimeOffset);
			}

			return GetServerDate();
		}

		public static ulong GetTimeLeft(ulong completeTime)
		{
			var currentTime = GetServerTime();
			// A past complete time gives 0 instead of wrapping the unsigned subtraction; equal
			// times also give 0.
			if (currentTime > completeTime)
				return 0;
				
			return completeTime - currentTime;
		}
	}
}
