using System.Collections.Generic;
using com.Daldezo.Entity.SYS;
using NHibernate.Cfg.MappingSchema;
using NHibernate.Mapping.ByCode;

namespace com.Daldezo.Persistence
{
    public static partial class Mappings
    {
        static partial void MapSys(ConventionModelMapper mapper, IList<HbmSqlQuery> queries)
        {
            // Keyed by the value of EntityPreference.CodeEnum.
            mapper.Class<EntityPreference>(c => c.Id(x => x.Id, m => m.Generator(Generators.Assigned)));
        }
    }
}
