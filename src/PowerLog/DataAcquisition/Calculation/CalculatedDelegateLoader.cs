/*
 * Turns a calculated pid's expression text into a delegate that evaluates it with NCalc. Pids
 * whose CalculatedPidMetadata is missing or has an empty Calculation get a delegate that always
 * returns 0, and that case is logged.
 */
using Common;
using Common.Interfaces;
using DataAcquisition.DaqTransformers.Calculated;
using DataAcquisition.DaqTransformers.Interfaces;

using DataAcquisition.Interfaces;

using NCalc;

using System;
using System.Collections.Generic;

namespace DataAcquisition.Calculation
{
    [IOCBinder(typeof(ICalculatedPidLoader))]
	public class CalculatedDelegateLoader : ICalculatedPidLoader
	{
		[IOCProperty]
		private global::Common.Interfaces.ILog Log { get; set; }

		public IEnumerable<IPid> LoadPids()
		{
			throw new NotSupportedException();
		}

		public CalculatedDaqDelegate LoadDelegate(IPid pid)
		{
			var f = (CalculatedDaqDelegate)this.DefaultDelegate;
			var meta = pid.GetTypedMetadata<CalculatedPidMetadata>();

			if (meta == null || string.IsNullOrEmpty(meta.Calculation))
			{
				this.Log.Diag("CalculatedPids",
					$"Calculated Pid {pid.ToString()} doesn't have required CalculatedPidMetadata");
				return f;
			}

			var expr = new Expression(meta.Calculation);

			// Names and values are paired by index, so the values array must be at least as long
			// as the names. One Expression is shared by every call, so parameters set by an
			// earlier call stay set.
			f = (n, v) =>
				{
					for (int i = 0; i < n.Length; i++)
					{
						expr.Parameters[n[i]] = v[i];
					}

					return Convert.ToDouble(expr.Evaluate());
				};

			
			return f;
		}

		private double DefaultDelegate(string[] argNames, double[] argValues)
		{
			return 0;
		}
	}
}
