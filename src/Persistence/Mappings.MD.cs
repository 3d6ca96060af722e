using System.Collections.Generic;
using com.Daldezo.Entity.MD;
using NHibernate.Cfg.MappingSchema;
using NHibernate.Mapping.ByCode;

namespace com.Daldezo.Persistence
{
    public static partial class Mappings
    {
        static partial void MapMd(ConventionModelMapper mapper, IList<HbmSqlQuery> queries)
        {
            mapper.Class<Item>(c => c.Id(x => x.Code, m => m.Generator(Generators.Assigned)));
            mapper.Class<Location>(c => c.Id(x => x.Code, m => m.Generator(Generators.Assigned)));
        }
    }
}
