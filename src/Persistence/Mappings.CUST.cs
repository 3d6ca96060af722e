/*
 * Registers the one customer-module entity under the Mappings convention, with no exceptions or
 * named queries.
 */
using System.Collections.Generic;
using com.Daldezo.Entity.CUST;
using NHibernate.Cfg.MappingSchema;
using NHibernate.Mapping.ByCode;

namespace com.Daldezo.Persistence
{
    public static partial class Mappings
    {
        static partial void MapCust(ConventionModelMapper mapper, IList<HbmSqlQuery> queries)
        {
            mapper.Class<ProductLineMap>(c => { });
        }
    }
}
