/*
 * Maps the stock entities and the named queries over the database's stock functions. Handling
 * units are keyed by HuId, which the code must set. Location transactions and their details get
 * their Id from an identity column. Each named query calls a function of the same name and reads
 * its rows as LocationLotDetail entities.
 */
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
            // A lot whose stock has gone to zero stays as a record of its movements but is no longer stock.
            mapper.Class<LocationLotDetail>(c => c.Where("Qty <> 0"));
            // A handling unit's HuId must be set before it is saved; the database makes none.
            mapper.Class<Hu>(c => c.Id(x => x.HuId, m => m.Generator(Generators.Assigned)));
            // Ids come from the database on insert, so they are known only after the row is
            // written.
            mapper.Class<LocationTransaction>(c => c.Id(x => x.Id, m => m.Generator(Generators.Identity)));
            mapper.Class<LocationTransactionDetail>(c => c.Id(x => x.Id, m => m.Generator(Generators.Identity)));
            mapper.Class<PickTransaction>(c => { });

            // Each ? is a positional parameter, so the function must take that many arguments. Its
            // columns must match those of LocationLotDetail, whose Qty <> 0 filter may also drop
            // returned rows.
            NamedQuery<LocationLotDetail>(queries, "USP_Busi_GetPlusInventory", "select * from USP_Busi_GetPlusInventory(?,?,?,?,?)");
            NamedQuery<LocationLotDetail>(queries, "USP_Busi_GetMinusInventory", "select * from USP_Busi_GetMinusInventory(?,?,?,?,?)");
            NamedQuery<LocationLotDetail>(queries, "USP_Busi_GetVoidInventory", "select * from USP_Busi_GetVoidInventory(?,?,?,?,?)");
            NamedQuery<LocationLotDetail>(queries, "USP_Busi_GetVoidOccupyInventory", "select * from USP_Busi_GetVoidOccupyInventory(?,?,?,?,?,?)");
            NamedQuery<LocationLotDetail>(queries, "USP_Busi_GetOccupyInventory", "select * from USP_Busi_GetOccupyInventory(?,?,?,?,?,?)");
            NamedQuery<LocationLotDetail>(queries, "USP_Busi_GetManufacturePartyConsignmentInventory", "select * from USP_Busi_GetManufacturePartyConsignmentInventory(?,?,?,?,?,?)");
        }
    }
}
