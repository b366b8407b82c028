using System.Collections.Generic;
using DataAcquisition.Lorsatix.Vin;

namespace PowerCal.Interfaces.Repositories
{
    /// <summary>
    /// Keeps the streaming layouts and finds the one for a vehicle.
    /// </summary>
    public interface ILoggingLayoutRepository<TLayout>
    {
        bool Contains(TLayout layout);

        TLayout FindByName(string name);

        TLayout FindByVin(IVin vin);

        void Update(TLayout layout);

        void Create(string name, TLayout layout, IEnumerable<IVin> vins);
    }
}
