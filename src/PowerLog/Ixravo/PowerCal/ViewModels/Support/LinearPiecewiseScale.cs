/*
 * Maps a value through a chain of straight-line pieces given as (domain, range) point pairs. The
 * constructor splits the pairs into parallel Domain and Range arrays, checks that each runs in one
 * direction, then pads both ends with cap points so values outside the given domain still fall in
 * a piece. Scale asks BSearch for the piece whose domain ends bracket the value and interpolates
 * between its two range ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Ixravo.PowerCal.ViewModels.Interfaces;

namespace Ixravo.PowerCal.ViewModels.Support
{
	public class LinearPiecewiseScale : IScale
	{
		private enum OffscreenTreatments
		{
			OneStepBeyond,
			AnythingOffscreenLiesOnEdge
		}

		/// <summary>
		/// Not reassigned in this class, so every instance gets half-step caps with infinite outer
		/// domain points.
		/// </summary>
		private OffscreenTreatments OffscreenHandling = OffscreenTreatments.AnythingOffscreenLiesOnEdge;
		private readonly double[] Domain;
		private readonly double[] Range;
		private readonly int PieceCount;
		private readonly int DomainAscendDirection;
		private readonly int RangeAscendDirection;

		public LinearPiecewiseScale( IEnumerable<Tuple<double, double>> domainRangePiecewisePairs )
		{
			Domain = domainRangePiecewisePairs.Select(d => d.Item1).ToArray();
			Range = domainRangePiecewisePairs.Select(d => d.Item2).ToArray();
			// A single pair leaves nothing to compare and GetLinearity throws; these first
			// directions also steer GetDomainCap below.
			DomainAscendDirection = GetLinearity(Domain, 0);
			RangeAscendDirection = GetLinearity(Range, 0);
			if (DomainAscendDirection == 0)
			{
				throw new ArgumentException("Domain piece must be in order!");
			}

			if (RangeAscendDirection == 0)
			{
				throw new ArgumentException("Range piece must be in order!");
			}

			// Replaces Domain and Range with padded arrays. Example: pairs (0,0),(10,100),(20,200)
			// give Domain [-inf,-5,0,10,20,25,+inf] and Range [-50,-50,0,100,200,250,250], so
			// PieceCount is 7, the point count.
			PieceCount = FillDomainAndRange(ref Domain, ref Range);
			// Passing first = 1 skips the outermost point at each end, leaving the infinite caps
			// out of the check.
			DomainAscendDirection = GetLinearity(Domain);
			RangeAscendDirection = GetLinearity(Range);

			if (DomainAscendDirection == 0)
			{
				throw new ArgumentException("Domain piece must be in order!");
			}

			if (RangeAscendDirection == 0)
			{
				throw new ArgumentException("Range piece must be in order!");
			}
		}

		public double Scale(double v)
		{
			int pieceEnd = BSearch(v);
			int pieceStart = pieceEnd - 1;
			double s0 = Domain[pieceStart];
			double s1 = Domain[pieceEnd];
			double r0 = Range[pieceStart];
			double r1 = Range[pieceEnd];
			// The descending form measures from s1 and subtracts from 1, giving the same fraction
			// as measuring from s0. Example: 15 falls in piece 10..20, scale is 0.5 and the result
			// 150.
			double scale = DomainAscendDirection > 0 ? System.Math.Abs((v - s0)) / System.Math.Abs(s1 - s0) : (1.0 - (System.Math.Abs((v - s1)) / System.Math.Abs(s1 - s0)));
			double result = r0 * (1 - scale) + r1 * scale;
			// Infinite cap ends give inf/inf and zero-width pieces 0/0, both NaN; using r0 then
			// returns the repeated cap value, so -100 yields -50 in the example.
			if (double.IsNaN(result))
			{
				result = r0;
			}

			return result;
		}

		/// <summary>
		/// Returns the end index of the piece holding v, at least 1, halving the index window
		/// toward v until a piece brackets it inclusively or the window closes. With the infinite
		/// caps any non-NaN value lands in a piece; in the example 100 ends at index 6, piece
		/// 25..+inf, which yields 250.
		/// </summary>
		private int BSearch(double v)
		{
			int start = 0, stop = PieceCount - 1;
			int pos = System.Math.Max(1, start + ((stop - start) / 2)); 
			while (start >= 0 && start < stop && stop <= PieceCount-1)
			{
				//pieces are: //: (Domain[pos-1],Range[pos-1]) to (Domain[pos],Range[pos])
				var expectedMin = Domain[pos-1];
				var expectedMax = Domain[pos];
				if (DomainAscendDirection > 0 && expectedMin <= v && v <= expectedMax) 
				{
					break;
				}
				if (DomainAscendDirection < 0 && expectedMin >= v && v >= expectedMax)
				{
					break;
				}

				if (v < expectedMax && DomainAscendDirection > 0 || v > expectedMax && DomainAscendDirection < 0) 
				{
					stop -= System.Math.Max(1, ((stop - start) / 2)); //split out left
				}
				else
				{
					start += System.Math.Max(1, ((stop - start) / 2));//split out right
				}

				pos = System.Math.Max(1, start + ((stop - start) / 2));
			}

			return pos;
		}

		enum Edge
		{
			Min,
			Max
		}


		/// <summary>
		/// Edge mode adds a point half a step beyond the end plus an infinity on the outer side,
		/// chosen by direction, making the first and last pieces unbounded; OneStepBeyond adds one
		/// point a full step beyond.
		/// </summary>
		private double[] GetDomainCap( Edge whichEdge, double[] domainSteps )
		{
			switch ( OffscreenHandling )
			{
				case OffscreenTreatments.OneStepBeyond:
					switch ( whichEdge )
					{
						case Edge.Min:
							return new[] { domainSteps[0] + ( domainSteps[0] - domainSteps[1] ) };
						case Edge.Max:
							return new[] { domainSteps[domainSteps.Length - 1] + ( domainSteps[domainSteps.Length - 1] - domainSteps[domainSteps.Length - 2] ) };
					}
					break;

				case OffscreenTreatments.AnythingOffscreenLiesOnEdge:
				{
                    switch (whichEdge)
                    {
                        case Edge.Min:
                            return new[]
                        {
                            DomainAscendDirection > 0
                                ? Double.NegativeInfinity
                                : Double.PositiveInfinity,
                            domainSteps[0] + (domainSteps[0] - domainSteps[1]) *
                            0.5};
                        case Edge.Max:
                            return new[]
                        {
                            domainSteps[domainSteps.Length - 1] +
                            (domainSteps[domainSteps.Length - 1] -
                             domainSteps[domainSteps.Length - 2]) * 0.5,
                            DomainAscendDirection > 0
                                ? Double.PositiveInfinity
                                : Double.NegativeInfinity
                        };
                    }
                    break;
                }
			}

			throw new NotImplementedException( "GetDomainCap found no matching case for inputs" );
		}

		/// <summary>
		/// Edge mode repeats the half-step range point, so the unbounded outer piece maps every
		/// value onto it.
		/// </summary>
		private double[] GetRangeCap( Edge whichEdge, double[] rangeSteps )
		{
			switch ( OffscreenHandling )
			{
				case OffscreenTreatments.OneStepBeyond:
					switch ( whichEdge )
					{
						case Edge.Min:
							return new[] { rangeSteps[0] + ( rangeSteps[0] - rangeSteps[1] ) };
						case Edge.Max:
							return new[] { rangeSteps[rangeSteps.Length - 1] + ( rangeSteps[rangeSteps.Length - 1] - rangeSteps[rangeSteps.Length - 2] ) };
					}
					break;
				case OffscreenTreatments.AnythingOffscreenLiesOnEdge:
					switch ( whichEdge )
					{
						case Edge.Min:
							return new[]
							{
                                rangeSteps[0] + ( rangeSteps[0] - rangeSteps[1] ) * 0.5,
                                rangeSteps[0] + ( rangeSteps[0] - rangeSteps[1] ) * 0.5
                            };
						case Edge.Max:
							return new[]
							{
                                rangeSteps[rangeSteps.Length - 1] + ( rangeSteps[rangeSteps.Length - 1] - rangeSteps[rangeSteps.Length - 2] ) * 0.5,
                                rangeSteps[rangeSteps.Length - 1] + ( rangeSteps[rangeSteps.Length - 1] - rangeSteps[rangeSteps.Length - 2] ) * 0.5
                            };
					}
					break;
			}

			throw new NotImplementedException( "GetRangeCap found no matching case for inputs" );
		}

		/// <summary>
		/// Domain and Range arrive by ref, so Domain.Length is already the padded length.
		/// </summary>
		int FillDomainAndRange( ref double[] domainSteps, ref double[] rangeSteps )
		{
			domainSteps = GetDomainCap( Edge.Min, domainSteps )
				.Concat( domainSteps )
				.Concat( GetDomainCap( Edge.Max, domainSteps ) )
				.ToArray();
			rangeSteps = GetRangeCap( Edge.Min, rangeSteps )
				.Concat( rangeSteps )
				.Concat( GetRangeCap( Edge.Max, rangeSteps ) )
				.ToArray();

			return Domain.Length;
		}

		/// <summary>
		/// Compares neighbours from index first through Length - 1 - first: 1 when any step rises
		/// and none falls, 0 when steps both rise and fall, otherwise -1, which covers an all-equal
		/// sequence.
		/// </summary>
		private int GetLinearity( double[] sequence, int first = 1 )
		{
			var result =
				Enumerable
					.Range( first, sequence.Length - 1 - 2 * first )
					.Select(
						el => sequence[el] < sequence[el + 1] ? 1 :
						sequence[el] > sequence[el + 1] ? -1 : 0 );

			if ( result.Max() - result.Min() > 1 ) return 0;
			return result.Any( d => d == 1 ) ? 1 : -1;
		}
	}
}
