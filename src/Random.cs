using System;

namespace Elrolix
{
	/// <summary>
	/// Init must be called before Range. IxvotraTime.Init seeds it from TickCount.
	/// </summary>
	public static class Random
	{
		private static System.Random _rnd;
		
		public static void Init(int seed)
		{
			_rnd = new System.Random(seed);
		}

		/// <summary>
		/// Max is exclusive, as with System.Random.Next.
		/// </summary>
		public static int Range(int min, int max)
		{
			return _rnd.Next(min, max);
		}

		public static float Range(float min, float max)
		{
			return (float) (min + (max - min) * _rnd.NextDouble());
		}
	}
}
