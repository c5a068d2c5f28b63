/*
 * Loads in/out bills by BillKey and inserts them, clearing detail prices on cost bills first.
 */
using Forks.Utils;
using Forks.EnterpriseServices.BusinessInterfaces;
using Forks.EnterpriseServices.DataForm;
using Forks.EnterpriseServices.DomainObjects2;
using Forks.EnterpriseServices.DomainObjects2.DQuery;
using Forks.EnterpriseServices.SqlDoms;
using Quasalia.Storage.BO;
using FendaVan.WebPluginFramework;

namespace Quasalia.Storage.BL
{
    public class InOutStoreBillBL : BusinessClass, IInOutStoreBillBL
    {
        public InOutStoreBill Load(string billKey)
        {
            var id = new DmoIdentity(typeof(InOutStoreBill), 
                new PropertyHash(1) { { "BillKey", billKey } });

            return (InOutStoreBill)Session.Load(id);
        }

        public void Insert(InOutStoreBill bill)
        {
            // isCost is true for an out-bill without ReverseCost and for a reverse-cost in-bill.
            // These are the rows BaseEndBL counts as outgoing, so they are stored without a price.
            bool isCost = !bill.InStore;

            if (bill.ReverseCost)
            {
                isCost = !isCost;
            }

            if (isCost)
            {
                foreach (var detail in bill.Details)
                {
                    detail.Price = null;
                }
            }          

            Session.Insert(bill);
        }
    }
}
