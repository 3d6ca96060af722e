using System.Collections.Generic;
using com.Daldezo.Entity.ORD;
using NHibernate.Cfg.MappingSchema;
using NHibernate.Mapping.ByCode;

namespace com.Daldezo.Persistence
{
    public static partial class Mappings
    {
        static partial void MapOrd(ConventionModelMapper mapper, IList<HbmSqlQuery> queries)
        {
            mapper.Class<OrderMaster>(c => c.Id(x => x.OrderNo, m => m.Generator(Generators.Assigned)));
            mapper.Class<OrderDetail>(c =>
            {
                c.Property(x => x.ShippedQty, m => m.Column("ShipQty"));
                c.Property(x => x.ReceivedQty, m => m.Column("RecQty"));
            });
            mapper.Class<OrderBomDetail>(c => c.Property(x => x.OrderedQty, m => m.Column("OrderQty")));
            mapper.Class<OrderOperation>(c => { });
            mapper.Class<OrderBinding>(c => { });
            mapper.Class<SequenceMaster>(c => c.Id(x => x.SequenceNo, m => m.Generator(Generators.Assigned)));
            mapper.Class<SequenceDetail>(c => { });
            mapper.Class<IpDetail>(c => { });
        }
    }
}
