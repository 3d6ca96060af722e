using System.Collections.Generic;
using com.Daldezo.Entity.INV;
using NHibernate.Cfg.MappingSchema;
using NHibernate.Mapping.ByCode;

namespace com.Daldezo.Persistence
{
    public static partial class Mappings
    {
        static partial void MapInv(ConventionModelMapper mapper, IList<HbmSqlQuery> queries)
        {
            mapper.Class<LocationLotDetail>(c => { });
        }
    }
}
