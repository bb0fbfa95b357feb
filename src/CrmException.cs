using System;
using System.Runtime.Serialization;

namespace Renlerio.MSCrm.Core
{
    /// <exclude/>
    public class CrmException : Exception
    {
        /// <exclude/>
        public CrmException(string message) : base(message){}
        
        /// <exclude/>
        public CrmException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <exclude/>
        public CrmException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
