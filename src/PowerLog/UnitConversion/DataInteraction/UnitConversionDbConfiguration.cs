using System.Data.Entity;
using System.Data.Entity.Core.Common;
using System.Data.SQLite;
using System.Data.SQLite.EF6;

namespace UnitConversion.DataInteraction
{
    /// <summary>
    /// Registers the SQLite provider for Entity Framework in code (EF finds this class beside <see cref="UnitConversionContext"/>).
    /// </summary>
    public class UnitConversionDbConfiguration : DbConfiguration
    {
        public UnitConversionDbConfiguration()
        {
            SetProviderFactory("System.Data.SQLite", SQLiteFactory.Instance);
            SetProviderFactory("System.Data.SQLite.EF6", SQLiteProviderFactory.Instance);
            SetProviderServices("System.Data.SQLite", (DbProviderServices)SQLiteProviderFactory.Instance.GetService(typeof(DbProviderServices)));
        }
    }
}
