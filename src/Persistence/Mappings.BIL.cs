/*
 * Registers the three billing entities under the Mappings convention, with no exceptions to it and
 * no named queries.
 */
using System.Collections.Generic;
using com.Daldezo.Entity.BIL;
using NHibernate.Cfg.MappingSchema;
using NHibernate.Mapping.ByCode;

namespace com.Daldezo.Persistence
{
    public static partial class Mappings
    {
        static partial void MapBil(ConventionModelMapper mapper, IList<HbmSqlQuery> queries)
        {
            mapper.Class<PlanBill>(c => { });
            mapper.Class<ActingBill>(c => { });
            mapper.Class<SettleBillTransaction>(c => { });
        }
    }
}
