/*
 * Holds one named setting value and tracks whether it needs saving. Any change to Value sets
 * IsDirty. SetId records the stored Id only while the current Id counts as empty under IsEmpty,
 * and it clears IsDirty at the same time.
 */
using System;
using System.Diagnostics;
using Renlerio.Common.Utility;

namespace Renlerio.MSCrm.Core.Sys
{
    [DebuggerDisplay("{Name}={Value}, {Id}, Dirty={IsDirty}, Del={IsMarkedForDeletion}")]
    public sealed class Setting
    {
        private string _value;

        /// <summary>
        /// Settings built here always start with Guid.Empty as Id and are dirty, so they count as
        /// not yet stored.
        /// </summary>
        internal Setting(string name, string value)
        {
            Id = Guid.Empty;
            Name = name;
            Value = value;
            IsDirty = true;
        }

        public Setting(Guid id, string name, string value)
        {
            Id = id;
            Name = name;
            Value = value;
            // This overrides whatever IsDirty value the Value setter just set, so dirtiness
            // follows only IsEmpty on the given id.
            IsDirty = id.IsEmpty();
        }

        public Guid Id { get; private set; }

        public string Name { get; private set; }

        public string Value
        {
            get => _value;
            set
            {
                // Assigning an equal string leaves IsDirty untouched; only a real change marks the
                // setting.
                if (value != _value)
                {
                    _value = value;
                    IsDirty = true;
                }
            }
        }

        public bool IsDirty { get; private set; }

        /// <summary>
        /// When set to <strong>true</strong>, indicates that the current Setting should be removed from the backing
        /// store during the next save.
        /// </summary>
        public bool IsMarkedForDeletion { get; set; }

        public void SetId(Guid id)
        {
            // Once an Id is held, later SetId calls are ignored.
            if (Id.IsEmpty())
            {
                Id = id;
                IsDirty = false;
            }
        }
    }
}
