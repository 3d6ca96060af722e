using com.Daldezo.Entity.ORD;
using com.Daldezo.Entity.SYS;

namespace com.Daldezo.Service.Impl
{
    public class NumberControlMgrImpl : BaseMgr, INumberControlMgr
    {
        public IGenericMgr genericMgr { get; set; }

        /// <summary>
        /// "O", the number of the order type and the next 8-digit number counted for that type.
        /// </summary>
        public string GetOrderNo(OrderMaster orderMaster)
        {
            return GetNextNo("O" + (int)orderMaster.Type);
        }

        /// <summary>
        /// "R", the number of the order type and the next 8-digit number counted for that type.
        /// </summary>
        public string GetReceiptNo(ReceiptMaster receiptMaster)
        {
            return GetNextNo("R" + (int)receiptMaster.OrderType);
        }

        /// <summary>
        /// "I", the number of the order type and the next 8-digit number counted for that type.
        /// </summary>
        public string GetIpNo(IpMaster ipMaster)
        {
            return GetNextNo("I" + (int)ipMaster.OrderType);
        }

        private string GetNextNo(string code)
        {
            NumberControl numberControl = genericMgr.FindById<NumberControl>(code);
            if (numberControl == null)
            {
                numberControl = new NumberControl { Code = code };
                genericMgr.Create(numberControl);
            }
            numberControl.Number++;
            genericMgr.Update(numberControl);
            return code + numberControl.Number.ToString("D8");
        }
    }
}
