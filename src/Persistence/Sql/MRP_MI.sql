-- The hourly MI plans of a release, one row per shift-plan row and hour of its shift.
CREATE TABLE MRP_MrpMiHourPlan (
    Id serial PRIMARY KEY,
    DateIndexId int NOT NULL,
    ShiftPlanId int NOT NULL,
    ProductLine varchar(255),
    PlanDate timestamp,
    PlanVersion timestamp,
    Shift varchar(255),
    Sequence int,
    Item varchar(255),
    Uom varchar(255),
    LocationFrom varchar(255),
    LocationTo varchar(255),
    StartTime timestamp,
    WindowTime timestamp,
    Qty double precision
);

-- Releases the MI plan of a date index into hourly plans. Its shift plans are the rows of its
-- line, date and version created with it (same CreateDate). In each shift they run one after
-- another from the shift start in Sequence order, each taking TotalQty / UnitCount * WorkHour
-- minutes; each hour from the shift start gets the share of a row's quantity that runs within it.
CREATE FUNCTION USP_Busi_MRP_ReleaseMiPlan(p_MrpMiDateIndexId int) RETURNS void AS $$
    WITH ShiftPlan AS (
        SELECT p.*, p.Qty + p.AdjustQty AS TotalQty,
            p.StartTime + (SUM((p.Qty + p.AdjustQty) / p.UnitCount * p.WorkHour) OVER w - (p.Qty + p.AdjustQty) / p.UnitCount * p.WorkHour) * interval '1 minute' AS RunFrom,
            p.StartTime + SUM((p.Qty + p.AdjustQty) / p.UnitCount * p.WorkHour) OVER w * interval '1 minute' AS RunTo
        FROM MRP_MrpMiDateIndex d
        JOIN MRP_MrpMiShiftPlan p ON p.ProductLine = d.ProductLine AND p.PlanDate = d.PlanDate AND p.PlanVersion = d.PlanVersion AND p.CreateDate = d.CreateDate
        WHERE d.Id = p_MrpMiDateIndexId
        WINDOW w AS (PARTITION BY p.Shift ORDER BY p.Sequence, p.Id)
    )
    INSERT INTO MRP_MrpMiHourPlan (DateIndexId, ShiftPlanId, ProductLine, PlanDate, PlanVersion, Shift, Sequence, Item, Uom, LocationFrom, LocationTo, StartTime, WindowTime, Qty)
    SELECT p_MrpMiDateIndexId, s.Id, s.ProductLine, s.PlanDate, s.PlanVersion, s.Shift, s.Sequence, s.Item, s.Uom, s.LocationFrom, s.LocationTo,
        h.HourFrom, h.HourFrom + interval '1 hour',
        s.TotalQty * EXTRACT(EPOCH FROM LEAST(s.RunTo, h.HourFrom + interval '1 hour') - GREATEST(s.RunFrom, h.HourFrom)) / EXTRACT(EPOCH FROM s.RunTo - s.RunFrom)
    FROM ShiftPlan s
    CROSS JOIN LATERAL generate_series(s.StartTime, s.RunTo, interval '1 hour') h(HourFrom)
    WHERE s.RunTo > s.RunFrom AND h.HourFrom < s.RunTo AND h.HourFrom + interval '1 hour' > s.RunFrom
    ORDER BY s.Shift, h.HourFrom, s.Sequence;
$$ LANGUAGE sql;

-- Ends the MI schedule of a plan version: each plan of the version that the run has just stored
-- gets the number of units of UnitCount it was scheduled for (CurrentCheQty units make its Qty
-- plus AdjustQty), which the planner then adjusts. The snapshot the run was made from is not
-- needed here.
CREATE FUNCTION USP_Busi_MRP_ScheduleMi(p_SnapTime timestamp, p_PlanVersion timestamp) RETURNS void AS $$
    UPDATE MRP_MrpMiPlan SET CurrentCheQty = (Qty + AdjustQty) / UnitCount
    WHERE PlanVersion = p_PlanVersion AND UnitCount <> 0;
$$ LANGUAGE sql;
