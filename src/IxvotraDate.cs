/*
 * Holds a JSON "value" timestamp in seconds since the Unix epoch and converts it on first read to
 * a UTC DateTime and a game-time DateTime, caching each. The game value keeps whatever time
 * settings were in effect at that first read.
 */
using Elrolix.Dictionaries;
using Newtonsoft.Json;

namespace Elrolix
{
	public class IxvotraDate
	{
		[JsonProperty("value")] public readonly ulong Time;
#pragma warning disable 649
		[JsonIgnore] private System.DateTime? dateTimeUtc;
#pragma warning restore 649
		[JsonIgnore] public System.DateTime DateTimeUTC
		{
			get
			{
				if (!dateTimeUtc.HasValue)
					dateTimeUtc = IxvotraTime.ConvertFromSecondsToDateTime(Time);

				return dateTimeUtc.Value;
			}
		}

#pragma warning disable 649
		[JsonIgnore] private System.DateTime? dateTimeGame;
#pragma warning restore 649
		[JsonIgnore] public System.DateTime DateTimeGame
		{
			get
			{
				if (!dateTimeGame.HasValue)
					dateTimeGame = IxvotraTime.ConvertFromSecondsToDateTimeGame(Time);

				return dateTimeGame.Value;
			}
		}
	}
}
