-- Ends the release of the extrusion plans of a date. Each plan number of the shift plans in force
-- on that date (those of its active masters of the plan version) gets its extrusion order, named
-- after the plan and in status Create, unless it has one; the order spans the plan's shift plans.
-- The plan version becomes the released one of its week: the week's other versions are no longer.
-- The snapshot the release was made from is not needed here.
CREATE FUNCTION USP_Busi_MRP_ReleaseExPlan(p_SnapTime timestamp, p_PlanVersion timestamp, p_DateIndex text, p_PlanDate timestamp) RETURNS void AS $$
    INSERT INTO MRP_MrpExOrder (PlanNo, ExOrderNo, Status, PlanVersion, DateIndex, ProductLine, Section, StartTime, WindowTime)
    SELECT s.PlanNo, s.PlanNo, 0, p_PlanVersion, p_DateIndex, min(s.ProductLine), min(s.Section), min(s.StartTime), max(s.WindowTime)
    FROM MRP_MrpExPlanMstr m
    INNER JOIN MRP_MrpExShiftPlan s ON s.ProductLine = m.ProductLine AND s.ReleaseVersion = m.ReleaseVersion AND s.Shift = m.Shift
    WHERE m.PlanDate = p_PlanDate AND m.PlanVersion = p_PlanVersion AND m.IsActive
      AND NOT EXISTS (SELECT 1 FROM MRP_MrpExOrder o WHERE o.PlanNo = s.PlanNo)
    GROUP BY s.PlanNo;

    UPDATE MRP_MrpExDateIndex SET IsActive = false
    WHERE DateIndex = p_DateIndex AND IsActive AND PlanVersion <> p_PlanVersion;

    INSERT INTO MRP_MrpExDateIndex (DateIndex, PlanVersion, IsActive)
    SELECT p_DateIndex, p_PlanVersion, true
    WHERE NOT EXISTS (SELECT 1 FROM MRP_MrpExDateIndex WHERE DateIndex = p_DateIndex AND PlanVersion = p_PlanVersion AND IsActive);
$$ LANGUAGE sql;
