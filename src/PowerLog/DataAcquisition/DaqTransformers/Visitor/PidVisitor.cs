/*
 * Base visitor whose Visit returns the given pid unchanged unless a subclass overrides it.
 */
using DataAcquisition.Interfaces;

namespace DataAcquisition.DaqTransformers.Visitor
{
    public abstract class PidVisitor
    {
        public virtual DataAcquisition.Interfaces.IPid Visit(IPid pid)
        {
            return pid;
        }
    }
}
