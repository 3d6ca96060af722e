-- Stock available to promise per stock row: qualified and not frozen.
CREATE VIEW VIEW_LocationDet AS
SELECT Id, Item, Location, Qty AS ATPQty FROM INV_LocationLotDet WHERE QualityType = 0 AND IsFreeze = false;

-- The open lines of the shipping notices in transit at the snapshot, stored for it and returned.
CREATE FUNCTION USP_Busi_MRP_GetTransitOrder(p_SnapTime timestamp) RETURNS SETOF MRP_TransitOrder AS $$
    INSERT INTO MRP_TransitOrder (SnapTime, Item, ShippedQty, ReceivedQty)
    SELECT p_SnapTime, d.Item, d.Qty, d.ReceivedQty
    FROM ORD_IpDet d
    WHERE d.IsClose = false AND d.Qty > d.ReceivedQty
    RETURNING *;
$$ LANGUAGE sql;

-- The open lines of submitted and running orders at the snapshot with their open quantity,
-- stored for it and returned. Distribution orders are the independent demand.
CREATE FUNCTION USP_Busi_MRP_GetActiveOrder(p_SnapTime timestamp) RETURNS SETOF MRP_ActiveOrder AS $$
    INSERT INTO MRP_ActiveOrder (SnapTime, Flow, OrderType, Item, LocationFrom, LocationTo, PartyTo, StartTime, WindowTime, OrderDetId, DemandQty, IsIndepentDemand)
    SELECT p_SnapTime, m.Flow, m.Type, d.Item, coalesce(d.LocationFrom, m.LocationFrom), coalesce(d.LocationTo, m.LocationTo), m.PartyTo,
           m.StartTime, m.WindowTime, d.Id, d.OrderedQty - o.DoneQty, m.Type = 3
    FROM ORD_OrderDet d
    INNER JOIN ORD_OrderMstr m ON m.OrderNo = d.OrderNo
    CROSS JOIN LATERAL (SELECT CASE WHEN m.Type = 3 THEN d.ShipQty ELSE d.RecQty END AS DoneQty) o
    WHERE m.Status IN (1, 2) AND d.OrderedQty > o.DoneQty
    RETURNING *;
$$ LANGUAGE sql;

-- Ends a snapshot. An MRP snapshot, which the planning run reads, also takes the stock (with the
-- safe and max stock of the first route to it) and the transit; an automatic one has them already.
CREATE FUNCTION USP_Busi_MRP_SnapData(p_SnapTime timestamp, p_SnapType int) RETURNS void AS $$
BEGIN
    IF p_SnapType = 1 THEN
        INSERT INTO MRP_InventoryBalance (SnapTime, Item, Location, Qty, SafeStock, MaxStock)
        SELECT p_SnapTime, v.Item, v.Location, v.Qty, coalesce(f.SafeStock, 0), coalesce(f.MaxStock, 0)
        FROM (SELECT Item, Location, sum(ATPQty) AS Qty FROM VIEW_LocationDet
              WHERE Id NOT IN (SELECT l.Id FROM MRP_LocationDet l WHERE l.SnapTime = p_SnapTime)
              GROUP BY Item, Location) v
        LEFT JOIN LATERAL (SELECT SafeStock, MaxStock FROM MRP_MrpFlowDet
                           WHERE SnapTime = p_SnapTime AND Item = v.Item AND LocationTo = v.Location
                           ORDER BY Id LIMIT 1) f ON true;
        PERFORM USP_Busi_MRP_GetTransitOrder(p_SnapTime);
    END IF;
END
$$ LANGUAGE plpgsql;

-- Ends the extrusion schedule of a week: the item plans of the version take the time window of
-- their section plan, within which they are in effect.
CREATE FUNCTION USP_Busi_MRP_ScheduleEx(p_DateIndex text, p_SnapTime timestamp, p_PlanVersion timestamp) RETURNS void AS $$
    UPDATE MRP_MrpExItemPlan i SET DateTimeFrom = s.StartTime, DateTimeTo = s.WindowTime, EffectiveDate = s.WindowTime
    FROM MRP_MrpExSectionPlan s
    WHERE s.Id = i.SectionId AND i.PlanVersion = p_PlanVersion AND i.DateIndex = p_DateIndex;
$$ LANGUAGE sql;
