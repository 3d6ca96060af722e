/*
 * Maps flows. Flow masters are keyed by Code, and their location and scan columns are stored under
 * short names. Details use the same short location columns, and strategies are keyed by the flow
 * they belong to.
 */
using System.Collections.Generic;
using com.Daldezo.Entity.SCM;
using NHibernate.Cfg.MappingSchema;
using NHibernate.Mapping.ByCode;

namespace com.Daldezo.Persistence
{
    public static partial class Mappings
    {
        static partial void MapScm(ConventionModelMapper mapper, IList<HbmSqlQuery> queries)
        {
            mapper.Class<FlowMaster>(c =>
            {
                c.Id(x => x.Code, m => m.Generator(Generators.Assigned));
                // Both FlowMaster and FlowDetail store their locations as LocFrom and LocTo.
                c.Property(x => x.LocationFrom, m => m.Column("LocFrom"));
                c.Property(x => x.LocationTo, m => m.Column("LocTo"));
                c.Property(x => x.IsReceiveScanHu, m => m.Column("IsRecScanHu"));
            });
            mapper.Class<FlowDetail>(c =>
            {
                c.Property(x => x.LocationFrom, m => m.Column("LocFrom"));
                c.Property(x => x.LocationTo, m => m.Column("LocTo"));
            });
            // Keyed by Flow, so each flow has at most one strategy, which the lead-time dictionary
            // of GetMrpFlowDetails relies on.
            mapper.Class<FlowStrategy>(c => c.Id(x => x.Flow, m => m.Generator(Generators.Assigned)));
        }
    }
}
