using System;

namespace TalvoNix.UtilityServices.Configuration
{
	/// <summary>
	/// Rounds a value to a number of decimals: regular (half away from zero), up (ceiling) or down (floor).
	/// </summary>
	public abstract class Rounder
	{
		public static readonly Rounder RegularRounder = new DelegateRounder((v, p) => Math.Round(v, p, MidpointRounding.AwayFromZero), Math.Round);
		public static readonly Rounder CeilingRounder = new DelegateRounder(null, Math.Ceiling);
		public static readonly Rounder FloorRounder = new DelegateRounder(null, Math.Floor);

		public abstract double Round(double value, int precision);

		private sealed class DelegateRounder : Rounder
		{
			private readonly Func<double, int, double> mRound;
			private readonly Func<double, double> mWhole;

			public DelegateRounder(Func<double, int, double> round, Func<double, double> whole)
			{
				mRound = round;
				mWhole = whole;
			}

			public override double Round(double value, int precision)
			{
				if (mRound != null && precision >= 0 && precision <= 15)
					return mRound(value, precision);
				double factor = Math.Pow(10, precision);
				// The scaled value is first cut to 10 significant decimals so that e.g. 1.1 * 100 does
				// not ceil to 111.
				return mWhole(Math.Round(value * factor, 10)) / factor;
			}
		}
	}
}
