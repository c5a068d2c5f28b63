/*
 * Configuration for the storage plugin; EndTarget selects the carry-over target, with the
 * warehouse value as its default.
 */
using Forks.Utils.Configuration;
using Forks.EnterpriseServices;
using Forks.EnterpriseServices.InfoAttributes;

namespace Quasalia.Storage
{
    [ConfigurationEnabled]
    public class StorageConfig
    {
        public StorageConfig()
        {
            // Field initializers run before this body, so Fill sees the default StringConfigRef
            // and may replace it from configuration.
            ConfigurationUtil.Fill(this);
        }
        private StringConfigRef mEndTarget = new StringConfigRef("仓库");
        [LogicName("结转对象(仓库(默认)|会计单位)")]
        public StringConfigRef EndTarget
        {
            get { return mEndTarget; }
            set { mEndTarget = value; }
        }
    }
}
