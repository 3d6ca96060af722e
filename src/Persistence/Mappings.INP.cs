/*
 * Maps the inspection entities by convention. Only an inspection master differs: its key is
 * InspectNo, which the code must set before it saves.
 */
using System.Collections.Generic;
using com.Daldezo.Entity.INP;
using NHibernate.Cfg.MappingSchema;
using NHibernate.Mapping.ByCode;

namespace com.Daldezo.Persistence
{
    public static partial class Mappings
    {
        static partial void MapInp(ConventionModelMapper mapper, IList<HbmSqlQuery> queries)
        {
            mapper.Class<InspectMaster>(c => c.Id(x => x.InspectNo, m => m.Generator(Generators.Assigned)));
            mapper.Class<InspectDetail>(c => { });
        }
    }
}
