using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Linq;
using System.Web;
using System.Diagnostics;

using Renlerio.Common;
using Renlerio.Common.Utility;
using Renlerio.MPC.Common.Integration.MSCrm;
using Renlerio.MSCrm.Core.Types;

namespace Renlerio.MSCrm.Core
{
    /// <summary>
    /// Represents the metadata information exposed by Configurable Entities.
    /// </summary>
    /// <seealso cref="CrmConfigurableEntityBase"/>
    /// <seealso cref="CrmConfigurableEntityField"/>
    /// <seealso cref="CrmConfigurableEntityFieldList"/>
    public class CrmConfigurableEntityMetadata : PrivateAppDomain
    {
        #region GetConfigurableEntities

        /// <summary>
        /// Returns an enumerable collection of all configurable entity types, regardless of merge priority.
        /// </summary>
        /// <returns>An enumerable collection of configurable entity types.</returns>
        public static IEnumerable<CrmConfigurableEntityBase> GetConfigurableEntities(MSCrmVersion crmVersion)
        {
            // If loading failed and was logged, the version key is missing and this indexer
            // throws KeyNotFoundException. The lock keeps Purge and other loads from coming
            // between the load and the read.
            lock (_syncLock)
            {
                loadConfigurableEntities(crmVersion);
                return _configurableEntities[crmVersion].Values;
            }
        }
        #endregion

        #region Configurable Entity Management

        private static readonly object _syncLock = new object();
        /// <summary>
        /// Outer key is the CRM version; inner map holds one winning definition per entity name.
        /// Created lazily and never reset to null.
        /// </summary>
        private static Dictionary<MSCrmVersion, Dictionary<CrmName, CrmConfigurableEntityBase>> _configurableEntities = null;

        /// <summary>
        /// Returns a configurable entity of the specified type, if found, otherwise null.
        /// </summary>
        /// <returns>
        /// The specified configurable entity, or null.
        /// </returns>
        public static CrmConfigurableEntityBase GetConfigurableEntity(CrmName name, MSCrmVersion crmVersion)
        {
            CrmConfigurableEntityBase configurableEntity;
            lock (_syncLock)
            {
                loadConfigurableEntities(crmVersion);
                if (_configurableEntities[crmVersion].TryGetValue(name, out configurableEntity)) return configurableEntity;
            }
            return null;
        }

        /// <summary>
        /// Forcibly releases all resources allocated to configurable entities.
        /// </summary>
        public static void Purge()
        {
            // Clearing leaves the outer dictionary in place, so the next lookup for any version
            // rebuilds its catalogue from disk.
            if (_configurableEntities == null) return;

            lock (_syncLock)
            {
                _configurableEntities.Clear();
            }
        }

        private static void loadConfigurableEntities(MSCrmVersion crmVersion)
        {
            try
            {
                if (_configurableEntities == null)
                {
                    lock (_syncLock)
                    {
                        if (_configurableEntities == null)
                        {
                            _configurableEntities = new Dictionary<MSCrmVersion, Dictionary<CrmName, CrmConfigurableEntityBase>>();
                        }
                    }
                }

                Dictionary<CrmName, CrmConfigurableEntityBase> configurableEntities;

                // The callers hold the lock, so no writer runs during this read.
                if (!_configurableEntities.TryGetValue(crmVersion, out configurableEntities))
                {
                    lock (_syncLock)
                    {
                        if (!_configurableEntities.TryGetValue(crmVersion, out configurableEntities))
                        {
                            // The map is published only once the scan completes, so if the scan
                            // throws, this version stays missing and the next lookup scans again.
                            configurableEntities = new Dictionary<CrmName, CrmConfigurableEntityBase>();

                            // Locates the assembly currently in use on disk.
                            HttpContext httpContext = HttpContext.Current;
                            Assembly entryAssembly = Assembly.GetEntryAssembly();

                            // Web hosts use the site's bin folder; otherwise the entry assembly's
                            // folder, or the host process's folder when there is no entry
                            // assembly.
                            string modulePathName = httpContext == null
                                ? entryAssembly == null
                                    ? Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName)
                                    : Path.GetDirectoryName(entryAssembly.Location)
                                : Path.Combine(httpContext.Request.PhysicalApplicationPath ?? "", @"bin\");

                            // Verifies the application search path is present.
                            if (modulePathName == null || modulePathName == @"bin\")
                                throw new InvalidOperationException("Unable to resolve the application directory.");

                            // Both name patterns can match the same file, such as
                            // Renlerio.MSCrm.ConfigurableEntities.dll, so Distinct keeps it from
                            // loading twice.
                            string[] dllFiles = Directory.GetFiles(modulePathName, "Renlerio.MSCrm.ConfigurableEntities*.dll")
                                .Concat(Directory.GetFiles(modulePathName, "*.ConfigurableEntities.dll")).Distinct().ToArray();

                            if (dllFiles.Length == 0)
                            {
                                throw new InvalidOperationException(String.Format("Configurable entity metadata not found in search path: {0}", modulePathName));
                            }

                            using (CrmConfigurableEntityMetadata handle = new CrmConfigurableEntityMetadata())
                            {
                                foreach (string dllFile in dllFiles)
                                {
                                    // The library enumerator is lazy; assemblies load and
                                    // constructors run only as this loop pulls types.
                                    foreach (CrmConfigurableEntityBase configurableEntity in handle.loadTypesFromLibrary(dllFile, crmVersion))
                                    {
                                        CrmConfigurableEntityBase duplicate;
                                        if (!configurableEntities.TryGetValue(configurableEntity.Name, out duplicate))
                                        {
                                            configurableEntities[configurableEntity.Name] = configurableEntity;
                                        }
                                        else if (configurableEntity.MergePriority >= duplicate.MergePriority)
                                        {
                                            configurableEntities[configurableEntity.Name] = configurableEntity;
                                        }
                                    }
                                }
                            }//using

                            _configurableEntities[crmVersion] = configurableEntities;
                        }//if (!_configurableEntities.TryGetValue(crmVersion, out configurableEntities))
                    }//lock (_syncLock)
                }//if (!_configurableEntities.TryGetValue(crmVersion, out configurableEntities))
            }
            catch (Exception ex)
            {
                // Failures are logged and swallowed; the version's catalogue is then missing.
                Log.WriteException(ex, "An error occurred initializing the set of configurable entities.");
            }
        }

        /// <summary>
        /// Loads custom types on an initial pass; returns each custom type's value property.
        /// </summary>
        /// <returns>An enumerable collection of configurable entity subtypes.</returns>
        /// <remarks>This function cannot be invoked from a constructor due to a COM API limitation.</remarks>
        private IEnumerable<CrmConfigurableEntityBase> loadTypesFromLibrary(string dllFile, MSCrmVersion crmVersion)
        {
            Assembly asm;

            try
            {
                // cannot use LoadFrom or loading the assembly will result in a COM exception.  Have to use LoadFile instead.
                asm = LoadAssemblyFromFile(dllFile);
            }
            catch (FileNotFoundException ex)
            {
                throw new InvalidOperationException("Unable to load configurable entities from library; library not found: " + dllFile, ex);
            }
            catch (IOException ex)
            {
                throw new InvalidOperationException("Unable to load configurable entities from library: " + dllFile, ex);
            }
            catch (System.Runtime.InteropServices.COMException)
            {
                // on 64-bit systems (namely, AWS, contrary to what is in the literature), the exception would be thrown on the first attempt.
                asm = LoadAssemblyFromFile(dllFile);
            }
            // GetTypes throws ReflectionTypeLoadException when any type in the library cannot be
            // resolved, which aborts the whole load.
            foreach (Type t in asm.GetTypes())
            {
                if (t.IsPublic && t.IsSubclassOf(typeof(CrmConfigurableEntityBase)))
                {
                    // Only public subclasses with a public (MSCrmVersion) constructor are used;
                    // others are skipped silently.
                    ConstructorInfo ctor = t.GetConstructor(BindingFlags.Public | BindingFlags.Instance,
                                                            null, new Type[] { typeof(MSCrmVersion) }, null);

                    if (null != ctor) yield return (CrmConfigurableEntityBase)ctor.Invoke(new Object[] { crmVersion });
                }
            }
        }
        #endregion
    }
}
