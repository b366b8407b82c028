/*
 * PID type created by the log parser; both constructors only pass their arguments to PidBase.
 */
using DataAcquisition.Interfaces;

namespace DataAcquisition
{
    public class LogPid : PidBase
    {
        public LogPid(string provider, string name)   : base(provider, name) { }
        public LogPid(string provider, string name, string pidSource) : base(provider, name, pidSource) { }
    }
}
