/*
 * Exception that carries the parameter id, acronym and description of the pid it concerns, along
 * with a message and an optional inner exception.
 */
using System;

namespace DataAcquisition.Lorsatix.Exceptions
{
    public class LorsatixPidDataException : Exception
    {
        public long ParameterId { get; private set; }
        public string Acronym { get; private set; }
        public string Description { get; private set; }

        public LorsatixPidDataException(long parametId, string acronym, string description, string message, Exception innerException = null) :
            base(message, innerException)
        {
            ParameterId = parametId;
            Acronym = acronym;
            Description = description;
        }
    }
}
