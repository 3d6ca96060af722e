-- Stock queries of the location lots (INV_LocationLotDet). Lots are taken first in, first out.
-- Only loose stock (no HU) that is not frozen is offered for consumption; a handling unit moves
-- as a whole. The flag p_isconsignment chooses own stock (false) or consignment stock (true).

-- Positive lots to issue from.
CREATE FUNCTION USP_Busi_GetPlusInventory(p_location text, p_item text, p_qualitytype smallint, p_occupytype smallint, p_isconsignment boolean)
RETURNS SETOF INV_LocationLotDet AS $$
    select l.* from INV_LocationLotDet l
    where l.Location = p_location and l.Item = p_item and l.QualityType = p_qualitytype and l.OccupyType = p_occupytype
      and l.IsConsignment = p_isconsignment and coalesce(l.HuId, '') = '' and not l.IsFreeze and l.Qty > 0
    order by l.Id
$$ LANGUAGE sql;

-- Negative lots that a receipt fills first.
CREATE FUNCTION USP_Busi_GetMinusInventory(p_location text, p_item text, p_qualitytype smallint, p_occupytype smallint, p_isconsignment boolean)
RETURNS SETOF INV_LocationLotDet AS $$
    select l.* from INV_LocationLotDet l
    where l.Location = p_location and l.Item = p_item and l.QualityType = p_qualitytype and l.OccupyType = p_occupytype
      and l.IsConsignment = p_isconsignment and coalesce(l.HuId, '') = '' and not l.IsFreeze and l.Qty < 0
    order by l.Id
$$ LANGUAGE sql;

-- Positive consignment lots of one plan bill.
CREATE FUNCTION USP_Busi_GetVoidInventory(p_location text, p_item text, p_planbill integer, p_qualitytype smallint, p_occupytype smallint)
RETURNS SETOF INV_LocationLotDet AS $$
    select l.* from INV_LocationLotDet l
    where l.Location = p_location and l.Item = p_item and l.PlanBill = p_planbill and l.QualityType = p_qualitytype and l.OccupyType = p_occupytype
      and l.IsConsignment and coalesce(l.HuId, '') = '' and not l.IsFreeze and l.Qty > 0
    order by l.Id
$$ LANGUAGE sql;

-- Positive consignment lots of one plan bill occupied by one order.
CREATE FUNCTION USP_Busi_GetVoidOccupyInventory(p_location text, p_item text, p_planbill integer, p_qualitytype smallint, p_occupytype smallint, p_occupyreferenceno text)
RETURNS SETOF INV_LocationLotDet AS $$
    select l.* from INV_LocationLotDet l
    where l.Location = p_location and l.Item = p_item and l.PlanBill = p_planbill and l.QualityType = p_qualitytype and l.OccupyType = p_occupytype
      and l.OccupyReferenceNo = p_occupyreferenceno
      and l.IsConsignment and coalesce(l.HuId, '') = '' and not l.IsFreeze and l.Qty > 0
    order by l.Id
$$ LANGUAGE sql;

-- Positive lots occupied by one order.
CREATE FUNCTION USP_Busi_GetOccupyInventory(p_location text, p_item text, p_qualitytype smallint, p_occupytype smallint, p_occupyreferenceno text, p_isconsignment boolean)
RETURNS SETOF INV_LocationLotDet AS $$
    select l.* from INV_LocationLotDet l
    where l.Location = p_location and l.Item = p_item and l.QualityType = p_qualitytype and l.OccupyType = p_occupytype
      and l.OccupyReferenceNo = p_occupyreferenceno
      and l.IsConsignment = p_isconsignment and coalesce(l.HuId, '') = '' and not l.IsFreeze and l.Qty > 0
    order by l.Id
$$ LANGUAGE sql;

-- Positive lots of one supplier: consignment lots whose plan bill is that party's, own lots made by it.
CREATE FUNCTION USP_Busi_GetManufacturePartyConsignmentInventory(p_location text, p_item text, p_qualitytype smallint, p_occupytype smallint, p_isconsignment boolean, p_manufactureparty text)
RETURNS SETOF INV_LocationLotDet AS $$
    select l.* from INV_LocationLotDet l left join BIL_PlanBill pb on pb.Id = l.PlanBill
    where l.Location = p_location and l.Item = p_item and l.QualityType = p_qualitytype and l.OccupyType = p_occupytype
      and l.IsConsignment = p_isconsignment and coalesce(pb.Party, l.ManufactureParty) = p_manufactureparty
      and coalesce(l.HuId, '') = '' and not l.IsFreeze and l.Qty > 0
    order by l.Id
$$ LANGUAGE sql;

-- Stock movements of the lots: each booked movement of a lot (a location transaction detail
-- naming that lot in its location) with its effective date.
CREATE VIEW VIEW_LotMovement AS
    select l.Id as LocationLotDetailId, l.Location, l.Item, l.HuId, l.LotNo, l.ManufactureParty,
           d.Qty, d.IsConsignment, d.QualityType, d.IsATP, d.IsFreeze, d.EffectiveDate
    from INV_LocationTransactionDet d join INV_LocationLotDet l on l.Id = d.LocationLotDetailId and l.Location = d.Location;

-- Stock per location, item and supplier as it stood at p_historydate: today's stock less the
-- movements effective after that date. p_location and p_item (item codes joined by commas) may
-- be null for all.
CREATE FUNCTION USP_Busi_GetHistoryInv(p_location text, p_item text, p_historydate timestamp)
RETURNS TABLE(Location varchar, Item varchar, ManufactureParty varchar, Qty numeric, CsQty numeric, RejectQty numeric, QualifyQty numeric, ATPQty numeric, FreezeQty numeric) AS $$
    select s.Location::varchar, s.Item::varchar, s.ManufactureParty::varchar, sum(s.Qty)::numeric,
           sum(case when s.IsConsignment then s.Qty else 0 end)::numeric,
           sum(case when s.QualityType = 2 then s.Qty else 0 end)::numeric,
           sum(case when s.QualityType = 0 then s.Qty else 0 end)::numeric,
           sum(case when s.IsATP then s.Qty else 0 end)::numeric,
           sum(case when s.IsFreeze then s.Qty else 0 end)::numeric
    from (select l.Location, l.Item, l.ManufactureParty, l.Qty, l.IsConsignment, l.QualityType, l.IsATP, l.IsFreeze
          from INV_LocationLotDet l
          union all
          select m.Location, m.Item, m.ManufactureParty, -m.Qty, m.IsConsignment, m.QualityType, m.IsATP, m.IsFreeze
          from VIEW_LotMovement m where m.EffectiveDate > p_historydate) s
    where (p_location is null or s.Location = p_location)
      and (p_item is null or s.Item = any(string_to_array(p_item, ',')))
    group by s.Location, s.Item, s.ManufactureParty
    having sum(s.Qty) <> 0
    order by s.Location, s.Item, s.ManufactureParty
$$ LANGUAGE sql;

-- Stock per handling unit as it stood at p_historydate, in the same way. HuId and LotNo are the
-- fifth and sixth columns.
CREATE FUNCTION USP_Busi_GetHuHistoryInv(p_location text, p_item text, p_historydate timestamp)
RETURNS TABLE(Location varchar, Item varchar, Qty numeric, QualityType integer, HuId varchar, LotNo varchar) AS $$
    select s.Location::varchar, s.Item::varchar, sum(s.Qty)::numeric, s.QualityType::integer, s.HuId::varchar, s.LotNo::varchar
    from (select l.Location, l.Item, l.Qty, l.QualityType, l.HuId, l.LotNo
          from INV_LocationLotDet l
          union all
          select m.Location, m.Item, -m.Qty, m.QualityType, m.HuId, m.LotNo
          from VIEW_LotMovement m where m.EffectiveDate > p_historydate) s
    where coalesce(s.HuId, '') <> ''
      and (p_location is null or s.Location = p_location)
      and (p_item is null or s.Item = any(string_to_array(p_item, ',')))
    group by s.Location, s.Item, s.QualityType, s.HuId, s.LotNo
    having sum(s.Qty) <> 0
    order by s.Location, s.Item, s.HuId
$$ LANGUAGE sql;
