/*
 * Sets up AutoMapper's process-wide static configuration when Castle Windsor runs this installer.
 * Install hands Mapper.Initialize a single lambda. The lambda first trims the extension methods
 * AutoMapper may use when resolving source values, then declares the type maps: mostly
 * entity-to-same-entity copies, plus a few maps from one entity onto another. Where a map names a
 * member, its value comes from a static reader in the second region that returns one property of
 * the source. The first region holds static member-option callbacks that mark a destination member
 * as ignored; they share no state and take effect only where a map is given them.
 */
using System;
using com.Daldezo.Entity.ORD;
using AutoMapper;
using com.Daldezo.Entity.SCM;
using com.Daldezo.Entity.BIL;
using Castle.MicroKernel.Registration;
using Castle.MicroKernel.SubSystems.Configuration;
using Castle.Windsor;
using com.Daldezo.Entity.PRD;
using com.Daldezo.Entity.MRP.TRANS;
using com.Daldezo.Entity.INV;
using com.Daldezo.Entity.INP;
using com.Daldezo.Entity.MRP.MD;

namespace com.Daldezo.Service
{
    /// <summary>
    /// Windsor calls Install each time this installer is passed to a container's Install. Because
    /// Mapper is static, the configuration set there serves every caller of the static Mapper in
    /// the process, not only components of the container passed in.
    /// </summary>
    public class AutoMapperInstaller : IWindsorInstaller
    {
        /// <summary>
        /// Behaves like the implicit default constructor. If another constructor is added, this one
        /// is what keeps a public parameterless constructor available, and Windsor's FromAssembly
        /// discovery creates installers through such a constructor.
        /// </summary>
        public AutoMapperInstaller()
        {
        }

        #region 排除没有映射的属性

        /// <summary>
        /// Every callback in this region has the same body: it calls Ignore on the options it is
        /// given, so AutoMapper skips that destination member. An existing destination keeps its
        /// current value for that member, and a new one keeps its initial value. The parameter type
        /// fixes source and destination to one entity and the member type to object. A callback
        /// therefore fits only a same-type map, and only overloads that pass object-typed options,
        /// such as ForAllOtherMembers, ForAllMembers or ForMember with a member-name string.
        /// </summary>
        private static void Ignore_OrderMaster_MappedProperties_NotHasAssociation(IMemberConfigurationExpression<OrderMaster, OrderMaster, object> o) { o.Ignore(); }
        /// <summary>
        /// Suffixes such as VAN, USE and DASH do not change behaviour. All 36 OrderMaster
        /// callbacks, spread over three runs in this region, are interchangeable for any
        /// OrderMaster-to-OrderMaster map.
        /// </summary>
        private static void Ignore_OrderMstrVAN_MappedProperties_NotHasAssociation(IMemberConfigurationExpression<OrderMaster, OrderMaster, object> o) { o.Ignore(); }
        private static void Ignore_OrderMaster_MappedProperties_NotHasAssociation_USE(IMemberConfigurationExpression<OrderMaster, OrderMaster, object> o) { o.Ignore(); }
        private static void Ignore_OrderMaster_MappedProperties_NotHasAssociation_NoSpecialProperty(IMemberConfigurationExpression<OrderMaster, OrderMaster, object> o) { o.Ignore(); }
        private static void Ignore_OrderMaster_MappedProperties_NotHasAssociation_ForChange(IMemberConfigurationExpression<OrderMaster, OrderMaster, object> o) { o.Ignore(); }
        private static void Ignore_OrderMaster_MappedProperties_NotHasAssociation_OrderExtend(IMemberConfigurationExpression<OrderMaster, OrderMaster, object> o) { o.Ignore(); }
        private static void Ignore_OrderMaster_MappedProperties_NotHasAssociation_DASH(IMemberConfigurationExpression<OrderMaster, OrderMaster, object> o) { o.Ignore(); }
        private static void Ignore_OrderMaster_MappedProperties_NotHasAssociation_Delievry(IMemberConfigurationExpression<OrderMaster, OrderMaster, object> o) { o.Ignore(); }
        private static void Ignore_OrderMaster_MappedProperties_NotHasAssociation_Bill(IMemberConfigurationExpression<OrderMaster, OrderMaster, object> o) { o.Ignore(); }
        private static void Ignore_OrderMaster_MappedProperties_NotHasAssociation_BillETO(IMemberConfigurationExpression<OrderMaster, OrderMaster, object> o) { o.Ignore(); }
        private static void Ignore_OrderMaster_MappedProperties_NotHasAssociation_NPI(IMemberConfigurationExpression<OrderMaster, OrderMaster, object> o) { o.Ignore(); }
        private static void Ignore_OrderMaster_MappedProperties_NotHasAssociation_AddPrice(IMemberConfigurationExpression<OrderMaster, OrderMaster, object> o) { o.Ignore(); }
        private static void Ignore_OrderMaster_MappedProperties_NotHasAssociation_DelivPrice(IMemberConfigurationExpression<OrderMaster, OrderMaster, object> o) { o.Ignore(); }

        /// <summary>
        /// OrderDetail's 28 callbacks sit in three runs, and the count matches the highest suffix,
        /// _28. The OrderDetail self-map in Install is a map they fit. Given to its
        /// ForAllOtherMembers after the Sequence and Id members, one would ignore every other
        /// member while those two keep their readers, because ForAllOtherMembers touches only
        /// members not configured before it.
        /// </summary>
        private static void Ignore_OrderDetail_MappedProperties_NotHasAssociation(IMemberConfigurationExpression<OrderDetail, OrderDetail, object> o) { o.Ignore(); }
        private static void Ignore_OrderDetailVAN_MappedProperties_NotHasAssociation(IMemberConfigurationExpression<OrderDetail, OrderDetail, object> o) { o.Ignore(); }
        private static void Ignore_OrderDetail_MappedProperties_NotHasAssociation_Change(IMemberConfigurationExpression<OrderDetail, OrderDetail, object> o) { o.Ignore(); }
        private static void Ignore_OrderDetail_MappedProperties_NotHasAssociation_NPI(IMemberConfigurationExpression<OrderDetail, OrderDetail, object> o) { o.Ignore(); }
        private static void Ignore_OrderDetail_MappedProperties_NotHasAssociation_OrderExtend(IMemberConfigurationExpression<OrderDetail, OrderDetail, object> o) { o.Ignore(); }
        private static void Ignore_OrderDetail_MappedProperties_NotHasAssociation_AddPrice(IMemberConfigurationExpression<OrderDetail, OrderDetail, object> o) { o.Ignore(); }
        private static void Ignore_OrderDetail_MappedProperties_NotHasAssociation_DelivPrice(IMemberConfigurationExpression<OrderDetail, OrderDetail, object> o) { o.Ignore(); }
        private static void Ignore_OrderDetail_MappedProperties_NotHasAssociation_DASH(IMemberConfigurationExpression<OrderDetail, OrderDetail, object> o) { o.Ignore(); }

        /// <summary>
        /// FlowMaster has 18 callbacks in two runs, split by the FlowStrategy and FlowDetail ones.
        /// Where a callback sits in the file has no effect; only its type arguments matter.
        /// </summary>
        private static void Ignore_FlowMaster_MappedProperties_NotHasAssociation(IMemberConfigurationExpression<FlowMaster, FlowMaster, object> o) { o.Ignore(); }
        private static void Ignore_FlowMstrVAN_MappedProperties_NotHasAssociation(IMemberConfigurationExpression<FlowMaster, FlowMaster, object> o) { o.Ignore(); }
        private static void Ignore_FlowMaster_MappedProperties_NotHasAssociation_USE(IMemberConfigurationExpression<FlowMaster, FlowMaster, object> o) { o.Ignore(); }
        private static void Ignore_FlowMaster_MappedProperties_NotHasAssociation_WithRouting(IMemberConfigurationExpression<FlowMaster, FlowMaster, object> o) { o.Ignore(); }
        private static void Ignore_FlowMaster_MappedProperties_NotHasAssociation_WithoutRouting(IMemberConfigurationExpression<FlowMaster, FlowMaster, object> o) { o.Ignore(); }
        private static void Ignore_FlowMstrVAN_MappedProperties_NotHasAssociation_USE(IMemberConfigurationExpression<FlowMaster, FlowMaster, object> o) { o.Ignore(); }
        /// <summary>
        /// This FlowStrategy is the entity type supplied by the imported entity namespaces. It is a
        /// different type from the fully qualified code-master FlowStrategy returned by the reader
        /// in the second region.
        /// </summary>
        private static void Ignore_FlowStrategy_MappedProperties_NotHasAssociation(IMemberConfigurationExpression<FlowStrategy, FlowStrategy, object> o) { o.Ignore(); }
        /// <summary>
        /// Seven FlowDetail callbacks. The FlowDetail self-map in Install configures no member
        /// explicitly, so one of these given to its ForAllOtherMembers would leave that map copying
        /// nothing.
        /// </summary>
        private static void Ignore_FlowDetail_MappedProperties_NotHasAssociation(IMemberConfigurationExpression<FlowDetail, FlowDetail, object> o) { o.Ignore(); }
        private static void Ignore_FlowDetailVAN_MappedProperties_NotHasAssociation(IMemberConfigurationExpression<FlowDetail, FlowDetail, object> o) { o.Ignore(); }
        private static void Ignore_FlowDetail_MappedProperties_NotHasAssociation_WithRouting(IMemberConfigurationExpression<FlowDetail, FlowDetail, object> o) { o.Ignore(); }
        private static void Ignore_FlowDetail_MappedProperties_NotHasAssociation_WithoutRouting(IMemberConfigurationExpression<FlowDetail, FlowDetail, object> o) { o.Ignore(); }
        private static void Ignore_FlowDetail_MappedProperties_NotHasAssociation_USE(IMemberConfigurationExpression<FlowDetail, FlowDetail, object> o) { o.Ignore(); }
        private static void Ignore_FlowDetail_MappedProperties_NotHasAssociation_NPI(IMemberConfigurationExpression<FlowDetail, FlowDetail, object> o) { o.Ignore(); }
        private static void Ignore_FlowDetail_MappedProperties_NotHasAssociation_For_FlowDetailHis_Capacity(IMemberConfigurationExpression<FlowDetail, FlowDetail, object> o) { o.Ignore(); }
        private static void Ignore_FlowMaster_MappedProperties_NotHasAssociation_For_Flow_Capacity(IMemberConfigurationExpression<FlowMaster, FlowMaster, object> o) { o.Ignore(); }
        private static void Ignore_FlowMaster_MappedProperties_NotHasAssociation_For_Flow_Train(IMemberConfigurationExpression<FlowMaster, FlowMaster, object> o) { o.Ignore(); }
        private static void Ignore_FlowMaster_MappedProperties_NotHasAssociation_For_Flow_LeanSchedule(IMemberConfigurationExpression<FlowMaster, FlowMaster, object> o) { o.Ignore(); }
        private static void Ignore_FlowMaster_MappedProperties_NotHasAssociation_SY(IMemberConfigurationExpression<FlowMaster, FlowMaster, object> o) { o.Ignore(); }
        private static void Ignore_FlowMaster_MappedProperties_NotHasAssociation_DASH(IMemberConfigurationExpression<FlowMaster, FlowMaster, object> o) { o.Ignore(); }
        /// <summary>
        /// The numbering continues the FlowMaster count: six callbacks in the first run and five
        /// named ones just above make eleven. The numbered ones therefore start at _12 and end at
        /// _18, the total.
        /// </summary>
        private static void Ignore_FlowMaster_MappedProperties_NotHasAssociation_12(IMemberConfigurationExpression<FlowMaster, FlowMaster, object> o) { o.Ignore(); }
        private static void Ignore_FlowMaster_MappedProperties_NotHasAssociation_13(IMemberConfigurationExpression<FlowMaster, FlowMaster, object> o) { o.Ignore(); }
        private static void Ignore_FlowMaster_MappedProperties_NotHasAssociation_14(IMemberConfigurationExpression<FlowMaster, FlowMaster, object> o) { o.Ignore(); }
        private static void Ignore_FlowMaster_MappedProperties_NotHasAssociation_15(IMemberConfigurationExpression<FlowMaster, FlowMaster, object> o) { o.Ignore(); }
        private static void Ignore_FlowMaster_MappedProperties_NotHasAssociation_16(IMemberConfigurationExpression<FlowMaster, FlowMaster, object> o) { o.Ignore(); }
        private static void Ignore_FlowMaster_MappedProperties_NotHasAssociation_17(IMemberConfigurationExpression<FlowMaster, FlowMaster, object> o) { o.Ignore(); }
        private static void Ignore_FlowMaster_MappedProperties_NotHasAssociation_18(IMemberConfigurationExpression<FlowMaster, FlowMaster, object> o) { o.Ignore(); }

        /// <summary>
        /// Second OrderDetail run. Eight callbacks in the first run and five named ones here make
        /// thirteen, so the numbered ones resume at _14.
        /// </summary>
        private static void Ignore_OrderDetail_MappedProperties_NotHasAssociation_FlsBill(IMemberConfigurationExpression<OrderDetail, OrderDetail, object> o) { o.Ignore(); }
        private static void Ignore_OrderDetail_MappedProperties_NotHasAssociation_Distribution(IMemberConfigurationExpression<OrderDetail, OrderDetail, object> o) { o.Ignore(); }
        private static void Ignore_OrderDetail_MappedProperties_NotHasAssociation_FlsDetail(IMemberConfigurationExpression<OrderDetail, OrderDetail, object> o) { o.Ignore(); }
        private static void Ignore_OrderDetail_MappedProperties_NotHasAssociation_ReceiveSP50(IMemberConfigurationExpression<OrderDetail, OrderDetail, object> o) { o.Ignore(); }
        private static void Ignore_OrderDetail_MappedProperties_NotHasAssociation_Expense(IMemberConfigurationExpression<OrderDetail, OrderDetail, object> o) { o.Ignore(); }
        private static void Ignore_OrderDetail_MappedProperties_NotHasAssociation_14(IMemberConfigurationExpression<OrderDetail, OrderDetail, object> o) { o.Ignore(); }
        private static void Ignore_OrderDetail_MappedProperties_NotHasAssociation_15(IMemberConfigurationExpression<OrderDetail, OrderDetail, object> o) { o.Ignore(); }
        private static void Ignore_OrderDetail_MappedProperties_NotHasAssociation_16(IMemberConfigurationExpression<OrderDetail, OrderDetail, object> o) { o.Ignore(); }
        private static void Ignore_OrderDetail_MappedProperties_NotHasAssociation_17(IMemberConfigurationExpression<OrderDetail, OrderDetail, object> o) { o.Ignore(); }
        private static void Ignore_OrderDetail_MappedProperties_NotHasAssociation_18(IMemberConfigurationExpression<OrderDetail, OrderDetail, object> o) { o.Ignore(); }
        private static void Ignore_OrderDetail_MappedProperties_NotHasAssociation_19(IMemberConfigurationExpression<OrderDetail, OrderDetail, object> o) { o.Ignore(); }

        /// <summary>
        /// Second OrderMaster run, nine callbacks. With the thirteen in the first run and
        /// NotGoBackHu further down, that makes 23, which is why the numbered OrderMaster callbacks
        /// below start at _24.
        /// </summary>
        private static void Ignore_OrderMaster_MappedProperties_NotHasAssociation_FlsBill(IMemberConfigurationExpression<OrderMaster, OrderMaster, object> o) { o.Ignore(); }
        private static void Ignore_OrderMaster_MappedProperties_NotHasAssociation_Department(IMemberConfigurationExpression<OrderMaster, OrderMaster, object> o) { o.Ignore(); }
        private static void Ignore_OrderMaster_MappedProperties_NotHasAssociation_Expense(IMemberConfigurationExpression<OrderMaster, OrderMaster, object> o) { o.Ignore(); }
        private static void Ignore_OrderMaster_MappedProperties_NotHasAssociation_PrintTimes(IMemberConfigurationExpression<OrderMaster, OrderMaster, object> o) { o.Ignore(); }
        private static void Ignore_OrderMaster_MappedProperties_NotHasAssociation_Tools(IMemberConfigurationExpression<OrderMaster, OrderMaster, object> o) { o.Ignore(); }
        private static void Ignore_OrderMaster_MappedProperties_NotHasAssociation_Dock(IMemberConfigurationExpression<OrderMaster, OrderMaster, object> o) { o.Ignore(); }
        private static void Ignore_OrderMaster_MappedProperties_NotHasAssociation_NeedPrint(IMemberConfigurationExpression<OrderMaster, OrderMaster, object> o) { o.Ignore(); }
        private static void Ignore_OrderMaster_MappedProperties_NotHasAssociation_IsOrderPrinted(IMemberConfigurationExpression<OrderMaster, OrderMaster, object> o) { o.Ignore(); }
        private static void Ignore_OrderMaster_MappedProperties_NotHasAssociation_RoutingCost(IMemberConfigurationExpression<OrderMaster, OrderMaster, object> o) { o.Ignore(); }

        /// <summary>
        /// Third OrderDetail run, _20 to _28, continuing the numbering of the second run, which
        /// ends at _19.
        /// </summary>
        private static void Ignore_OrderDetail_MappedProperties_NotHasAssociation_20(IMemberConfigurationExpression<OrderDetail, OrderDetail, object> o) { o.Ignore(); }
        private static void Ignore_OrderDetail_MappedProperties_NotHasAssociation_21(IMemberConfigurationExpression<OrderDetail, OrderDetail, object> o) { o.Ignore(); }
        private static void Ignore_OrderDetail_MappedProperties_NotHasAssociation_22(IMemberConfigurationExpression<OrderDetail, OrderDetail, object> o) { o.Ignore(); }
        private static void Ignore_OrderDetail_MappedProperties_NotHasAssociation_23(IMemberConfigurationExpression<OrderDetail, OrderDetail, object> o) { o.Ignore(); }
        private static void Ignore_OrderDetail_MappedProperties_NotHasAssociation_24(IMemberConfigurationExpression<OrderDetail, OrderDetail, object> o) { o.Ignore(); }
        private static void Ignore_OrderDetail_MappedProperties_NotHasAssociation_25(IMemberConfigurationExpression<OrderDetail, OrderDetail, object> o) { o.Ignore(); }
        private static void Ignore_OrderDetail_MappedProperties_NotHasAssociation_26(IMemberConfigurationExpression<OrderDetail, OrderDetail, object> o) { o.Ignore(); }
        private static void Ignore_OrderDetail_MappedProperties_NotHasAssociation_27(IMemberConfigurationExpression<OrderDetail, OrderDetail, object> o) { o.Ignore(); }
        private static void Ignore_OrderDetail_MappedProperties_NotHasAssociation_28(IMemberConfigurationExpression<OrderDetail, OrderDetail, object> o) { o.Ignore(); }
        
        /// <summary>
        /// IpMaster has four named callbacks, then numbered ones from _5 to _9, nine in all. Each
        /// fits only an IpMaster-to-IpMaster map.
        /// </summary>
        private static void Ignore_IpMaster_MappedProperties_NotHasAssociation(IMemberConfigurationExpression<IpMaster, IpMaster, object> o) { o.Ignore(); }
        private static void Ignore_IpMstrVAN_MappedProperties_NotHasAssociation(IMemberConfigurationExpression<IpMaster, IpMaster, object> o) { o.Ignore(); }
        private static void Ignore_IpMaster_MappedProperties_NotHasAssociation_USE(IMemberConfigurationExpression<IpMaster, IpMaster, object> o) { o.Ignore(); }
        private static void Ignore_IpMaster_MappedProperties_NotHasAssociation_Distribution(IMemberConfigurationExpression<IpMaster, IpMaster, object> o) { o.Ignore(); }
        private static void Ignore_IpMaster_MappedProperties_NotHasAssociation_5(IMemberConfigurationExpression<IpMaster, IpMaster, object> o) { o.Ignore(); }
        private static void Ignore_IpMaster_MappedProperties_NotHasAssociation_6(IMemberConfigurationExpression<IpMaster, IpMaster, object> o) { o.Ignore(); }
        private static void Ignore_IpMaster_MappedProperties_NotHasAssociation_7(IMemberConfigurationExpression<IpMaster, IpMaster, object> o) { o.Ignore(); }
        private static void Ignore_IpMaster_MappedProperties_NotHasAssociation_8(IMemberConfigurationExpression<IpMaster, IpMaster, object> o) { o.Ignore(); }
        private static void Ignore_IpMaster_MappedProperties_NotHasAssociation_9(IMemberConfigurationExpression<IpMaster, IpMaster, object> o) { o.Ignore(); }
        /// <summary>
        /// IpDetail has 20 callbacks: eight named, then _9 to _20. They fit the IpDetail self-map
        /// in Install, and given there, Ignore affects only that map, not other maps whose
        /// destination is IpDetail.
        /// </summary>
        private static void Ignore_IpDetail_MappedProperties_NotHasAssociation(IMemberConfigurationExpression<IpDetail, IpDetail, object> o) { o.Ignore(); }
        private static void Ignore_IpDetailVAN_MappedProperties_NotHasAssociation(IMemberConfigurationExpression<IpDetail, IpDetail, object> o) { o.Ignore(); }
        private static void Ignore_IpDetail_MappedProperties_NotHasAssociation_InspectResult(IMemberConfigurationExpression<IpDetail, IpDetail, object> o) { o.Ignore(); }
        private static void Ignore_IpDetail_MappedProperties_NotHasAssociation_USE(IMemberConfigurationExpression<IpDetail, IpDetail, object> o) { o.Ignore(); }
        private static void Ignore_IpDetail_MappedProperties_NotHasAssociation_HuNo(IMemberConfigurationExpression<IpDetail, IpDetail, object> o) { o.Ignore(); }
        private static void Ignore_IpDetail_MappedProperties_NotHasAssociation_Distribution(IMemberConfigurationExpression<IpDetail, IpDetail, object> o) { o.Ignore(); }
        private static void Ignore_IpDetail_MappedProperties_NotHasAssociation_FlsDetail(IMemberConfigurationExpression<IpDetail, IpDetail, object> o) { o.Ignore(); }
        private static void Ignore_IpDetail_MappedProperties_NotHasAssociation_ReceiveSP51(IMemberConfigurationExpression<IpDetail, IpDetail, object> o) { o.Ignore(); }
        private static void Ignore_IpDetail_MappedProperties_NotHasAssociation_9(IMemberConfigurationExpression<IpDetail, IpDetail, object> o) { o.Ignore(); }
        private static void Ignore_IpDetail_MappedProperties_NotHasAssociation_10(IMemberConfigurationExpression<IpDetail, IpDetail, object> o) { o.Ignore(); }
        private static void Ignore_IpDetail_MappedProperties_NotHasAssociation_11(IMemberConfigurationExpression<IpDetail, IpDetail, object> o) { o.Ignore(); }
        private static void Ignore_IpDetail_MappedProperties_NotHasAssociation_12(IMemberConfigurationExpression<IpDetail, IpDetail, object> o) { o.Ignore(); }
        private static void Ignore_IpDetail_MappedProperties_NotHasAssociation_13(IMemberConfigurationExpression<IpDetail, IpDetail, object> o) { o.Ignore(); }
        private static void Ignore_IpDetail_MappedProperties_NotHasAssociation_14(IMemberConfigurationExpression<IpDetail, IpDetail, object> o) { o.Ignore(); }
        private static void Ignore_IpDetail_MappedProperties_NotHasAssociation_15(IMemberConfigurationExpression<IpDetail, IpDetail, object> o) { o.Ignore(); }
        private static void Ignore_IpDetail_MappedProperties_NotHasAssociation_16(IMemberConfigurationExpression<IpDetail, IpDetail, object> o) { o.Ignore(); }
        private static void Ignore_IpDetail_MappedProperties_NotHasAssociation_17(IMemberConfigurationExpression<IpDetail, IpDetail, object> o) { o.Ignore(); }
        private static void Ignore_IpDetail_MappedProperties_NotHasAssociation_18(IMemberConfigurationExpression<IpDetail, IpDetail, object> o) { o.Ignore(); }
        private static void Ignore_IpDetail_MappedProperties_NotHasAssociation_19(IMemberConfigurationExpression<IpDetail, IpDetail, object> o) { o.Ignore(); }
        private static void Ignore_IpDetail_MappedProperties_NotHasAssociation_20(IMemberConfigurationExpression<IpDetail, IpDetail, object> o) { o.Ignore(); }
        /// <summary>
        /// ReceiptMaster has eight callbacks. The third drops MappedProperties from its name, but
        /// its parameter type, not its name, decides what it fits, and that type is the same
        /// ReceiptMaster pair as the rest.
        /// </summary>
        private static void Ignore_ReceiptMaster_MappedProperties_NotHasAssociation(IMemberConfigurationExpression<ReceiptMaster, ReceiptMaster, object> o) { o.Ignore(); }
        private static void Ignore_ReceiptMstrVAN_MappedProperties_NotHasAssociation(IMemberConfigurationExpression<ReceiptMaster, ReceiptMaster, object> o) { o.Ignore(); }
        private static void Ignore_ReceiptMaster_NotHasAssociation_USE(IMemberConfigurationExpression<ReceiptMaster, ReceiptMaster, object> o) { o.Ignore(); }
        private static void Ignore_ReceiptMaster_MappedProperties_NotHasAssociation_4(IMemberConfigurationExpression<ReceiptMaster, ReceiptMaster, object> o) { o.Ignore(); }
        private static void Ignore_ReceiptMaster_MappedProperties_NotHasAssociation_5(IMemberConfigurationExpression<ReceiptMaster, ReceiptMaster, object> o) { o.Ignore(); }
        private static void Ignore_ReceiptMaster_MappedProperties_NotHasAssociation_6(IMemberConfigurationExpression<ReceiptMaster, ReceiptMaster, object> o) { o.Ignore(); }
        private static void Ignore_ReceiptMaster_MappedProperties_NotHasAssociation_7(IMemberConfigurationExpression<ReceiptMaster, ReceiptMaster, object> o) { o.Ignore(); }
        private static void Ignore_ReceiptMaster_MappedProperties_NotHasAssociation_8(IMemberConfigurationExpression<ReceiptMaster, ReceiptMaster, object> o) { o.Ignore(); }
        /// <summary>
        /// ReceiptDetail has six named callbacks, then _7 to _10.
        /// </summary>
        private static void Ignore_ReceiptDetail_MappedProperties_NotHasAssociation(IMemberConfigurationExpression<ReceiptDetail, ReceiptDetail, object> o) { o.Ignore(); }
        private static void Ignore_ReceiptDetailVAN_MappedProperties_NotHasAssociation(IMemberConfigurationExpression<ReceiptDetail, ReceiptDetail, object> o) { o.Ignore(); }
        private static void Ignore_ReceiptDetail_MappedProperties_NotHasAssociation_HuNo(IMemberConfigurationExpression<ReceiptDetail, ReceiptDetail, object> o) { o.Ignore(); }
        private static void Ignore_ReceiptDetail_MappedProperties_NotHasAssociation_FlsDetail(IMemberConfigurationExpression<ReceiptDetail, ReceiptDetail, object> o) { o.Ignore(); }
        private static void Ignore_ReceiptDetail_MappedProperties_NotHasAssociation_INSP(IMemberConfigurationExpression<ReceiptDetail, ReceiptDetail, object> o) { o.Ignore(); }
        private static void Ignore_ReceiptDetail_MappedProperties_NotHasAssociation_ManualCreateDetail(IMemberConfigurationExpression<ReceiptDetail, ReceiptDetail, object> o) { o.Ignore(); }
        private static void Ignore_ReceiptDetail_MappedProperties_NotHasAssociation_7(IMemberConfigurationExpression<ReceiptDetail, ReceiptDetail, object> o) { o.Ignore(); }
        private static void Ignore_ReceiptDetail_MappedProperties_NotHasAssociation_8(IMemberConfigurationExpression<ReceiptDetail, ReceiptDetail, object> o) { o.Ignore(); }
        private static void Ignore_ReceiptDetail_MappedProperties_NotHasAssociation_9(IMemberConfigurationExpression<ReceiptDetail, ReceiptDetail, object> o) { o.Ignore(); }
        private static void Ignore_ReceiptDetail_MappedProperties_NotHasAssociation_10(IMemberConfigurationExpression<ReceiptDetail, ReceiptDetail, object> o) { o.Ignore(); }
        /// <summary>
        /// PlanBill has nine callbacks, five named and _6 to _9. The PlanBill Id reader in the
        /// second region can sit on the same PlanBill self-map as one of these, with the reader set
        /// first through ForMember.
        /// </summary>
        private static void Ignore_PlanBill_MappedProperties_NotHasAssociation(IMemberConfigurationExpression<PlanBill, PlanBill, object> o) { o.Ignore(); }
        private static void Ignore_PlanBillVAN_MappedProperties_NotHasAssociation(IMemberConfigurationExpression<PlanBill, PlanBill, object> o) { o.Ignore(); }
        private static void Ignore_PlanBill_MappedProperties_NotHasAssociation_USE(IMemberConfigurationExpression<PlanBill, PlanBill, object> o) { o.Ignore(); }
        private static void Ignore_PlanBill_MappedProperties_NotHasAssociation_DASH(IMemberConfigurationExpression<PlanBill, PlanBill, object> o) { o.Ignore(); }
        private static void Ignore_PlanBill_MappedProperties_NotHasAssociation_Expense(IMemberConfigurationExpression<PlanBill, PlanBill, object> o) { o.Ignore(); }
        private static void Ignore_PlanBill_MappedProperties_NotHasAssociation_6(IMemberConfigurationExpression<PlanBill, PlanBill, object> o) { o.Ignore(); }
        private static void Ignore_PlanBill_MappedProperties_NotHasAssociation_7(IMemberConfigurationExpression<PlanBill, PlanBill, object> o) { o.Ignore(); }
        private static void Ignore_PlanBill_MappedProperties_NotHasAssociation_8(IMemberConfigurationExpression<PlanBill, PlanBill, object> o) { o.Ignore(); }
        private static void Ignore_PlanBill_MappedProperties_NotHasAssociation_9(IMemberConfigurationExpression<PlanBill, PlanBill, object> o) { o.Ignore(); }
        /// <summary>
        /// ActingBill's eight callbacks all carry descriptive suffixes; none is numbered.
        /// </summary>
        private static void Ignore_ActingBill_MappedProperties_NotHasAssociation(IMemberConfigurationExpression<ActingBill, ActingBill, object> o) { o.Ignore(); }
        private static void Ignore_ActingBillVAN_MappedProperties_NotHasAssociation(IMemberConfigurationExpression<ActingBill, ActingBill, object> o) { o.Ignore(); }
        private static void Ignore_ActingBill_MappedProperties_NotHasAssociation_USE(IMemberConfigurationExpression<ActingBill, ActingBill, object> o) { o.Ignore(); }
        private static void Ignore_ActingBill_MappedProperties_NotHasAssociation_DASH(IMemberConfigurationExpression<ActingBill, ActingBill, object> o) { o.Ignore(); }
        private static void Ignore_ActingBill_MappedProperties_NotHasAssociation_Department(IMemberConfigurationExpression<ActingBill, ActingBill, object> o) { o.Ignore(); }
        private static void Ignore_ActingBill_MappedProperties_NotHasAssociation_Prod(IMemberConfigurationExpression<ActingBill, ActingBill, object> o) { o.Ignore(); }
        private static void Ignore_ActingBill_MappedProperties_NotHasAssociation_StartOrderNo(IMemberConfigurationExpression<ActingBill, ActingBill, object> o) { o.Ignore(); }
        private static void Ignore_ActingBill_MappedProperties_NotHasAssociation_Expense(IMemberConfigurationExpression<ActingBill, ActingBill, object> o) { o.Ignore(); }
        /// <summary>
        /// LocationTransaction has three callbacks: one VAN and two numbered.
        /// </summary>
        private static void Ignore_LocationTransactionVAN_MappedProperties_NotHasAssociation(IMemberConfigurationExpression<LocationTransaction, LocationTransaction, object> o) { o.Ignore(); }
        private static void Ignore_LocationTransaction_MappedProperties_NotHasAssociation_2(IMemberConfigurationExpression<LocationTransaction, LocationTransaction, object> o) { o.Ignore(); }
        private static void Ignore_LocationTransaction_MappedProperties_NotHasAssociation_3(IMemberConfigurationExpression<LocationTransaction, LocationTransaction, object> o) { o.Ignore(); }
        /// <summary>
        /// PickListMaster has fourteen callbacks, three named and _4 to _14.
        /// </summary>
        private static void Ignore_PickListMaster_NotHasAssociati(IMemberConfigurationExpression<PickListMaster, PickListMaster, object> o) { o.Ignore(); }
        private static void Ignore_PickListMstrVAN_NotHasAssociation(IMemberConfigurationExpression<PickListMaster, PickListMaster, object> o) { o.Ignore(); }
        private static void Ignore_PickListMaster_NotHasAssociation_USE(IMemberConfigurationExpression<PickListMaster, PickListMaster, object> o) { o.Ignore(); }
        private static void Ignore_PickListMaster_MappedProperties_NotHasAssociation_4(IMemberConfigurationExpression<PickListMaster, PickListMaster, object> o) { o.Ignore(); }
        private static void Ignore_PickListMaster_MappedProperties_NotHasAssociation_5(IMemberConfigurationExpression<PickListMaster, PickListMaster, object> o) { o.Ignore(); }
        private static void Ignore_PickListMaster_MappedProperties_NotHasAssociation_6(IMemberConfigurationExpression<PickListMaster, PickListMaster, object> o) { o.Ignore(); }
        private static void Ignore_PickListMaster_MappedProperties_NotHasAssociation_7(IMemberConfigurationExpression<PickListMaster, PickListMaster, object> o) { o.Ignore(); }
        private static void Ignore_PickListMaster_MappedProperties_NotHasAssociation_8(IMemberConfigurationExpression<PickListMaster, PickListMaster, object> o) { o.Ignore(); }
        private static void Ignore_PickListMaster_MappedProperties_NotHasAssociation_9(IMemberConfigurationExpression<PickListMaster, PickListMaster, object> o) { o.Ignore(); }
        private static void Ignore_PickListMaster_MappedProperties_NotHasAssociation_10(IMemberConfigurationExpression<PickListMaster, PickListMaster, object> o) { o.Ignore(); }
        private static void Ignore_PickListMaster_MappedProperties_NotHasAssociation_11(IMemberConfigurationExpression<PickListMaster, PickListMaster, object> o) { o.Ignore(); }
        private static void Ignore_PickListMaster_MappedProperties_NotHasAssociation_12(IMemberConfigurationExpression<PickListMaster, PickListMaster, object> o) { o.Ignore(); }
        private static void Ignore_PickListMaster_MappedProperties_NotHasAssociation_13(IMemberConfigurationExpression<PickListMaster, PickListMaster, object> o) { o.Ignore(); }
        private static void Ignore_PickListMaster_MappedProperties_NotHasAssociation_14(IMemberConfigurationExpression<PickListMaster, PickListMaster, object> o) { o.Ignore(); }
        /// <summary>
        /// The 23rd OrderMaster callback and the last named one. The numbered _24 to _36 that
        /// follow bring OrderMaster to 36.
        /// </summary>
        private static void Ignore_OrderMaster_MappedProperties_NotHasAssociation_NotGoBackHu(IMemberConfigurationExpression<OrderMaster, OrderMaster, object> o) { o.Ignore(); }
        private static void Ignore_OrderMaster_MappedProperties_NotHasAssociation_24(IMemberConfigurationExpression<OrderMaster, OrderMaster, object> o) { o.Ignore(); }
        private static void Ignore_OrderMaster_MappedProperties_NotHasAssociation_25(IMemberConfigurationExpression<OrderMaster, OrderMaster, object> o) { o.Ignore(); }
        private static void Ignore_OrderMaster_MappedProperties_NotHasAssociation_26(IMemberConfigurationExpression<OrderMaster, OrderMaster, object> o) { o.Ignore(); }
        private static void Ignore_OrderMaster_MappedProperties_NotHasAssociation_27(IMemberConfigurationExpression<OrderMaster, OrderMaster, object> o) { o.Ignore(); }
        private static void Ignore_OrderMaster_MappedProperties_NotHasAssociation_28(IMemberConfigurationExpression<OrderMaster, OrderMaster, object> o) { o.Ignore(); }
        private static void Ignore_OrderMaster_MappedProperties_NotHasAssociation_29(IMemberConfigurationExpression<OrderMaster, OrderMaster, object> o) { o.Ignore(); }
        private static void Ignore_OrderMaster_MappedProperties_NotHasAssociation_30(IMemberConfigurationExpression<OrderMaster, OrderMaster, object> o) { o.Ignore(); }
        private static void Ignore_OrderMaster_MappedProperties_NotHasAssociation_31(IMemberConfigurationExpression<OrderMaster, OrderMaster, object> o) { o.Ignore(); }
        private static void Ignore_OrderMaster_MappedProperties_NotHasAssociation_32(IMemberConfigurationExpression<OrderMaster, OrderMaster, object> o) { o.Ignore(); }
        private static void Ignore_OrderMaster_MappedProperties_NotHasAssociation_33(IMemberConfigurationExpression<OrderMaster, OrderMaster, object> o) { o.Ignore(); }
        private static void Ignore_OrderMaster_MappedProperties_NotHasAssociation_34(IMemberConfigurationExpression<OrderMaster, OrderMaster, object> o) { o.Ignore(); }
        private static void Ignore_OrderMaster_MappedProperties_NotHasAssociation_35(IMemberConfigurationExpression<OrderMaster, OrderMaster, object> o) { o.Ignore(); }
        private static void Ignore_OrderMaster_MappedProperties_NotHasAssociation_36(IMemberConfigurationExpression<OrderMaster, OrderMaster, object> o) { o.Ignore(); }
        /// <summary>
        /// SequenceMaster has nine callbacks, four named and _5 to _9.
        /// </summary>
        private static void Ignore_SequenceMaster_NotHasAssociation(IMemberConfigurationExpression<SequenceMaster, SequenceMaster, object> o) { o.Ignore(); }
        private static void Ignore_SequenceMstrVAN_NotHasAssociation(IMemberConfigurationExpression<SequenceMaster, SequenceMaster, object> o) { o.Ignore(); }
        private static void Ignore_SequenceMaster_NotHasAssociation_USE(IMemberConfigurationExpression<SequenceMaster, SequenceMaster, object> o) { o.Ignore(); }
        private static void Ignore_SequenceMaster_MappedProperties_NotHasAssociation_IsReceive(IMemberConfigurationExpression<SequenceMaster, SequenceMaster, object> o) { o.Ignore(); }
        private static void Ignore_SequenceMaster_MappedProperties_NotHasAssociation_5(IMemberConfigurationExpression<SequenceMaster, SequenceMaster, object> o) { o.Ignore(); }
        private static void Ignore_SequenceMaster_MappedProperties_NotHasAssociation_6(IMemberConfigurationExpression<SequenceMaster, SequenceMaster, object> o) { o.Ignore(); }
        private static void Ignore_SequenceMaster_MappedProperties_NotHasAssociation_7(IMemberConfigurationExpression<SequenceMaster, SequenceMaster, object> o) { o.Ignore(); }
        private static void Ignore_SequenceMaster_MappedProperties_NotHasAssociation_8(IMemberConfigurationExpression<SequenceMaster, SequenceMaster, object> o) { o.Ignore(); }
        private static void Ignore_SequenceMaster_MappedProperties_NotHasAssociation_9(IMemberConfigurationExpression<SequenceMaster, SequenceMaster, object> o) { o.Ignore(); }
        /// <summary>
        /// InspectResult has eight callbacks, three named and _4 to _8.
        /// </summary>
        private static void Ignore_InspectResult_NotHasAssociation(IMemberConfigurationExpression<InspectResult, InspectResult, object> o) { o.Ignore(); }
        private static void Ignore_InspectResultVAN_NotHasAssociation(IMemberConfigurationExpression<InspectResult, InspectResult, object> o) { o.Ignore(); }
        private static void Ignore_InspectResult_NotHasAssociation_USE(IMemberConfigurationExpression<InspectResult, InspectResult, object> o) { o.Ignore(); }
        private static void Ignore_InspectResult_MappedProperties_NotHasAssociation_4(IMemberConfigurationExpression<InspectResult, InspectResult, object> o) { o.Ignore(); }
        private static void Ignore_InspectResult_MappedProperties_NotHasAssociation_5(IMemberConfigurationExpression<InspectResult, InspectResult, object> o) { o.Ignore(); }
        private static void Ignore_InspectResult_MappedProperties_NotHasAssociation_6(IMemberConfigurationExpression<InspectResult, InspectResult, object> o) { o.Ignore(); }
        private static void Ignore_InspectResult_MappedProperties_NotHasAssociation_7(IMemberConfigurationExpression<InspectResult, InspectResult, object> o) { o.Ignore(); }
        private static void Ignore_InspectResult_MappedProperties_NotHasAssociation_8(IMemberConfigurationExpression<InspectResult, InspectResult, object> o) { o.Ignore(); }
        /// <summary>
        /// Hu has this single callback.
        /// </summary>
        private static void Ignore_HuVAN_MappedProperties_NotHasAssociation(IMemberConfigurationExpression<Hu, Hu, object> o) { o.Ignore(); }
       
        /// <summary>
        /// RejectDetail's 14 callbacks come in two runs of seven, split by the OrderBomDetail and
        /// InspectDetail ones; the second run picks up at _8.
        /// </summary>
        private static void Ignore_RejectDetailVAN_MappedProperties_NotHasAssociation(IMemberConfigurationExpression<RejectDetail, RejectDetail, object> o) { o.Ignore(); }
        private static void Ignore_RejectDetail_MappedProperties_NotHasAssociation_USE(IMemberConfigurationExpression<RejectDetail, RejectDetail, object> o) { o.Ignore(); }
        private static void Ignore_RejectDetail_MappedProperties_NotHasAssociation_3(IMemberConfigurationExpression<RejectDetail, RejectDetail, object> o) { o.Ignore(); }
        private static void Ignore_RejectDetail_MappedProperties_NotHasAssociation_4(IMemberConfigurationExpression<RejectDetail, RejectDetail, object> o) { o.Ignore(); }
        private static void Ignore_RejectDetail_MappedProperties_NotHasAssociation_5(IMemberConfigurationExpression<RejectDetail, RejectDetail, object> o) { o.Ignore(); }
        private static void Ignore_RejectDetail_MappedProperties_NotHasAssociation_6(IMemberConfigurationExpression<RejectDetail, RejectDetail, object> o) { o.Ignore(); }
        private static void Ignore_RejectDetail_MappedProperties_NotHasAssociation_7(IMemberConfigurationExpression<RejectDetail, RejectDetail, object> o) { o.Ignore(); }
        /// <summary>
        /// OrderBomDetail has nine callbacks, three named and _4 to _9. They fit only
        /// OrderBomDetail-to-OrderBomDetail maps, not the OrderBomDetail-to-OrderDetail map in
        /// Install, whose destination type differs.
        /// </summary>
        private static void Ignore_OrderBomDetail_MappedProperties_NotHasAssociation(IMemberConfigurationExpression<OrderBomDetail, OrderBomDetail, object> o) { o.Ignore(); }
        private static void Ignore_OrderBomDetailVAN_MappedProperties_NotHasAssociation(IMemberConfigurationExpression<OrderBomDetail, OrderBomDetail, object> o) { o.Ignore(); }
        private static void Ignore_OrderBomDetail_MappedProperties_NotHasAssociation_USE(IMemberConfigurationExpression<OrderBomDetail, OrderBomDetail, object> o) { o.Ignore(); }
        private static void Ignore_OrderBomDetail_MappedProperties_NotHasAssociation_4(IMemberConfigurationExpression<OrderBomDetail, OrderBomDetail, object> o) { o.Ignore(); }
        private static void Ignore_OrderBomDetail_MappedProperties_NotHasAssociation_5(IMemberConfigurationExpression<OrderBomDetail, OrderBomDetail, object> o) { o.Ignore(); }
        private static void Ignore_OrderBomDetail_MappedProperties_NotHasAssociation_6(IMemberConfigurationExpression<OrderBomDetail, OrderBomDetail, object> o) { o.Ignore(); }
        private static void Ignore_OrderBomDetail_MappedProperties_NotHasAssociation_7(IMemberConfigurationExpression<OrderBomDetail, OrderBomDetail, object> o) { o.Ignore(); }
        private static void Ignore_OrderBomDetail_MappedProperties_NotHasAssociation_8(IMemberConfigurationExpression<OrderBomDetail, OrderBomDetail, object> o) { o.Ignore(); }
        private static void Ignore_OrderBomDetail_MappedProperties_NotHasAssociation_9(IMemberConfigurationExpression<OrderBomDetail, OrderBomDetail, object> o) { o.Ignore(); }
        /// <summary>
        /// InspectDetail has seven callbacks. Like the OrderBomDetail ones, they do not fit the
        /// InspectDetail-to-OrderDetail map in Install.
        /// </summary>
        private static void Ignore_InspectDetail_MappedProperties_NotHasAssociation(IMemberConfigurationExpression<InspectDetail, InspectDetail, object> o) { o.Ignore(); }
        private static void Ignore_InspectDetailVAN_MappedProperties_NotHasAssociation(IMemberConfigurationExpression<InspectDetail, InspectDetail, object> o) { o.Ignore(); }
        private static void Ignore_InspectDetail_MappedProperties_NotHasAssociation_USE(IMemberConfigurationExpression<InspectDetail, InspectDetail, object> o) { o.Ignore(); }
        private static void Ignore_InspectDetail_MappedProperties_NotHasAssociation_4(IMemberConfigurationExpression<InspectDetail, InspectDetail, object> o) { o.Ignore(); }
        private static void Ignore_InspectDetail_MappedProperties_NotHasAssociation_5(IMemberConfigurationExpression<InspectDetail, InspectDetail, object> o) { o.Ignore(); }
        private static void Ignore_InspectDetail_MappedProperties_NotHasAssociation_6(IMemberConfigurationExpression<InspectDetail, InspectDetail, object> o) { o.Ignore(); }
        private static void Ignore_InspectDetail_MappedProperties_NotHasAssociation_7(IMemberConfigurationExpression<InspectDetail, InspectDetail, object> o) { o.Ignore(); }
        /// <summary>
        /// Second RejectDetail run, _8 to _14.
        /// </summary>
        private static void Ignore_RejectDetail_MappedProperties_NotHasAssociation_8(IMemberConfigurationExpression<RejectDetail, RejectDetail, object> o) { o.Ignore(); }
        private static void Ignore_RejectDetail_MappedProperties_NotHasAssociation_9(IMemberConfigurationExpression<RejectDetail, RejectDetail, object> o) { o.Ignore(); }
        private static void Ignore_RejectDetail_MappedProperties_NotHasAssociation_10(IMemberConfigurationExpression<RejectDetail, RejectDetail, object> o) { o.Ignore(); }
        private static void Ignore_RejectDetail_MappedProperties_NotHasAssociation_11(IMemberConfigurationExpression<RejectDetail, RejectDetail, object> o) { o.Ignore(); }
        private static void Ignore_RejectDetail_MappedProperties_NotHasAssociation_12(IMemberConfigurationExpression<RejectDetail, RejectDetail, object> o) { o.Ignore(); }
        private static void Ignore_RejectDetail_MappedProperties_NotHasAssociation_13(IMemberConfigurationExpression<RejectDetail, RejectDetail, object> o) { o.Ignore(); }
        private static void Ignore_RejectDetail_MappedProperties_NotHasAssociation_14(IMemberConfigurationExpression<RejectDetail, RejectDetail, object> o) { o.Ignore(); }

        /// <summary>
        /// The type arguments, not the name, decide where this fits: a MrpFiPlan-to-MrpFiPlan map.
        /// </summary>
        private static void Ignore_DetailVAN_MappedProperties_NotHasAssociation(IMemberConfigurationExpression<MrpFiPlan, MrpFiPlan, object> o) { o.Ignore(); }
        /// <summary>
        /// Fits the MrpExSectionPlan self-map in Install, but not the
        /// ProdLineExInstance-to-MrpExSectionPlan map, since its source type is MrpExSectionPlan.
        /// </summary>
        private static void Ignore_SectionPlanVAN_MappedProperties_NotHasAssociation(IMemberConfigurationExpression<MrpExSectionPlan, MrpExSectionPlan, object> o) { o.Ignore(); }
        /// <summary>
        /// Fits ProdLineExInstance-to-ProdLineExInstance only; the map in Install that starts from
        /// ProdLineExInstance has another destination type.
        /// </summary>
        private static void Ignore_ProdLineExInstanceVAN_MappedProperties_NotHasAssociation(IMemberConfigurationExpression<ProdLineExInstance, ProdLineExInstance, object> o) { o.Ignore(); }
        /// <summary>
        /// Typed on ProdLineEx, a type distinct from ProdLineExInstance, so it fits neither of the
        /// maps that involve ProdLineExInstance.
        /// </summary>
        private static void Ignore_ProdLineExMstrVAN_MappedProperties_NotHasAssociation(IMemberConfigurationExpression<ProdLineEx, ProdLineEx, object> o) { o.Ignore(); }
        /// <summary>
        /// Both MrpExItemPlan callbacks fit the MrpExItemPlan self-map in Install.
        /// </summary>
        private static void Ignore_IteamPlanVAN_MappedProperties_NotHasAssociation(IMemberConfigurationExpression<MrpExItemPlan, MrpExItemPlan, object> o) { o.Ignore(); }
        private static void Ignore_IteamPlanVAN_MappedProperties_NotHasAssociation_USE(IMemberConfigurationExpression<MrpExItemPlan, MrpExItemPlan, object> o) { o.Ignore(); }

        /// <summary>
        /// Fits the MrpExShiftPlan self-map in Install.
        /// </summary>
        private static void Ignore_ShiftPlanVAN_MappedProperties_NotHasAssociation(IMemberConfigurationExpression<MrpExShiftPlan, MrpExShiftPlan, object> o) { o.Ignore(); }
        /// <summary>
        /// WorkCalendar has six callbacks, two named and _3 to _6.
        /// </summary>
        private static void Ignore_WorkCalendarVAN_MappedProperties_NotHasAssociation(IMemberConfigurationExpression<WorkCalendar, WorkCalendar, object> o) { o.Ignore(); }
        private static void Ignore_WorkCalendarVAN_MappedProperties_NotHasAssociation_USE(IMemberConfigurationExpression<WorkCalendar, WorkCalendar, object> o) { o.Ignore(); }
        private static void Ignore_WorkCalendarVAN_MappedProperties_NotHasAssociation_3(IMemberConfigurationExpression<WorkCalendar, WorkCalendar, object> o) { o.Ignore(); }
        private static void Ignore_WorkCalendarVAN_MappedProperties_NotHasAssociation_4(IMemberConfigurationExpression<WorkCalendar, WorkCalendar, object> o) { o.Ignore(); }
        private static void Ignore_WorkCalendarVAN_MappedProperties_NotHasAssociation_5(IMemberConfigurationExpression<WorkCalendar, WorkCalendar, object> o) { o.Ignore(); }
        private static void Ignore_WorkCalendarVAN_MappedProperties_NotHasAssociation_6(IMemberConfigurationExpression<WorkCalendar, WorkCalendar, object> o) { o.Ignore(); }
        /// <summary>
        /// MrpMiShiftPlan and MrpShipPlan each have one callback, and each has a self-map in
        /// Install that it fits.
        /// </summary>
        private static void Ignore_MrpMiShiftPlan_MappedProperties_NotHasAssociation(IMemberConfigurationExpression<MrpMiShiftPlan, MrpMiShiftPlan, object> o) { o.Ignore(); }
        private static void Ignore_MrpShipPlan_MappedProperties_NotHasAssociation(IMemberConfigurationExpression<MrpShipPlan, MrpShipPlan, object> o) { o.Ignore(); }
        #endregion 排除AM不能映射的属性

        /// <summary>
        /// Configures AutoMapper with a map for every pair that the managers map. Members of the same
        /// name are copied; where a MapDomainMember helper supplies a member, the map uses it.
        /// </summary>
        public void Install(IWindsorContainer container, IConfigurationStore store)
        {
            // The lambda is the only source of maps for the static Mapper. AutoMapper builds the
            // maps after it returns, so the CreateMap calls below can come in any order. The
            // RemoveAll step runs first inside it and casts SourceExtensionMethods to
            // List<MethodInfo>. If that collection were of another type, the cast would throw
            // InvalidCastException and initialization would fail.
            Mapper.Initialize(cfg =>
            {
                // .NET 10's System.Linq declares private generic extension methods with constraints
                // that AutoMapper 8 fails to close over a member's type: it maps from public ones only.
                ((System.Collections.Generic.List<System.Reflection.MethodInfo>)((AutoMapper.Configuration.IProfileConfiguration)cfg).SourceExtensionMethods).RemoveAll(method => !method.IsPublic);
                // Same-type maps: Map(source) returns a new instance with each same-named member
                // copied, and Map(source, existing) writes those members onto an existing
                // instance. A non-collection member whose type has no map of its own is assigned
                // as is, so the copy and the source share that object.
                cfg.CreateMap<MrpExSectionPlan, MrpExSectionPlan>();
                // None of the MRP plan maps in this group has member options, so each of their
                // members is matched purely by name.
                cfg.CreateMap<MrpExShiftPlan, MrpExShiftPlan>();
                cfg.CreateMap<MrpMiShiftPlan, MrpMiShiftPlan>();
                cfg.CreateMap<MrpShipPlan, MrpShipPlan>();
                cfg.CreateMap<MrpExItemPlan, MrpExItemPlan>();
                // Cross-type map: MrpExSectionPlan members that share a name with a
                // ProdLineExInstance member are copied by convention, while MrpSpeed is read
                // through MapDomainMemberMrpSpeed. Destination members with no source match stay
                // at whatever a new MrpExSectionPlan starts with. This configuration belongs to
                // this pair only; the MrpExSectionPlan self-map above is separate.
                cfg.CreateMap<ProdLineExInstance, MrpExSectionPlan>()
                    .ForMember(d => d.MrpSpeed, o => o.MapFrom(s => MapDomainMemberMrpSpeed(s)));
                // Because this self-map exists, AutoMapper also uses it for any IpDetail-typed
                // member met while mapping another object, so such a nested IpDetail is copied as
                // a new instance rather than shared. The same holds for IpLocationDetail and
                // FlowDetail below.
                cfg.CreateMap<IpDetail, IpDetail>();
                cfg.CreateMap<IpLocationDetail, IpLocationDetail>();
                cfg.CreateMap<FlowDetail, FlowDetail>();
                // The three readers return the same properties the name convention would copy, so
                // the results match a plain self-map. Declaring them explicitly marks
                // FlowStrategy, Description and Code as configured, so a ForAllOtherMembers added
                // after them would leave exactly these three mapped.
                cfg.CreateMap<FlowMaster, FlowMaster>()
                    .ForMember(d => d.FlowStrategy, o => o.MapFrom(s => MapDomainMemberFlowStrategy(s)))
                    .ForMember(d => d.Description, o => o.MapFrom(s => MapDomainMemberDescription(s)))
                    .ForMember(d => d.Code, o => o.MapFrom(s => MapDomainMemberCode(s)));
                // The copy keeps the source's Sequence and Id, read through their readers. Code
                // that tells OrderDetail objects apart by Id therefore sees source and copy as the
                // same detail until Id is changed.
                cfg.CreateMap<OrderDetail, OrderDetail>()
                    .ForMember(d => d.Sequence, o => o.MapFrom(s => MapDomainMemberSequence(s)))
                    .ForMember(d => d.Id, o => o.MapFrom(s => MapDomainMemberID(s)));
                // Only members named alike in RoutingDetail and OrderOperation are filled.
                // Mapper.Initialize does not check that every OrderOperation member has a source,
                // so unmatched ones silently keep their initial values.
                cfg.CreateMap<RoutingDetail, OrderOperation>();
                // OrderBomDetail and InspectDetail become OrderDetail through name matching only.
                // The Sequence and Id readers on the OrderDetail self-map do not apply here, since
                // each source-destination pair has its own configuration, so Id on the result
                // comes from a same-named source member if there is one.
                cfg.CreateMap<OrderBomDetail, OrderDetail>();
                cfg.CreateMap<InspectDetail, OrderDetail>();
            });
        }

        #region 设置关系
        /// <summary>
        /// The return type is written with its full namespace because the plain name FlowStrategy
        /// in this class resolves to the imported entity type. The value returned is the source's
        /// own FlowStrategy, unchanged.
        /// </summary>
        private static com.Daldezo.CodeMaster.FlowStrategy MapDomainMemberFlowStrategy(FlowMaster ord) { return ord.FlowStrategy; }
        /// <summary>
        /// Description and Code are returned as the same string references the source holds; a null
        /// passes through as null.
        /// </summary>
        private static string MapDomainMemberDescription(FlowMaster ord) { return ord.Description; }
        private static string MapDomainMemberCode(FlowMaster ord) { return ord.Code; }
        /// <summary>
        /// Sequence and Id come back as int. MapDomainMemberSequenceOrderDetail and
        /// MapDomainMemberIDOrderDetail below have identical bodies, so either pair gives the same
        /// values.
        /// </summary>
        private static int MapDomainMemberSequence(OrderDetail ord) { return ord.Sequence; }
        private static int MapDomainMemberID(OrderDetail ord) { return ord.Id; }
        /// <summary>
        /// These return the OrderMaster SubType and Type unchanged. MapDomainMemberTypeOM below has
        /// the same body as MapDomainMemberType. MapDomainMemberSubType1 and MapDomainMemberType1
        /// read the same two properties but narrow them to short.
        /// </summary>
        private static com.Daldezo.CodeMaster.OrderSubType MapDomainMemberSubType(OrderMaster om) { return om.SubType; }
        private static com.Daldezo.CodeMaster.OrderType MapDomainMemberType(OrderMaster om) { return om.Type; }
        private static int MapDomainMemberSequenceOrderDetail(OrderDetail ord) { return ord.Sequence; }
        private static int MapDomainMemberIDOrderDetail(OrderDetail ord) { return ord.Id; }
        /// <summary>
        /// The Id readers differ by source type and result type: PlanBill, ActingBill and
        /// InspectResult Ids come back as int, while the LocationTransaction Id comes back as long.
        /// </summary>
        private static int MapDomainMemberIdPB(PlanBill pb) { return pb.Id; }
        private static int MapDomainMemberIdAB(ActingBill ab) { return ab.Id; }
        private static long MapDomainMemberIdLT(LocationTransaction lt) { return lt.Id; }
        /// <summary>
        /// PickListMaster and SequenceMaster each have a WindowTime and a StartTime reader.
        /// DateTime is a value type, so the destination receives its own copy of the value.
        /// </summary>
        private static DateTime MapDomainMemberWindowTimePL(PickListMaster pl) { return pl.WindowTime; }
        private static DateTime MapDomainMemberStartTimePL(PickListMaster pl) { return pl.StartTime; }
        private static com.Daldezo.CodeMaster.OrderType MapDomainMemberTypeOM(OrderMaster om) { return om.Type; }
        /// <summary>
        /// Ignores its argument and always returns IpType.Sequence, so every SequenceMaster yields
        /// that IpType whatever its own fields hold. Because s is never read, this reader does not
        /// dereference it.
        /// </summary>
        private static com.Daldezo.CodeMaster.IpType MapDomainMemberTypeS(SequenceMaster s) { return com.Daldezo.CodeMaster.IpType.Sequence; }
        private static DateTime MapDomainMemberWindowTimeS(SequenceMaster s) { return s.WindowTime; }
        private static DateTime MapDomainMemberStartTimeS(SequenceMaster s) { return s.StartTime; }
        /// <summary>
        /// These four readers carry the InspectResult's creation user name, creation user id,
        /// creation date and Id unchanged, so a destination built with them keeps the original
        /// creation details.
        /// </summary>
        private static string MapDomainMemberCreateUserNameIR(InspectResult s) { return s.CreateUserName; }
        private static int MapDomainMemberCreateUserIdIR(InspectResult s) { return s.CreateUserId; }
        private static DateTime MapDomainMemberCreateDateIR(InspectResult s) { return s.CreateDate; }
        private static int MapDomainMemberIdIR(InspectResult s) { return s.Id; }
        /// <summary>
        /// Each reader that returns short converts the source property with an explicit cast. In
        /// C#'s default unchecked context, a value outside short's range is not rejected; only its
        /// low 16 bits are kept. For example, an underlying value of 40000 would come back as
        /// -25536.
        /// </summary>
        private static short MapDomainMemberOrderStrategy(OrderMaster s) { return (short)s.OrderStrategy; }
        private static short MapDomainMemberQualityType(OrderMaster s) { return (short)s.QualityType; }
        private static short MapDomainMemberStatus(OrderMaster s) { return (short)s.Status; }
        private static short MapDomainMemberSubType1(OrderMaster s) { return (short)s.SubType; }
        private static short MapDomainMemberType1(OrderMaster s) { return (short)s.Type; }
        private static short MapDomainMemberPriority(OrderMaster s) { return (short)s.Priority; }
        /// <summary>
        /// The numbers on the QualityType readers, 1 through 9, only keep the names unique across
        /// source types. Each one reads the QualityType of its own parameter type: OrderDetail
        /// here, then IpMaster, IpDetail, PickListMaster, ReceiptMaster, SequenceMaster,
        /// SequenceDetail, ReceiptDetail and MiscOrderMaster.
        /// </summary>
        private static short MapDomainMemberQualityType1(OrderDetail s) { return (short)s.QualityType; }
        private static short MapDomainMemberQualityType2(IpMaster s) { return (short)s.QualityType; }
        /// <summary>
        /// IpMaster also has readers for OrderSubType and OrderType, narrowed to short like its
        /// QualityType.
        /// </summary>
        private static short MapDomainMemberOrderSubType(IpMaster s) { return (short)s.OrderSubType; }
        private static short MapDomainMemberOrderType(IpMaster s) { return (short)s.OrderType; }
        private static short MapDomainMemberQualityType3(IpDetail s) { return (short)s.QualityType; }
        private static short MapDomainMemberQualityType4(PickListMaster s) { return (short)s.QualityType; }
        private static short MapDomainMemberOrderType1(PickListMaster s) { return (short)s.OrderType; }
        private static short MapDomainMemberQualityType5(ReceiptMaster s) { return (short)s.QualityType; }
        private static short MapDomainMemberOrderSubType1(ReceiptMaster s) { return (short)s.OrderSubType; }
        private static short MapDomainMemberOrderType2(ReceiptMaster s) { return (short)s.OrderType; }
        /// <summary>
        /// SequenceMaster's Status, QualityType and OrderType readers return short, next to the
        /// reader above that returns IpType.Sequence as a constant.
        /// </summary>
        private static short MapDomainMemberStatus1(SequenceMaster s) { return (short)s.Status; }
        private static short MapDomainMemberQualityType6(SequenceMaster s) { return (short)s.QualityType; }
        private static short MapDomainMemberOrderType3(SequenceMaster s) { return (short)s.OrderType; }
        private static short MapDomainMemberQualityType7(SequenceDetail s) { return (short)s.QualityType; }
        /// <summary>
        /// HuOption is narrowed to short under the same 16-bit range rule as the readers above.
        /// </summary>
        private static short MapDomainMemberHuOption(Hu s) { return (short)s.HuOption; }
        

        /// <summary>
        /// These four readers narrow OrderBomDetail's OrderType, OrderSubType, FeedMethod and
        /// BackFlushMethod to short. Because they take an OrderBomDetail, they fit any map whose
        /// source is OrderBomDetail, including its map onto OrderDetail.
        /// </summary>
        private static short MapDomainMemberOrderType4(OrderBomDetail s) { return (short)s.OrderType; }
        private static short MapDomainMemberOrderSubType2(OrderBomDetail s) { return (short)s.OrderSubType; }
        private static short MapDomainMemberFeedMethod(OrderBomDetail s) { return (short)s.FeedMethod; }
        private static short MapDomainMemberBackFlushMethod(OrderBomDetail s) { return (short)s.BackFlushMethod; }

        
        /// <summary>
        /// ReceiptDetail has IpDetailType and QualityType readers; StockTakeMaster has only a Type
        /// reader.
        /// </summary>
        private static short MapDomainMemberIpDetailType(ReceiptDetail s) { return (short)s.IpDetailType; }
        private static short MapDomainMemberQualityType8(ReceiptDetail s) { return (short)s.QualityType; }
        private static short MapDomainMemberType2(StockTakeMaster s) { return (short)s.Type; }

        /// <summary>
        /// MiscOrderMaster has Status, Type and QualityType readers, each narrowed to short.
        /// </summary>
        private static short MapDomainMemberStatus2(MiscOrderMaster s) { return (short)s.Status; }
        private static short MapDomainMemberType3(MiscOrderMaster s) { return (short)s.Type; }
        private static short MapDomainMemberQualityType9(MiscOrderMaster s) { return (short)s.QualityType; }

        /// <summary>
        /// These read the RejectDetail's CurrentHandleQty as decimal and CurrentLocation as string,
        /// with no conversion; a null location passes through as null.
        /// </summary>
        private static decimal MapDomainMemberCurrentHandleQty(RejectDetail rej) { return rej.CurrentHandleQty; }
        private static string MapDomainMemberCurrentLocation(RejectDetail rej) { return rej.CurrentLocation; }

        /// <summary>
        /// The numbers on the Status and Type readers count per property name across source types.
        /// Type runs from Type1 on OrderMaster to Type5 on BillDetail, and Status runs from Status1
        /// on SequenceMaster to Status3 here on BillMaster.
        /// </summary>
        private static short MapDomainMemberStatus3(BillMaster s) { return (short)s.Status; }
        private static short MapDomainMemberSubType3(BillMaster s) { return (short)s.SubType; }
        private static short MapDomainMemberType4(BillMaster s) { return (short)s.Type; }


        /// <summary>
        /// BillDetail has only a Type reader, narrowed to short.
        /// </summary>
        private static short MapDomainMemberType5(BillDetail s) { return (short)s.Type; }

        /// <summary>
        /// This is the reader behind MrpSpeed in the ProdLineExInstance-to-MrpExSectionPlan map; it
        /// returns the instance's MrpSpeed as a double, unchanged.
        /// </summary>
        private static double MapDomainMemberMrpSpeed(ProdLineExInstance r) { return r.MrpSpeed; }
        /// <summary>
        /// Performs the same read on ProdLineEx. Its parameter type means it fits a map whose
        /// source is ProdLineEx, not the ProdLineExInstance map in Install.
        /// </summary>
        private static double MapDomainMemberMrpSpeed2(ProdLineEx r) { return r.MrpSpeed; }
        #endregion 设置关系
    }
}
