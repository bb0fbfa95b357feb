/*
 * Pairs an entity name with a flag saying whether that entity is currently configurable; the
 * parameterless constructor gives the empty name and false.
 */
using Renlerio.MPC.Common.Integration.MSCrm;

namespace Renlerio.MSCrm.Core.Types
{
    public class CrmConfigurableEntitySetting
    {
        public CrmConfigurableEntitySetting() : this(CrmName.Empty, false)
        {
        }

        public CrmConfigurableEntitySetting(CrmName name, bool isCurrentlyConfigurable)
        {
            Name = name;
            IsCurrentlyConfigurable = isCurrentlyConfigurable;
        }

        public CrmName Name { get; set; }

        public bool IsCurrentlyConfigurable { get; set; }
    }
}
