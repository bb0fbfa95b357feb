using System;
using System.Collections.Generic;
using Renlerio.MSCrm.Core.Types;
using Renlerio.MPC.Common.Integration.MSCrm;

namespace Renlerio.MSCrm.Core
{
    /// <summary>
    /// The interface for MSCRM Metadata Service Proxy.
    /// </summary>
    public interface ICrmMetadataServiceProxy : ICrmProxyBase
    {
        /// <summary>
        /// Executes the specified metadata request.
        /// </summary>
        /// <param name="request">The request message.</param>
        /// <returns>The response instance for the operation.</returns>
        /// <exception cref="NotSupportedException"></exception>
        object Execute(object request);

        /// <summary>
        /// Gets the specified entity's metadata with the provided metadata options.
        /// </summary>
        /// <param name="name">CrmName of the target CRM entity.</param>
        /// <param name="metadataItems">The <see cref="CrmMetadataItems"/> flags that determine which data will be returned as the metadata.</param>
        /// <returns>The metadata object for the specified target name.</returns>
        CrmEntityMetadata GetEntityMetadata(CrmName name, CrmMetadataItems metadataItems);

        /// <summary>
        /// Gets the specified entity's metadata with the provided metadata options.
        /// </summary>
        /// <param name="names">Collection of <see cref="CrmName"/> objects that identify the target CRM entities.</param>
        /// <param name="metadataItems">The <see cref="CrmMetadataItems"/> flags that determine which data will be returned as the metadata.</param>
        /// <returns>The collection containing the multiple metadata objects asked for.</returns>
        IEnumerable<CrmEntityMetadata> GetEntityMetadata(IEnumerable<CrmName> names, CrmMetadataItems metadataItems);

        /// <summary>
        /// Gets the metadata for all the entities of the organization.
        /// </summary>
        /// <returns>Collection of all the entities.</returns>
        IEnumerable<CrmEntityMetadata> GetAllEntitiesMetadata();

        /// <summary>
        /// Gets the metadata for an option set.
        /// </summary>
        /// <param name="entityName">CrmName of the entity to which the option set attribute belongs.</param>
        /// <param name="attributeName">Name of the attribute that is specified in the entity to which the option set attribute belongs.</param>
        /// <returns>The option set metadata.</returns>
        /// <exception cref="CrmException">Could not find any option sets with the specified <paramref name="attributeName"/>.</exception>
        CrmOptionSetMetadata GetOptionSetMetadata(CrmName entityName, string attributeName);

        /// <summary>
        /// Gets the metadata for a relationship.
        /// </summary>
        /// <param name="relationshipName">The name of the relationship.</param>
        /// <returns>The relationship metadata.</returns>
        CrmRelationshipMetadataBase GetRelationshipMetadata(string relationshipName);
    }
}
