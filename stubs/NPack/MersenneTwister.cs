// Stand-in for the NPack library's random generator (NPack.MersenneTwister): a full MT19937 generator
// behind System.Random's NextDouble and Next(max) / Next(min, max), so the same seed gives the same sequence.
using System;

namespace NPack
{
	public class MersenneTwister : Random
	{
		const int N = 624;
		const int M = 397;
		const uint MatrixA = 0x9908b0dfU;
		const uint UpperMask = 0x80000000U;
		const uint LowerMask = 0x7fffffffU;

		readonly uint[] _mt = new uint[N];
		int _mti;

		/// <summary>Seeded from the clock.</summary>
		public MersenneTwister() : this(Environment.TickCount)
		{
		}

		public MersenneTwister(int seed)
		{
			Init(unchecked((uint)seed));
		}

		void Init(uint seed)
		{
			_mt[0] = seed;
			for (_mti = 1; _mti < N; _mti++)
			{
				_mt[_mti] = unchecked(1812433253U * (_mt[_mti - 1] ^ (_mt[_mti - 1] >> 30)) + (uint)_mti);
			}
		}

		/// <summary>The next 32 random bits (MT19937 with its tempering).</summary>
		uint NextUInt32()
		{
			uint y;
			if (_mti >= N)
			{
				int kk;
				for (kk = 0; kk < N - M; kk++)
				{
					y = (_mt[kk] & UpperMask) | (_mt[kk + 1] & LowerMask);
					_mt[kk] = _mt[kk + M] ^ (y >> 1) ^ ((y & 1U) != 0 ? MatrixA : 0U);
				}
				for (; kk < N - 1; kk++)
				{
					y = (_mt[kk] & UpperMask) | (_mt[kk + 1] & LowerMask);
					_mt[kk] = _mt[kk + (M - N)] ^ (y >> 1) ^ ((y & 1U) != 0 ? MatrixA : 0U);
				}
				y = (_mt[N - 1] & UpperMask) | (_mt[0] & LowerMask);
				_mt[N - 1] = _mt[M - 1] ^ (y >> 1) ^ ((y & 1U) != 0 ? MatrixA : 0U);
				_mti = 0;
			}
			y = _mt[_mti++];
			y ^= y >> 11;
			y ^= (y << 7) & 0x9d2c5680U;
			y ^= (y << 15) & 0xefc60000U;
			y ^= y >> 18;
			return y;
		}

		/// <summary>A number in [0, 1) with 53 random bits.</summary>
		public override double NextDouble()
		{
			uint a = NextUInt32() >> 5;
			uint b = NextUInt32() >> 6;
			return (a * 67108864.0 + b) * (1.0 / 9007199254740992.0);
		}

		protected override double Sample()
		{
			return NextDouble();
		}

		/// <summary>A number in [0, maxValue); 0 when maxValue is 0.</summary>
		public override int Next(int maxValue)
		{
			if (maxValue < 0)
			{
				throw new ArgumentOutOfRangeException("maxValue", "maxValue must not be negative");
			}
			return (int)(NextDouble() * maxValue);
		}

		/// <summary>A number in [minValue, maxValue); minValue when they are equal.</summary>
		public override int Next(int minValue, int maxValue)
		{
			if (minValue > maxValue)
			{
				throw new ArgumentOutOfRangeException("minValue", "minValue must not exceed maxValue");
			}
			return (int)(minValue + (long)(NextDouble() * ((long)maxValue - minValue)));
		}
	}
}
