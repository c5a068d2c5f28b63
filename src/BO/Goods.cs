/*
 * Defines three tree-shaped classification records, two extended classifications and the main
 * goods classification, each built on TreeBaseInfo, plus the Goods record that points into each
 * tree by ID. Properties marked ReferenceTo with Join take a value from another record: the record
 * of the named type whose ID equals the joined key on this one. Each tree record gets its parent's
 * name and the names of its ancestors at levels one to eight this way. Goods pulls in each
 * classification's name, depth and ancestor IDs the same way, plus its permission group's name and
 * organization. The TreeName properties are built on each read from TreeUtil.GetTreePrefix for a
 * depth, followed by the matching name.
 */
using System;
using Forks.Utils;
using Forks.EnterpriseServices;
using Forks.EnterpriseServices.DataForm;
using Forks.EnterpriseServices.DomainObjects2;
using FendaVan.WPFFrameworks;
using FendaVan.WPFFrameworks.Utils;
using Quasalia.Storage.BL;
using FendaVan.WebPluginFramework;

namespace Quasalia.Storage.BO
{
    /// <summary>
    ///存货扩展分类二
    /// </summary>
    [Serializable, DFClass, LogicName("存货扩展分类二"), DFCPrompt("单号", Property = "ID")]
    public class GoodsExtendedClassII : TreeBaseInfo
    {
        #region 属性
        /// <summary>
        /// Backing field for ParentName, which is filled through the ParentID join below.
        /// </summary>
        private string mParentName;

        /// <summary>
        /// Holds the Name of the extended class II record whose ID equals this record's ParentID.
        /// </summary>
        [ReferenceTo(typeof(GoodsExtendedClassII), "Name"), Join("ParentID", "ID")]
        public string ParentName
        {
            get
            {
                return mParentName;
            }
            set
            {
                mParentName = value;
            }
        }

        /// <summary>
        /// ParentTreeName's setter writes here, but its getter rebuilds the value each time and
        /// does not read this field.
        /// </summary>
        private string mParentTreeName;

        [NonDmoProperty]
        public string ParentTreeName
        {
            get
            {
                // The parent sits one level above this node, so the prefix is taken for Depth - 1;
                // for a node at depth 3, the parent's name gets the prefix for depth 2.
                return TreeUtil.GetTreePrefix(this.Depth - 1) + ParentName;
            }
            set
            {
                mParentTreeName = value;
            }
        }

        /// <summary>
        /// Each TreeDeepNName holds the Name of the record whose ID equals this record's
        /// TreeDeepNID, which is the ancestor name at level N, for eight levels.
        /// </summary>
        [ReferenceTo(typeof(GoodsExtendedClassII), "Name"), Join("TreeDeep1ID", "ID")]
        public string TreeDeep1Name { get; set; }
        [ReferenceTo(typeof(GoodsExtendedClassII), "Name"), Join("TreeDeep2ID", "ID")]
        public string TreeDeep2Name { get; set; }
        [ReferenceTo(typeof(GoodsExtendedClassII), "Name"), Join("TreeDeep3ID", "ID")]
        public string TreeDeep3Name { get; set; }
        [ReferenceTo(typeof(GoodsExtendedClassII), "Name"), Join("TreeDeep4ID", "ID")]
        public string TreeDeep4Name { get; set; }
        [ReferenceTo(typeof(GoodsExtendedClassII), "Name"), Join("TreeDeep5ID", "ID")]
        public string TreeDeep5Name { get; set; }
        [ReferenceTo(typeof(GoodsExtendedClassII), "Name"), Join("TreeDeep6ID", "ID")]
        public string TreeDeep6Name { get; set; }
        [ReferenceTo(typeof(GoodsExtendedClassII), "Name"), Join("TreeDeep7ID", "ID")]
        public string TreeDeep7Name { get; set; }
        [ReferenceTo(typeof(GoodsExtendedClassII), "Name"), Join("TreeDeep8ID", "ID")]
        public string TreeDeep8Name { get; set; }

        #endregion 
    }

    /// <summary>
    ///存货扩展分类一
    /// </summary>
    [Serializable, DFClass, LogicName("存货扩展分类一"), DFCPrompt("单号", Property = "ID")]
    public class GoodsExtendedClassI : TreeBaseInfo
    {
        #region 属性
        private string mParentName;

        [ReferenceTo(typeof(GoodsExtendedClassI), "Name"), Join("ParentID", "ID")]
        public string ParentName
        {
            get
            {
                return mParentName;
            }
            set
            {
                mParentName = value;
            }
        }

        /// <summary>
        /// Written by the setter of ParentTreeName; the getter does not read it.
        /// </summary>
        private string mParentTreeName;

        [NonDmoProperty]
        public string ParentTreeName
        {
            get
            {
                // The prefix is one level shallower than this node, because the name shown is the
                // parent's.
                return TreeUtil.GetTreePrefix(this.Depth - 1) + ParentName;
            }
            set
            {
                mParentTreeName = value;
            }
        }

        [ReferenceTo(typeof(GoodsExtendedClassI), "Name"), Join("TreeDeep1ID", "ID")]
        public string TreeDeep1Name { get; set; }
        [ReferenceTo(typeof(GoodsExtendedClassI), "Name"), Join("TreeDeep2ID", "ID")]
        public string TreeDeep2Name { get; set; }
        [ReferenceTo(typeof(GoodsExtendedClassI), "Name"), Join("TreeDeep3ID", "ID")]
        public string TreeDeep3Name { get; set; }
        [ReferenceTo(typeof(GoodsExtendedClassI), "Name"), Join("TreeDeep4ID", "ID")]
        public string TreeDeep4Name { get; set; }
        [ReferenceTo(typeof(GoodsExtendedClassI), "Name"), Join("TreeDeep5ID", "ID")]
        public string TreeDeep5Name { get; set; }
        [ReferenceTo(typeof(GoodsExtendedClassI), "Name"), Join("TreeDeep6ID", "ID")]
        public string TreeDeep6Name { get; set; }
        [ReferenceTo(typeof(GoodsExtendedClassI), "Name"), Join("TreeDeep7ID", "ID")]
        public string TreeDeep7Name { get; set; }
        [ReferenceTo(typeof(GoodsExtendedClassI), "Name"), Join("TreeDeep8ID", "ID")]
        public string TreeDeep8Name { get; set; }

        #endregion 
    }

    /// <summary>
    ///存货类型表
    /// </summary>
    [Serializable, DFClass, LogicName("存货分类"), DFCPrompt("单号", Property = "ID")]
    public class GoodsClass : TreeBaseInfo
    {
        #region 属性
        /// <summary>
        /// Backing field for ParentName of a goods classification node.
        /// </summary>
        private string mParentName;

        /// <summary>
        /// Holds the Name of the GoodsClass record whose ID equals ParentID.
        /// </summary>
        [ReferenceTo(typeof(GoodsClass), "Name"), Join("ParentID", "ID")]
        public string ParentName
        {
            get
            {
                return mParentName;
            }
            set
            {
                mParentName = value;
            }
        }

        /// <summary>
        /// Written by ParentTreeName's setter; the getter does not read it.
        /// </summary>
        private string mParentTreeName;

        [NonDmoProperty]
        public string ParentTreeName
        {
            get
            {
                // The parent's name is prefixed for Depth - 1, one level above this node.
                return TreeUtil.GetTreePrefix(this.Depth - 1) + ParentName;
            }
            set
            {
                mParentTreeName = value;
            }
        }

        /// <summary>
        /// The names of the GoodsClass ancestors at levels one to eight, each joined through the
        /// matching TreeDeepNID.
        /// </summary>
        [ReferenceTo(typeof(GoodsClass), "Name"), Join("TreeDeep1ID", "ID")]
        public string TreeDeep1Name { get; set; }
        [ReferenceTo(typeof(GoodsClass), "Name"), Join("TreeDeep2ID", "ID")]
        public string TreeDeep2Name { get; set; }
        [ReferenceTo(typeof(GoodsClass), "Name"), Join("TreeDeep3ID", "ID")]
        public string TreeDeep3Name { get; set; }
        [ReferenceTo(typeof(GoodsClass), "Name"), Join("TreeDeep4ID", "ID")]
        public string TreeDeep4Name { get; set; }
        [ReferenceTo(typeof(GoodsClass), "Name"), Join("TreeDeep5ID", "ID")]
        public string TreeDeep5Name { get; set; }
        [ReferenceTo(typeof(GoodsClass), "Name"), Join("TreeDeep6ID", "ID")]
        public string TreeDeep6Name { get; set; }
        [ReferenceTo(typeof(GoodsClass), "Name"), Join("TreeDeep7ID", "ID")]
        public string TreeDeep7Name { get; set; }
        [ReferenceTo(typeof(GoodsClass), "Name"), Join("TreeDeep8ID", "ID")]
        public string TreeDeep8Name { get; set; }

        #endregion 
    }

    /// <summary>
    /// 存货
    /// </summary>
    [BOClass, Serializable, LogicName("存货"), DFClass, EditUrl("~/Goods_/GoodsEdit.aspx"),
    BLType(typeof(IGoodsBL))]
    [DBCColumn("Name", DefaultValue = "", Unique = false)]
    public class Goods : WithCodeBaseInfo, IUnitedBaseInfo
    {
        #region 属性
        /// <summary>
        /// 存货分类
        /// </summary>
        [DFPrompt("存货分类"), ReferenceTo(typeof(GoodsClass), "Name"), Join("GoodsClass_ID", "ID")]
        [LogicName("存货分类名称")]
        public string GoodsClass_Name { get; set; }

        /// <summary>
        /// Written by GoodsClass_TreeName's setter; the getter does not read it.
        /// </summary>
        private string mGoodsClass_TreeName;

        [NonDmoProperty]
        public string GoodsClass_TreeName
        {
            get
            {
                // Both the depth and the name come from the same GoodsClass record through
                // GoodsClass_ID. The prefix uses that class's own depth with no minus one, because
                // the name shown is the class's, not its parent's.
                return TreeUtil.GetTreePrefix(GoodsClass_Depth) + GoodsClass_Name;
            }
            set
            {
                mGoodsClass_TreeName = value;
            }
        }

        /// <summary>
        /// The Depth of the linked GoodsClass, which feeds the prefix in GoodsClass_TreeName.
        /// </summary>
        [ReferenceTo(typeof(GoodsClass), "Depth"), Join("GoodsClass_ID", "ID")]
        public int? GoodsClass_Depth { get; set; }

        /// <summary>
        /// These eight properties copy the linked class's TreeDeep1ID to TreeDeep8ID. A query can
        /// then match goods by the ancestor class at any level through the goods record alone.
        /// </summary>
        [ReferenceTo(typeof(GoodsClass), "TreeDeep1ID"), Join("GoodsClass_ID", "ID")]
        public long? GoodsClass_TreeDeep1ID { get; set; }
        [ReferenceTo(typeof(GoodsClass), "TreeDeep2ID"), Join("GoodsClass_ID", "ID")]
        public long? GoodsClass_TreeDeep2ID { get; set; }
        [ReferenceTo(typeof(GoodsClass), "TreeDeep3ID"), Join("GoodsClass_ID", "ID")]
        public long? GoodsClass_TreeDeep3ID { get; set; }
        [ReferenceTo(typeof(GoodsClass), "TreeDeep4ID"), Join("GoodsClass_ID", "ID")]
        public long? GoodsClass_TreeDeep4ID { get; set; }
        [ReferenceTo(typeof(GoodsClass), "TreeDeep5ID"), Join("GoodsClass_ID", "ID")]
        public long? GoodsClass_TreeDeep5ID { get; set; }
        [ReferenceTo(typeof(GoodsClass), "TreeDeep6ID"), Join("GoodsClass_ID", "ID")]
        public long? GoodsClass_TreeDeep6ID { get; set; }
        [ReferenceTo(typeof(GoodsClass), "TreeDeep7ID"), Join("GoodsClass_ID", "ID")]
        public long? GoodsClass_TreeDeep7ID { get; set; }
        [ReferenceTo(typeof(GoodsClass), "TreeDeep8ID"), Join("GoodsClass_ID", "ID")]
        public long? GoodsClass_TreeDeep8ID { get; set; }

        /// <summary>
        /// The ParentID of the linked goods class, read through the same GoodsClass_ID join.
        /// </summary>
        [ReferenceTo(typeof(GoodsClass), "ParentID"), Join("GoodsClass_ID", "ID")]

        public long? GoodsClass_ParentID { get; set; }

        /// <summary>
        /// 增值税率
        /// </summary>
        [LogicName("增值税率")]
        public decimal? TaxRate { get; set; }
        
        /// <summary>
        /// 存货分类
        /// </summary>
        [LogicName("存货分类")]
        public long? GoodsClass_ID { get; set; }
             
        public long? UnitedID { get; set; }

        /// <summary>
        /// The database column defaults to 0 when no value is given.
        /// </summary>
        [DbColumn(DefaultValue = 0)]
        public int UnitedRowVersion { get; set; }

        /// <summary>
        /// 扩展分类一
        /// </summary>
        [LogicName("扩展分类一")]
        public long? GoodsExtendedClassI_ID { get; set; }

        [ReferenceTo(typeof(GoodsExtendedClassI), "Depth"), Join("GoodsExtendedClassI_ID", "ID")]
        public int? GoodsExtendedClassI_Depth { get; set; }

        /// <summary>
        /// Written by the setter below; the getter does not read it.
        /// </summary>
        private string mGoodsExtendedClassI_TreeName;

        [NonDmoProperty]
        public string GoodsExtendedClassI_TreeName
        {
            get
            {
                // Prefixed for the extended class's own depth, followed by its name; both values
                // are read through GoodsExtendedClassI_ID.
                return TreeUtil.GetTreePrefix(GoodsExtendedClassI_Depth) + GoodsExtendedClassI_Name;
            }
            set
            {
                mGoodsExtendedClassI_TreeName = value;
            }
        }

        [LogicName("存货扩展分类一名称")]
        [ReferenceTo(typeof(GoodsExtendedClassI), "Name"), Join("GoodsExtendedClassI_ID", "ID")]
        public string GoodsExtendedClassI_Name { get; set; }

        /// <summary>
        /// 扩展分类二
        /// </summary>
        [LogicName("扩展分类二")]
        public long? GoodsExtendedClassII_ID { get; set; }

        /// <summary>
        /// The Name of the extended class II record whose ID equals GoodsExtendedClassII_ID.
        /// </summary>
        [LogicName("存货扩展分类二名称")]
        [ReferenceTo(typeof(GoodsExtendedClassII), "Name"), Join("GoodsExtendedClassII_ID", "ID")]
        public string GoodsExtendedClassII_Name { get; set; }

        /// <summary>
        /// The depth of the linked extended class II record, which feeds
        /// GoodsExtendedClassII_TreeName.
        /// </summary>
        [ReferenceTo(typeof(GoodsExtendedClassII), "Depth"), Join("GoodsExtendedClassII_ID", "ID")]
        public int? GoodsExtendedClassII_Depth { get; set; }

        /// <summary>
        /// Written by the setter below; the getter does not read it.
        /// </summary>
        private string mGoodsExtendedClassII_TreeName;

        [NonDmoProperty]
        public string GoodsExtendedClassII_TreeName
        {
            get
            {
                // Same rule as the other tree names: a prefix for the class's own depth, then the
                // class name.
                return TreeUtil.GetTreePrefix(GoodsExtendedClassII_Depth) + GoodsExtendedClassII_Name;
            }
            set
            {
                mGoodsExtendedClassII_TreeName = value;
            }
        }

        /// <summary>
        /// 规格
        /// </summary>
        [LogicName("规格")]
        public string Spec { get; set; }

        /// <summary>
        /// 所属权限组
        /// </summary>
        [ReferenceTo(typeof(GoodsGroup), "Name"), Join("GoodsGroup_ID", "ID")]
        [LogicName("存货权限组")]
        public string GoodsGroup_Name { get { return mGoodsGroup_Name; } set { mGoodsGroup_Name = value; } }

        /// <summary>
        /// The join key for GoodsGroup_Name and Organization_ID; both are read from the GoodsGroup
        /// record with this ID.
        /// </summary>
        [LogicName("存货权限组")]
        public long? GoodsGroup_ID { get; set; }



        /// <summary>
        /// Backing field for GoodsGroup_Name.
        /// </summary>
        private string mGoodsGroup_Name;

        /// <summary>
        /// 所属权限树
        /// </summary>
        [LogicName("存货权限树")]
        [ReferenceTo(typeof(GoodsGroup), "Organization_ID"), Join("GoodsGroup_ID", "ID")]
        public long? Organization_ID { get { return mOrganization_ID; } set { mOrganization_ID = value; } }

        /// <summary>
        /// Backing field for Organization_ID. That value comes from the linked GoodsGroup's
        /// Organization_ID, so a goods record's permission tree follows its group.
        /// </summary>
        private long? mOrganization_ID;

        /// <summary>
        /// 主单位
        /// </summary>
        [LogicName("主单位")]
        public string MainUnit { get; set; }

        /// <summary>
        /// 辅单位
        /// </summary>
        [LogicName("辅单位")]
        public string SecondUnit { get; set; }
        #endregion
    }
}
