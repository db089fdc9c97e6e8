/*
 * Routes library log messages to per-level subscribers and to the Unity console. Each call first
 * invokes the callbacks registered for that exact level, whatever the threshold, then prints to
 * Unity only if the level is at or above the one set by SetLevel and printing was not turned off.
 * Subscriber storage is a static array shared by all callers.
 */
using System;
using UnityEngine;

namespace Elrolix
{
public static class IxvotraLogger
	{
		public enum Level
		{
			Off = 0,
			Verbose = 1,
			Debug = 2,
			Info = 3,
			Warn = 4,
			Error = 5
		}

		public delegate void LoggerDelegate(Level level, string message);

		/// <summary>
		/// One slot per enum value, indexed by (int)level; this relies on the values running 0 to 5
		/// with no gaps. Slots stay null until the first subscription for that level.
		/// </summary>
		private static readonly CallbackHolder[] _loggerCallbacks = new CallbackHolder[Enum.GetValues(typeof(Level)).Length];

		private class CallbackHolder
		{
			public LoggerDelegate Callback;
		}

		private static Level _level = Level.Debug;

		public static void SubscribeForLogs(Level level, LoggerDelegate eventCallback)
		{
			var holder = _loggerCallbacks[(int)level] ?? (_loggerCallbacks[(int)level] = new CallbackHolder());
			holder.Callback += eventCallback;
		}

		public static void UnsubscribeFromLogs(Level level, LoggerDelegate eventCallback)
		{
			var holder = _loggerCallbacks[(int)level];
			if (holder != null)
            {
				holder.Callback -= eventCallback;
            }
		}

		public static void SetLevel(Level level)
		{
			_level = level;
		}

		public static void Verbose(string message)
		{
			Log(Level.Verbose, message);
		}

		public static void Debug(string message)
		{
			Log(Level.Debug, message);
		}

		public static void Info(string message)
		{
			Log(Level.Info, message);
		}

		public static void Warning(string message)
		{
			Log(Level.Warn, message);
		}

		public static void Critical(string message, bool print = true)
		{
			Log(Level.Error, message, print);
		}

		private static void Log(Level lvl, string message, bool print = true)
		{
			CallSubscribers(lvl, message);
			
			// With the default threshold Debug, a Verbose message (1 < 2) reaches subscribers but
			// is not printed.
			if (lvl < _level || _level == Level.Off)
            {
				return;
            }
			if (!print)
				return;

			// The prefix is added after subscribers run, so they receive the bare message.
			message = "<Elrolix> " + message;

			switch (lvl)
			{
				case Level.Error:
					UnityEngine.Debug.LogError(message);
					return;
				case Level.Warn:
					UnityEngine.Debug.LogWarning(message);
					return;
				case Level.Info:
					UnityEngine.Debug.Log(message);
					return;
				default:
					UnityEngine.Debug.Log(message);
					break;
			}
		}

		private static void CallSubscribers(Level level, string message)
        {
			var callback = _loggerCallbacks[(int)level];
			callback?.Callback?.Invoke(level, message);
		}
	}
}
