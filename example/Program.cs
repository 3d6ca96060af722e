/*
 * Runs a demonstration from start to finish. It installs ServiceInstaller into a Windsor
 * container, creates the schema and sets the current user. It then resolves managers from the
 * container to seed and print the routing lines of RT01. After that it receives stock into WH01,
 * ships part of it, and prints the resulting transactions and the lots left in WH01. The finance
 * calendar runs from thirty days before today to thirty days after, so every booking dated today
 * falls inside it.
 */
using System;
using Castle.Windsor;
using System.Collections.Generic;
using com.Daldezo.CodeMaster;
using com.Daldezo.Entity.ACC;
using com.Daldezo.Entity.INV;
using com.Daldezo.Entity.MD;
using com.Daldezo.Entity.ORD;
using com.Daldezo.Entity.PRD;
using com.Daldezo.Persistence;
using com.Daldezo.Service;

namespace com.Daldezo.Example
{
    /// <summary>
    /// Builds the container, makes the schema on the database of DALDEZO_DB (all its data is
    /// dropped), seeds a little master data, sets a user and runs a few jobs.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            IWindsorContainer container = new WindsorContainer().Install(new ServiceInstaller());
            // The schema is made before any Create call, so every row written below goes into the
            // new tables.
            container.Resolve<DatabaseSchema>().Create();
            SecurityContextHolder.Set(new User { Id = 1, FullName = "Example" });
            IGenericMgr genericMgr = container.Resolve<IGenericMgr>();

            genericMgr.Create(new RoutingDetail { Routing = "RT01", Operation = 10, OpReference = "Cut", StartDate = DateTime.Today.AddDays(-30) });
            // Only operation 20 has an end date, and it is yesterday, so its validity window
            // closes before today while 10 and 30 stay open.
            genericMgr.Create(new RoutingDetail { Routing = "RT01", Operation = 20, OpReference = "Weld", StartDate = DateTime.Today.AddDays(-30), EndDate = DateTime.Today.AddDays(-1) });
            genericMgr.Create(new RoutingDetail { Routing = "RT01", Operation = 30, OpReference = "Paint", StartDate = DateTime.Today.AddDays(-30) });
            foreach (RoutingDetail detail in container.Resolve<IRoutingMgr>().GetRoutingDetails("RT01", null))
            {
                Console.WriteLine("Routing {0}: operation {1} {2}", detail.Routing, detail.Operation, detail.OpReference);
            }

            // Stock: receive 10 boxes of 2 pieces into WH01, then ship 3 boxes out of it.
            genericMgr.Create(new FinanceCalendar { StartDate = DateTime.Today.AddDays(-30), EndDate = DateTime.Today.AddDays(30) });
            genericMgr.Create(new Location { Code = "WH01", Region = "R1" });
            ILocationDetailMgr locationDetailMgr = container.Resolve<ILocationDetailMgr>();
            // Receives 10 BOX from SUP01 into WH01 as lot LOT01. At UnitQty 2 base units per box,
            // that is 20 EA.
            locationDetailMgr.InventoryIn(new ReceiptDetail
            {
                ReceiptNo = "RC01", OrderNo = "PO01", OrderType = OrderType.Procurement, OrderDetailId = 1, Item = "ITEM01", Uom = "BOX", BaseUom = "EA", UnitQty = 2,
                LocationFrom = "SUP01", LocationTo = "WH01", ReceiptDetailInputs = new[] { new ReceiptDetailInput { ReceiveQty = 10, LotNo = "LOT01" } }
            });
            // Ships 3 BOX from WH01 toward WH02, which at UnitQty 2 is 6 EA. The input names no
            // lot, so the loop below prints the lot each returned transaction touched.
            IList<InventoryTransaction> shipped = locationDetailMgr.InventoryOut(new IpDetail
            {
                IpNo = "IP01", OrderNo = "TO01", OrderType = OrderType.Transfer, OrderDetailId = 1, Item = "ITEM01", Uom = "BOX", BaseUom = "EA", UnitQty = 2,
                LocationFrom = "WH01", LocationTo = "WH02", IpDetailInputs = new[] { new IpDetailInput { ShipQty = 3 } }
            });
            foreach (InventoryTransaction transaction in shipped)
            {
                Console.WriteLine("Shipped {0} {1} of lot {2} from {3}", transaction.Qty, transaction.Item, transaction.LotNo, transaction.Location);
            }
            // The positional ? parameter is bound to "WH01", so every lot row of that location is
            // listed, loose or packed.
            foreach (LocationLotDetail lot in genericMgr.FindAll<LocationLotDetail>("from LocationLotDetail where Location = ?", "WH01"))
            {
                Console.WriteLine("Stock in {0}: {1} {2} of lot {3}", lot.Location, lot.Qty, lot.Item, lot.LotNo);
            }
        }
    }
}
