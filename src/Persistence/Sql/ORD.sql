-- The order lines of the schedule lines (OrderType 8).
CREATE VIEW ORD_OrderDet_8 AS
    select * from ORD_OrderDet where OrderType = 8;
