/*
 * Pid type whose source label is fixed as "Calculated Pid"; both constructors only forward to
 * PidBase.
 */
using DataAcquisition.Interfaces;
using DataAcquisition.Models;

namespace DataAcquisition.DaqTransformers.Calculated
{
    public class CalculatedPid : PidBase
    {
        public CalculatedPid() { }

        public override string PidSource { get => "Calculated Pid"; }

        public CalculatedPid(string providerName, string myName)
            : base(providerName, myName)
        {
        }
    }
}
