/*
 * Maps the MRP snapshot, plan and order entities and two named queries over MRP functions. Most
 * entities keep the convention. The rest take a key set by the code, such as SnapTime or
 * PlanVersion, or store long logs as CLOBs. The snapshot code stores its rows through these
 * mappings; GetMrpFlowDetails bulk-inserts its MrpFlowDetail rows.
 */
using System.Collections.Generic;
using com.Daldezo.Entity.MRP.MD;
using com.Daldezo.Entity.MRP.ORD;
using com.Daldezo.Entity.MRP.TRANS;
using NHibernate;
using NHibernate.Cfg.MappingSchema;
using NHibernate.Mapping.ByCode;

namespace com.Daldezo.Persistence
{
    public static partial class Mappings
    {
        static partial void MapMrp(ConventionModelMapper mapper, IList<HbmSqlQuery> queries)
        {
            mapper.Class<MrpFlowDetail>(c => { });
            mapper.Class<WorkCalendar>(c => { });
            mapper.Class<SpecialTime>(c => { });
            mapper.Class<Machine>(c => { });
            mapper.Class<MachineInstance>(c => { });
            // An island's Code is set by the code before saving.
            mapper.Class<Island>(c => c.Id(x => x.Code, m => m.Generator(Generators.Assigned)));
            mapper.Class<ProdLineEx>(c => { });
            mapper.Class<ProdLineExInstance>(c => { });
            mapper.Class<InventoryBalance>(c => { });
            mapper.Class<TransitOrder>(c => { });
            mapper.Class<ActiveOrder>(c => { });
            // The snapshot time is the key, so two snapshots with the same time clash on insert.
            mapper.Class<MrpSnapMaster>(c => c.Id(x => x.SnapTime, m => m.Generator(Generators.Assigned)));
            // StringClob stores the message as unbounded text, so a long log is not cut to a
            // column length.
            mapper.Class<MrpSnapLog>(c => c.Property(x => x.Message, m => m.Type(NHibernateUtil.StringClob)));
            // The stock rows already taken into a snapshot, by the Id of their VIEW_LocationDet row.
            mapper.Class<LocationDetail>(c => c.Id(x => x.Id, m => m.Generator(Generators.Assigned)));
            mapper.Class<MrpBom>(c => { });
            mapper.Class<ItemDiscontinue>(c => { });
            mapper.Class<HuToMapping>(c => { });
            mapper.Class<ProductType>(c => c.Id(x => x.Code, m => m.Generator(Generators.Assigned)));
            mapper.Class<MrpPlan>(c => { });
            // The plan version is the key, so each version has one plan master.
            mapper.Class<MrpPlanMaster>(c => c.Id(x => x.PlanVersion, m => m.Generator(Generators.Assigned)));
            mapper.Class<MrpLog>(c => c.Property(x => x.Message, m => m.Type(NHibernateUtil.StringClob)));
            mapper.Class<MrpShipPlan>(c => { });
            mapper.Class<MrpExPlan>(c => { });
            // Section plan logs may be long, so they go to a CLOB column like the other log texts
            // here.
            mapper.Class<MrpExSectionPlan>(c => c.Property(x => x.Logs, m => m.Type(NHibernateUtil.StringClob)));
            mapper.Class<MrpExItemPlan>(c => { });
            mapper.Class<MrpExDateIndex>(c => { });
            mapper.Class<MrpExShiftPlan>(c => { });
            mapper.Class<MrpExOrder>(c => { });
            mapper.Class<MrpExPlanMaster>(c => { });
            mapper.Class<MrpFiPlan>(c => c.Property(x => x.Logs, m => m.Type(NHibernateUtil.StringClob)));
            mapper.Class<MrpFiShiftPlan>(c => { });
            // Ids of the MI plans are given by the code, from the highest one stored.
            mapper.Class<MrpMiPlan>(c =>
            {
                c.Id(x => x.Id, m => m.Generator(Generators.Assigned));
                c.Property(x => x.Logs, m => m.Type(NHibernateUtil.StringClob));
            });
            mapper.Class<MrpMiPlanDetail>(c => { });
            mapper.Class<MrpMiShiftPlan>(c => { });
            mapper.Class<MrpMiDateIndex>(c => { });
            mapper.Class<PurchasePlanMaster>(c => { });
            mapper.Class<PurchasePlan>(c => { });
            mapper.Class<TransferPlanMaster>(c => { });
            mapper.Class<TransferPlan>(c => { });

            // Each function takes one argument and returns rows read as entities of the given
            // type.
            NamedQuery<TransitOrder>(queries, "USP_Busi_MRP_GetTransitOrder", "select * from USP_Busi_MRP_GetTransitOrder(?)");
            NamedQuery<ActiveOrder>(queries, "USP_Busi_MRP_GetActiveOrder", "select * from USP_Busi_MRP_GetActiveOrder(?)");
        }
    }
}
