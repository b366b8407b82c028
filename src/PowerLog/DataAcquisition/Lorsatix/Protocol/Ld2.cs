/*
 * Declares a protocol class whose StartDaq method takes the set of PIDs to acquire; the method
 * body is empty.
 */
using DataAcquisition.Interfaces;
using System.Collections.Generic;

namespace DataAcquisition.Lorsatix.Protocol
{
    public class Ld2
    {
        public void StartDaq(IEnumerable<IPid> pidSet)
        {

        }
    }
}
