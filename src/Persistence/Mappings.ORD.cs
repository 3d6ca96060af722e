/*
 * Maps orders, shipping notices, receipts and their details. Their masters are keyed by the
 * document number set in code. Some properties are stored under shorter column names that the SQL
 * scripts use.
 */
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
            // OrderNo is the key and must be set before saving; the database makes none.
            mapper.Class<OrderMaster>(c => c.Id(x => x.OrderNo, m => m.Generator(Generators.Assigned)));
            // The given SQL names these columns (the view ORD_OrderDet_8 reads them).
            mapper.Class<OrderDetail>(c =>
            {
                c.Property(x => x.ShippedQty, m => m.Column("ShipQty"));
                c.Property(x => x.ReceivedQty, m => m.Column("RecQty"));
                c.Property(x => x.ExternalOrderNo, m => m.Column("ExtNo"));
                c.Property(x => x.ExternalSequence, m => m.Column("ExtSeq"));
            });
            // Stored as OrderQty rather than by property name, for the same reason as the order
            // detail columns above.
            mapper.Class<OrderBomDetail>(c => c.Property(x => x.OrderedQty, m => m.Column("OrderQty")));
            mapper.Class<OrderOperation>(c => { });
            mapper.Class<OrderTracer>(c => { });
            mapper.Class<OrderBinding>(c => { });
            // Sequence, notice and receipt masters are keyed by their numbers, set in code like
            // OrderNo.
            mapper.Class<SequenceMaster>(c => c.Id(x => x.SequenceNo, m => m.Generator(Generators.Assigned)));
            mapper.Class<SequenceDetail>(c => { });
            mapper.Class<IpMaster>(c => c.Id(x => x.IpNo, m => m.Generator(Generators.Assigned)));
            mapper.Class<IpDetail>(c => { });
            mapper.Class<IpLocationDetail>(c => { });
            mapper.Class<ReceiptMaster>(c => c.Id(x => x.ReceiptNo, m => m.Generator(Generators.Assigned)));
            mapper.Class<ReceiptDetail>(c => { });
            mapper.Class<PickListDetail>(c => { });
            mapper.Class<KBOrderBomDetail>(c => { });
        }
    }
}
