/*
 * Permission group record that stores the ID of its organization tree. Through a ReferenceTo with
 * Join on Organization_ID, it also carries the Name of the Organization with that ID.
 */
using System;
using Forks.Utils;
using Forks.EnterpriseServices;
using Forks.EnterpriseServices.DataForm;
using Forks.EnterpriseServices.DomainObjects2;
using FendaVan.WPFFrameworks;
using FendaVan.WPFFrameworks.Utils;
using FendaVan.WebPluginFramework;

namespace Quasalia.Storage.BO
{
    /// <summary>
    /// 存货权限组
    /// </summary>
    [Serializable, DFClass, LogicName("存货权限组")]
    public class GoodsGroup : BaseInfo
    {
        /// <summary>
        /// 权限树
        /// </summary>
        [LogicName("权限树")]
        public long? Organization_ID { get; set; }

        /// <summary>
        /// Backing field for Organization_Name, which is filled from the Organization whose ID
        /// equals Organization_ID.
        /// </summary>
        private string mOrganization_Name;

        /// <summary>
        /// 权限树名称
        /// </summary>
        [LogicName("权限树名称")]
        [ReferenceTo(typeof(Organization), "Name"), Join("Organization_ID", "ID")]
        public string Organization_Name
        {
            get
            {
                return this.mOrganization_Name;
            }
            set
            {
                this.mOrganization_Name = value;
            }
        }
    }
}
