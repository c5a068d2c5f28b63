/*
 * Closing record for one accounting unit, adding the unit ID plus the unit's name and organization
 * ID read through joins on AccountingUnit_ID.
 */
using System;
using Forks.EnterpriseServices.DomainObjects2;
using Forks.EnterpriseServices;
using Forks.EnterpriseServices.DataForm;
using FendaVan.WPFFrameworks;
using FendaVan.WebPluginFramework;

namespace Quasalia.Storage.BO
{
    [DFClass()]
    [LogicName("会计单位结转")]
    [Serializable()]
    public class AccountingUnitEnd : BaseEnd
    {
        [LogicName("会计单位")]
        public long AccountingUnit_ID { get; set; }

        /// <summary>
        /// Filled by joining AccountingUnit_ID to AccountingUnit.ID; shares its logic name with the
        /// ID property above.
        /// </summary>
        [LogicName("会计单位")]
        [ReferenceTo(typeof(FendaVan.WPFFrameworks.AccountingUnit), "Name")]
        [Join("AccountingUnit_ID", "ID")]
        public string AccountingUnit_Name { get; set; }

        [ReferenceTo(typeof(FendaVan.WPFFrameworks.AccountingUnit), "Organization_ID")]
        [Join("AccountingUnit_ID", "ID")]
        public long? AccountingUnit_Organization_ID { get; set; }
    }
}
