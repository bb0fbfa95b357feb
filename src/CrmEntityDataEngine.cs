using Renlerio.Common.Configuration.Settings;
using Renlerio.Common.Utility;
using Renlerio.MPC.Common.Integration.MSCrm;
using Renlerio.MPC.Common.Integration.MSCrm.Configuration;
using Renlerio.MSCrm.Core.Query;
using Renlerio.MSCrm.Core.Types;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Services.Protocols;

namespace Renlerio.MSCrm.Core
{
	/// <summary>
	/// The Entity Data Engine provides abstract data access functionality. This class is analogous with the original entityDataEngine.
	/// </summary>	
	public static class CrmEntityDataEngine
	{
		private const int RetryDelay = 100;

		private const int ConcurrencyLimitThreadingThreshold = 20;

	    /// <summary>
	    /// Evaluated once, on first use by either async save path. When the larger of the two
	    /// concurrency limits is above the threshold, the thread pool minimum is raised to half of
	    /// it. For example, a limit of 40 asks for 20 worker and 20 IO threads. At 20 or below
	    /// nothing changes and the value is true.
	    /// </summary>
	    private static readonly Lazy<bool> _areThreadsInitialized = new Lazy<bool>(() =>
	    {
            var maxConcurrency = Math.Max(MSCrmSettings.SdkSettings.ConcurrencyLimit, MSCrmSettings.ApiSettings.ConcurrencyLimit);
	        // The result is false only when SetMinThreads rejects the values. The async save paths
	        // then throw instead of running.
	        return maxConcurrency <= ConcurrencyLimitThreadingThreshold || ThreadPool.SetMinThreads(maxConcurrency / 2, maxConcurrency / 2);
	    });

        #region Save

        /// <summary>
        /// Saves an entity to Crm.
        /// </summary>
        /// <param name="parameters">Save Parameters to use.</param>
        /// <param name="batchSize">Maximum number of items to create or modify in a single Crm Request.</param>
        /// <param name="entitiesForCreate">Entities that are to be created in Crm.</param>
        /// <param name="entitiesForUpdate">Entities that are to be updated in Crm.</param>
        /// <param name="entitiesForDelete">Entities that are to be deleted in Crm.</param>
        /// <returns>CrmSaveResult that detailed the outcome of the save.</returns>
        public static CrmSaveResult SaveMultiple(CrmSaveParameters parameters, int batchSize, IReadOnlyList<CrmEntity> entitiesForCreate, IReadOnlyList<CrmEntity> entitiesForUpdate, IReadOnlyList<CrmEntity> entitiesForDelete)
        {
            // These flags are true when the list is null or empty, so they mean "nothing to
            // create/update/delete", not the reverse.
            bool creating = ((entitiesForCreate == null) || (entitiesForCreate.Count == 0));
            bool updating = ((entitiesForUpdate == null) || (entitiesForUpdate.Count == 0));
            bool deleting = ((entitiesForDelete == null) || (entitiesForDelete.Count == 0));

            // With no work at all, success is returned before the proxy is checked, so a null
            // proxy is tolerated here.
            if (creating && updating && deleting)
            {
                return new CrmSaveResult { Success = true };  //There's nothing to save.
            }

            if (parameters.Proxy == null)
            {
                throw new ArgumentException("SaveMultiple called with parameters.Proxy null.");
            }

            // A zero or negative batch size is treated as 1, which selects the one-by-one path
            // below.
            if (batchSize < 1) batchSize = 1;

            if (parameters.CallContext == null)
            {
                // A default context is filled in on the caller's parameters object, so later calls
                // with the same parameters reuse it.
                parameters.CallContext = new CrmServiceProxyCallContext { LogOnError = false, DiagnosticLoggingLevel = ExpSettings.Diagnostics.Level };
            }

            MSCrmVersion crmVersion = parameters.Proxy.CrmIdentifier.CrmVersion;

            if (batchSize == 1)
            {
                return saveNonBatch(parameters, entitiesForCreate, entitiesForUpdate, entitiesForDelete);
            }

            // Transactions are used only when neither the proxy's version nor the configured
            // version is V3, V4 or V5. A configured V5 turns transactions off even if the proxy
            // reports a later version.
            bool useTransaction = !(((crmVersion == MSCrmVersion.CrmV3) || (crmVersion == MSCrmVersion.CrmV4) || (crmVersion == MSCrmVersion.CrmV5) || (MSCrmSettings.CrmVersion == MSCrmVersion.CrmV5)));
            return saveBatches(parameters, entitiesForCreate, entitiesForUpdate, entitiesForDelete, batchSize, useTransaction);
        }

        private static CrmSaveResult saveBatches(CrmSaveParameters parameters, IReadOnlyList<CrmEntity> creates, IReadOnlyList<CrmEntity> updates, IReadOnlyList<CrmEntity> deletes, int batchSize, bool useTransactions)
        {
            // Requests are ordered deletes, updates, creates. Batches are cut from this single
            // list, so one batch may mix operation types.
            List<CrmRequest> requests = generateRequests(creates, updates, deletes);

            //Determine how many batches we need to create.
            int batchesToSave = requests.Count / batchSize;
            // Ceiling division. For example, 45 requests with a batch size of 20 give 3 batches.
            if (requests.Count % batchSize > 0) batchesToSave++;

            //We'll need the batchSize and range after the loop.
            int currentBatchSize = batchSize;

            //For partialSuccess
            bool previousSuccess = false;

            CrmSaveResult finalResult = new CrmSaveResult();

            ///Run batches. For each we do at least CrmRetryLimit + 1 attempts to complete.
            ///If executeMultiple fails except for some bad request, the successfully saved
            ///requests are ignored in the next batch to avoid duplicate save attempts.

            for (int batchIndex = 0; batchIndex < batchesToSave; batchIndex++)
            {
                //Calculate batch range.
                if (batchIndex == (batchesToSave - 1))
                {
                    // The last batch takes the remainder: 45 - 2*20 = 5. When the count divides
                    // evenly, this equals batchSize.
                    currentBatchSize = (requests.Count - (batchIndex * batchSize));
                }

                CrmSaveResult saveBatchResult = saveBatch(parameters, requests.GetRange(batchIndex * batchSize, currentBatchSize), useTransactions);

                // Flags from every batch are kept even if a later batch fails.
                if (saveBatchResult.PartialSuccess) finalResult.PartialSuccess = true;
                if (saveBatchResult.DuplicateDetectionNeeded) finalResult.DuplicateDetectionNeeded = true;

                // Processing stops at the first failed batch, and later batches are never sent.
                // Earlier batches stay saved because they were committed separately.
                if (saveBatchResult.Success == false)
                {
                    // A failure after at least one fully saved batch is reported as partial
                    // success.
                    if (previousSuccess == true) finalResult.PartialSuccess = true; //Ignore it otherwise.

                    finalResult.Success = false;
                    return finalResult;
                }
                previousSuccess = true;
            }

            ///Everything completed well.
            finalResult.Success = true;

            return finalResult;
        }

        /// <summary>
        /// Any exception from the chosen executor is logged, and a default result is returned,
        /// which the caller treats as failure.
        /// </summary>
        private static CrmSaveResult saveBatch(CrmSaveParameters parameters, IReadOnlyList<CrmRequest> requests, bool useTransactions)
        {
            try
            {
                if(useTransactions)
                    return executeTransaction(parameters, requests);

                return executeMultiple(parameters, requests);
            }
            catch (Exception exc)
            {
                string message = "Failed to save batch.\r\n\r\n";
                // A CrmException is unwrapped to its inner exception when present, so the
                // underlying (often SOAP) error is what gets logged.
                Exception coreException = (exc is CrmException) ? (exc.InnerException ?? exc) : exc;
                SoapException soapException = coreException as SoapException;

                if (soapException != null)
                {
                    CrmLog.LogException(soapException, message);
                }
                else
                {
                    CrmLog.LogException(coreException, message);
                }
                return new CrmSaveResult();
            }
        }

        private static CrmSaveResult executeMultiple(CrmSaveParameters parameters, IReadOnlyList<CrmRequest> requests)
        {
            IReadOnlyList<CrmRequest> requestsToSend = requests;
            CrmSaveResult savedCombined = new CrmSaveResult();

            // The retry limit counts extra attempts, so a limit of 2 means up to 3 sends.
            for (int attempts = 1; attempts <= (MSCrmSettings.SdkSettings.RetryLimit + 1); attempts++)
            {
                if (attempts > 1)
                {
                    Task.Delay(RetryDelay).Wait();
                    Log.Write($"An attempt to save a batch to CRM failed, retrying. Attempt number {attempts}.");
                }

                Log.WriteDiagIf(2, $"Saving batch to CRM. Attempt number {attempts}.");

                CrmResponse executeMultipleResponse;
                try
                {
                    // ContinueOnError is false, so the server stops at the first failing request.
                    // The fault index therefore marks how many requests before it were applied.
                    executeMultipleResponse = parameters.Proxy.ExecuteMultiple(requestsToSend, new CrmExecuteMultipleSettings { ContinueOnError = false, ReturnResponses = true }, parameters.CallContext);
                }
                catch (Exception exc)
                {
                    string message = "Failed to save batch.\r\n\r\n";
                    Exception coreException = (exc is CrmException) ? (exc.InnerException ?? exc) : exc;
                    SoapException soapException = coreException as SoapException;

                    if (soapException != null)
                    {
                        CrmLog.LogException(soapException, message);
                    }
                    else
                    {
                        CrmLog.LogException(coreException, message);
                    }

                    // An exception thrown by the call itself ends retries at once. The result may
                    // still carry flags from earlier faulted attempts, but Success stays false.
                    return savedCombined;
                }

                if (executeMultipleResponse.Get<bool>("IsFaulted") == false)
                {
                    // Success on a later attempt clears PartialSuccess, since all remaining
                    // requests are now saved.
                    savedCombined.PartialSuccess = false;
                    savedCombined.Success = true;
                    return savedCombined;
                }

                CrmSaveResult result;
                // Later attempts resend only from the failed request onward. The failing request
                // itself is sent again on each retry.
                requestsToSend = processExecuteMultipleFault(executeMultipleResponse, requestsToSend, out result);
                if (result.DuplicateDetectionNeeded) savedCombined.DuplicateDetectionNeeded = true;
                if (result.PartialSuccess) savedCombined.PartialSuccess = true;
            }

            Log.Write("All attempts to save batch to CRM failed.");
            return savedCombined;
        }

        /// <summary>
        /// Returns the requests still to be sent. With a fault at index 3 of 10, requests 3 to 9
        /// remain.
        /// </summary>
        private static IReadOnlyList<CrmRequest> processExecuteMultipleFault(CrmResponse response, IReadOnlyList<CrmRequest> requests, out CrmSaveResult result)
        {
            int failedRequestIndex = -1;
            result = new CrmSaveResult { Success = false };

            foreach (var responseData in response.Get<List<CrmExecuteMultipleResponseItem>>("Responses"))
            {
                if (responseData.Fault != null)
                {
                    failedRequestIndex = responseData.RequestIndex;

                    // A fault at index 0 means nothing in this send was applied, so it is not
                    // partial.
                    if (failedRequestIndex > 0) result.PartialSuccess = true;

                    // The index refers to the list just sent, which after a retry is the trimmed
                    // list, not the original batch.
                    string failedRequestName = requests[failedRequestIndex].RequestName;

                    if (failedRequestName.ToUpperInvariant() == "CREATE")
                    {
                        // A failed create may have been stored anyway, so callers are told to
                        // check for duplicates.
                        result.DuplicateDetectionNeeded = true;
                    }

                    string message = "Failed to save batch. A " + failedRequestName + " request returned fault: " + responseData.Fault;
                    CrmLog.LogException(message, "Failed to save CRM batch. ", "Fault returned by CRM.");

                    // Only the first fault is handled. This matches ContinueOnError being false.
                    break;
                }
            }

            ///This would not be good. It tells us CRM indicated there was a fault but didn't give us a lot of information about it.
            if (failedRequestIndex == -1)
            {
                CrmLog.LogException("Failed to save batch. ExecuteMultiple indicated a fault but no response item has a fault. ", "Failed to save CRM batch. ", "Fault returned by CRM.");
                // With no usable index, the whole list is retried unchanged.
                return requests;
            }

            ///The requests that could be processed successfully have been removed for the next batch.
            return requests.Skip(failedRequestIndex).ToList();
        }

        /// <summary>
        /// The transaction is all-or-nothing, so each retry resends the full batch and no partial
        /// flags are produced.
        /// </summary>
        private static CrmSaveResult executeTransaction(CrmSaveParameters parameters, IReadOnlyList<CrmRequest> requests)
        {
            for (int attempts = 1; attempts <= (MSCrmSettings.SdkSettings.RetryLimit + 1); attempts++)
            {
                if (attempts > 1)
                {
                    Task.Delay(RetryDelay).Wait();
                    Log.Write($"An attempt to save a batch to CRM failed, retrying. Attempt number {attempts}.");
                }

                Log.WriteDiagIf(2, $"Saving batch to CRM. Attempt number {attempts}.");

                try
                {
                    // Any exception counts as a failed attempt and leads to a retry until the
                    // limit is reached.
                    parameters.Proxy.ExecuteTransaction(requests, parameters.CallContext);
                    return new CrmSaveResult { Success = true };
                }
                catch (Exception exc)
                {
                    string message = "Failed to save batch.\r\n\r\n";
                    Exception coreException = (exc is CrmException) ? (exc.InnerException ?? exc) : exc;
                    SoapException soapException = coreException as SoapException;

                    if (soapException != null)
                    {
                        CrmLog.LogException(soapException, message);
                    }
                    else
                    {
                        CrmLog.LogException(coreException, message);
                    }
                }
            }

            Log.Write("All attempts to save batch to CRM failed.");
            return new CrmSaveResult();
        }

        private static List<CrmRequest> generateRequests(IReadOnlyList<CrmEntity> creates, IReadOnlyList<CrmEntity> updates, IReadOnlyList<CrmEntity> deletes)
        {
            List<CrmRequest> requests = new List<CrmRequest>();

            ///Deleting first. These change state so need to happen before updates.
            if (deletes != null && deletes.Count > 0)
            {
                foreach (CrmEntity entity in deletes)
                {
                    CrmRequest request = new CrmRequest("Delete");
                    request.Set("Target", entity);
                    requests.Add(request);
                }
            }

            ///Updating happens next in case the proper state was set as part of an update.
            if (updates != null && updates.Count > 0)
            {
                foreach (CrmEntity entity in updates)
                {
                    CrmRequest request = new CrmRequest("Update");
                    request.Set("Target", entity);
                    requests.Add(request);
                }
            }


            ///Lastly create which may depend on the first two.
            if (creates != null && creates.Count > 0)
            {
                foreach (CrmEntity entity in creates)
                {
                    CrmRequest request = new CrmRequest("Create");
                    request.Set("Target", entity);
                    requests.Add(request);
                }
            }

            return requests;
        }

        /// <summary>
        /// The order is deletes, updates, then creates, the same as the batch path. A failing stage
        /// stops the later stages.
        /// </summary>
        private static CrmSaveResult saveNonBatch(CrmSaveParameters parameters, IReadOnlyList<CrmEntity> creates, IReadOnlyList<CrmEntity> updates, IReadOnlyList<CrmEntity> deletes)
        {
            CrmSaveResult result = saveEntitiesNonBatch(parameters, deletes, CrmOperationType.Delete);
            if (result.Success == false) return result;

            CrmSaveResult updateResult =  saveEntitiesNonBatch(parameters, updates, CrmOperationType.Update);
            // The delete stage's PartialSuccess is kept from here on. A later stage that fails is
            // partial as well when an earlier stage saved anything.
            result.Success = updateResult.Success;
            result.DuplicateDetectionNeeded |= updateResult.DuplicateDetectionNeeded;
            if (updateResult.Success == false)
            {
                result.PartialSuccess = updateResult.PartialSuccess || deletes?.Count > 0;
                return result;
            }

            CrmSaveResult createResult = saveEntitiesNonBatch(parameters, creates, CrmOperationType.Create);
            result.Success = createResult.Success;
            result.DuplicateDetectionNeeded |= createResult.DuplicateDetectionNeeded;
            if (createResult.Success == false)
            {
                result.PartialSuccess = createResult.PartialSuccess || deletes?.Count > 0 || updates?.Count > 0;
                return result;
            }

            return result;
        }

        private static CrmSaveResult saveEntitiesNonBatch(CrmSaveParameters parameters, IReadOnlyList<CrmEntity> entities, CrmOperationType saveType)
        {
            // SOAP saves one at a time by default. The Web API is used only on versions after V5
            // when preferred, and only if every entity has a plural name. A non-zero SDK
            // concurrency limit makes SOAP saves concurrent.
            SaveMode saveMode = SaveMode.SyncSoap;

            if (MSCrmSettings.CrmVersion > MSCrmVersion.CrmV5 && MSCrmSettings.ApiPreference == ApiPreference.WebApi)
            {
                // A null list evaluates to false here, so it stays on SOAP.
                if (entities?.All(entity => !string.IsNullOrEmpty(entity.Name.PluralValue)) ?? false)
                    saveMode = SaveMode.AsyncWebApi;
            }
            if (saveMode == SaveMode.SyncSoap)
            {
                if (MSCrmSettings.SdkSettings.ConcurrencyLimit > 0)
                    saveMode = SaveMode.AsyncSoap;
            }
            // Contracts, contract details, opportunities and opportunity products are always saved
            // one at a time over SOAP, whatever the settings.
            if (entities?.Any(entity => entity.Name == CrmName.contractdetail || entity.Name == CrmName.contract || entity.Name == CrmName.opportunity || entity.Name == CrmName.opportunityproduct) ?? false)
                saveMode = SaveMode.SyncSoap;

            switch (saveMode)
            {
                case SaveMode.SyncSoap:
                    return saveEntitiesNonBatchViaSdk(parameters, entities, saveType);
                case SaveMode.AsyncSoap:
                    // The async path runs on a dedicated thread and is waited on synchronously.
                    // Exceptions surface wrapped in an AggregateException.
                    var taskSoap = Task.Factory.StartNew(() => saveEntitiesNonBatchViaSdkAsync(parameters, entities, saveType), TaskCreationOptions.LongRunning).Unwrap();
                    return taskSoap.Result;
                case SaveMode.AsyncWebApi:
                    var taskWebapi = Task.Factory.StartNew(() => saveEntitiesNonBatchViaWebApi(parameters, entities, saveType), TaskCreationOptions.LongRunning).Unwrap();
                    return taskWebapi.Result;
                default:
                    throw new NotSupportedException($"The provided save mode {saveMode} is unsupported");
            }
        }

        private static async Task<CrmSaveResult> saveEntitiesNonBatchViaWebApi(CrmSaveParameters parameters, IReadOnlyList<CrmEntity> entities, CrmOperationType saveType)
        {
            //sanity/paranoid check
            if (!_areThreadsInitialized.Value) throw new ApplicationException("Error initializing threads.  This error should not be reachable.");

            // Success starts true and is cleared by any failed entity. An empty or null list
            // therefore reports success without partial.
            CrmSaveResult result = new CrmSaveResult { Success = true };

            bool atLeastOneSuccess = false;

            if (entities == null || entities.Count == 0) return result;

            //only used in this method
            var cancellation = new CancellationTokenSource();

            // Select is lazy: the saves start as Interleaved enumerates them, and all of them run
            // concurrently.
            var saveJobs = entities.Select(async (entity) =>
            {
                var entityResult = await SaveEntityAsync(parameters.Proxy.ActualProxy.WebApiProxy, parameters.CallContext, entity, saveType, cancellation.Token);
                // These flags are written from several continuations without locking. They only
                // ever move one way (set true, or Success set false).
                if (entityResult.DuplicateDetectionNeeded) result.DuplicateDetectionNeeded = true;
                if (entityResult.Success) atLeastOneSuccess = true; else result.Success = false;
                return entityResult;
            });

            foreach (var saveJob in saveJobs.Interleaved())
            {
                try
                {
                    var jobResult = await saveJob.ConfigureAwait(false);
                    // The first failure cancels the token, so saves that have not yet started or
                    // are still awaiting fail early. Those show up as failed results, or as
                    // cancellations, which are logged and skipped.
                    if (!jobResult.Success) cancellation.Cancel();
                }
                catch (TaskCanceledException)
                {
                    Log.WriteError("The operation was aborted because another job in the same collection failed.");
                    continue;
                }
            }

            // Any single success marks partial, even when every entity succeeded. Callers should
            // read PartialSuccess together with Success.
            result.PartialSuccess = atLeastOneSuccess;
            return result;
        }

        private static async Task<CrmSaveResult> saveEntitiesNonBatchViaSdkAsync(CrmSaveParameters parameters, IReadOnlyList<CrmEntity> entities, CrmOperationType saveType)
        {
            //sanity/paranoid check
            if (!_areThreadsInitialized.Value) throw new ApplicationException("Error initializing threads.  This error should not be reachable.");

            CrmSaveResult result = new CrmSaveResult { Success = true };

            bool atLeastOneSuccess = false;

            if (entities == null || entities.Count == 0) return result;

            //only used in this method
            var cancellation = new CancellationTokenSource();

            var saveJobs = entities.Select(async (entity) =>
            {
                // Same concurrent scheme as the Web API path, but through the SOAP proxy.
                var entityResult = await SaveEntityAsync(parameters, entity, saveType, cancellation.Token);
                if (entityResult.DuplicateDetectionNeeded) result.DuplicateDetectionNeeded = true;
                if (entityResult.Success) atLeastOneSuccess = true; else result.Success = false;
                return entityResult;
            });

            foreach (var saveJob in saveJobs.Interleaved())
            {
                try
                {
                    var jobResult = await saveJob.ConfigureAwait(false);
                    if (!jobResult.Success) cancellation.Cancel();
                }
                catch (TaskCanceledException)
                {
                    Log.WriteError("The operation was aborted because another job in the same collection.");
                    continue;
                }
            }

            // As in the Web API path, partial is true whenever anything succeeded, including a
            // full success.
            result.PartialSuccess = atLeastOneSuccess;
            return result;
        }

        private static CrmSaveResult saveEntitiesNonBatchViaSdk(CrmSaveParameters parameters, IReadOnlyList<CrmEntity> entities, CrmOperationType saveType)
        {
            CrmSaveResult result = new CrmSaveResult { Success = true };

            bool atLeastOneSuccess = false;

            if (entities == null || entities.Count == 0) return result;

            // Entities are saved strictly in list order. The loop stops at the first failure, so
            // later entities are never attempted.
            foreach (CrmEntity entity in entities)
            {
                CrmSaveResult saveResult = SaveEntity(parameters, entity, saveType);
                if (saveResult.DuplicateDetectionNeeded) result.DuplicateDetectionNeeded = true;

                // Partial is set only once a success has already happened, so a failure on the
                // first entity is not partial. A full success is marked partial when there are two
                // or more entities.
                if (atLeastOneSuccess) result.PartialSuccess = true;
                if (saveResult.Success)
                {
                    atLeastOneSuccess = true;
                }
                else
                {
                    result.Success = false;
                    return result;
                }
            }

            return result;
        }

        #endregion Save

        #region Additional Save Methods

        /// <summary>
        /// Deletes non-primary detail records from CRM matching the supplied criteria.
        /// </summary>
        /// <param name="parameters">Save Parameters to use.</param>
        /// <param name="batchSize">Size of the batch to delete. 1 will disable batching.</param>
        /// <param name="configurableEntity">Configurable entity to search by</param>
        /// <param name="parentEntity">Parent entity that owns the records.</param>
        /// <param name="lineItemId"></param>
        /// <returns>Whether the operation succeeded.</returns>
        public static bool DeleteDuplicateDetails(CrmSaveParameters parameters, int batchSize, CrmConfigurableEntityBase configurableEntity, CrmEntityIdentifier parentEntity, int lineItemId)
        {
            // Entities without children have nothing to remove, which counts as success.
            if (!configurableEntity.SupportsChildren) return true;
            return DeleteDuplicateDetails(parameters, batchSize, configurableEntity.ChildName, configurableEntity.ChildLinkFieldName, parentEntity, lineItemId);
        }

        /// <summary>
        /// Deletes non-primary detail records from CRM matching the supplied criteria.
        /// </summary>
        /// <param name="parameters">Save Parameters to use.</param>
        /// <param name="batchSize">Size of the batch to delete. 1 will disable batching.</param>
        /// <param name="entityName">Name of the entity to delete.</param>
        /// <param name="childLinkFieldName">Schema name of the field to use in the filter.</param>
        /// <param name="parentEntity">Parent entity that owns the records.</param>
        /// <param name="lineItemId"></param>
        /// <returns>Whether the operation succeeded.</returns>
        public static bool DeleteDuplicateDetails(CrmSaveParameters parameters, int batchSize, CrmName entityName, string childLinkFieldName, CrmEntityIdentifier parentEntity, int lineItemId)
        {
            //Uses 2 filters to not delete multiple lines on the same quote.
            CrmFilterExpression where = new CrmFilterExpression(new CrmConditionExpression(childLinkFieldName, CrmConditionOperator.Equal, parentEntity.Id),
                                                                new CrmConditionExpression("exp_linenumber", CrmConditionOperator.Equal, lineItemId));

            CrmEntity[] allDetails = parameters.Proxy.RetrieveWhere(entityName, where, new string[] { entityName.KeyPropertyName, "exp_recordid", "modifiedon" });

            // Rows are grouped by record id, and every group with more than one row keeps its
            // last-ordered row. For example, 3 rows with the same id yield 2 deletes.
            var dupes = allDetails.GroupBy(detail => detail.GetString("exp_recordid"))
                                  .Select(entityGroup => new { entityGroup, count = entityGroup.Count() })
                                  .Where(counted => counted.count > 1)
                                  .Select(counted => counted.entityGroup.OrderBy(x => x.GetDateTime("modifiedon")).Take(counted.count - 1)).Flatten().ToList();

            // When there are no duplicates, SaveMultiple returns success without contacting the
            // server.
            CrmSaveResult result = SaveMultiple(parameters, batchSize, null, null, dupes);

            return result.Success;
        }

        #endregion Additional Save Methods

        #region Save Entity

        /// <summary>
        /// Saves a single entity to CRM from parameters
        /// </summary>
        /// <param name="parameters">The parameters to use to save the entity to CRM.</param>
        /// <param name="entity">The entity to save.</param>
        /// <param name="saveType">The type of save to perform.</param>
        /// <returns>The result of the save</returns>
        public static CrmSaveResult SaveEntity(CrmSaveParameters parameters, CrmEntity entity, CrmOperationType saveType)
        {
            if (parameters.Proxy == null)
            {
                throw new ArgumentException("SaveEntity called with parameters.Proxy null.");
            }

            return SaveEntity(parameters.Proxy.ActualProxy, parameters.CallContext, entity, saveType);
        }

        /// <summary>
        /// Saves a single entity to CRM
        /// </summary>
        /// <param name="actualProxy">The CRM Service Proxy to likely use to save the entity.</param>
        /// <param name="callContext">The call context to use.</param>
        /// <param name="entity">The entity to save.</param>
        /// <param name="saveType">The type of save to perform.</param>
        /// <returns>The result of the save</returns>
        public static CrmSaveResult SaveEntity(ICrmServiceProxy actualProxy, CrmServiceProxyCallContext callContext, CrmEntity entity, CrmOperationType saveType)
        {
            if (actualProxy == null)
            {
                throw new ArgumentException("SaveEntity called with actualProxy null.");
            }

            // The same name is used only for the failure log line below.
            string saveTypeName = Enum.GetName(typeof(CrmOperationType), saveType);
            CrmSaveResult finalResult = new CrmSaveResult();

            // Only one attempt is made here. Retries happen in the batch paths only.
            CrmSaveResult attemptResult = attemptSave(actualProxy, callContext, entity, saveType);
            if (attemptResult.DuplicateDetectionNeeded) finalResult.DuplicateDetectionNeeded = true;
            
            if (attemptResult.Success)
            {
                finalResult.Success = true;
                return finalResult;
            }

            //log the overall failure - helpful when looking at diagnostic logs after an error.
            Log.Write("All attempts to complete a CRM " + saveTypeName + " operation failed.");
            return finalResult;
        }

        /// <summary>
        /// Saves a single entity to CRM
        /// </summary>
        /// <param name="parameters">Parameters to use to perform the save.</param>
        /// <param name="entity">The entity to save.</param>
        /// <param name="saveType">The type of save to perform.</param>
        /// <param name="cToken">cancellation token to allow for control over the task</param>
        /// <returns>The result of the save</returns>
        public static Task<CrmSaveResult> SaveEntityAsync(CrmSaveParameters parameters, CrmEntity entity, CrmOperationType saveType, CancellationToken cToken)
        {
            if (parameters.Proxy == null)
            {
                throw new ArgumentException("SaveEntityAsync called with parameters.Proxy null.");
            }

            return SaveEntityAsync(parameters.Proxy.ActualProxy, parameters.CallContext, entity, saveType, cToken);
        }

        /// <summary>
        /// Saves a single entity to CRM
        /// </summary>
        /// <param name="actualProxy">The CRM Service Proxy to likely use to save the entity.</param>
        /// <param name="callContext">The call context to use.</param>
        /// <param name="entity">The entity to save.</param>
        /// <param name="saveType">The type of save to perform.</param>
        /// <param name="cancellationToken">The cancellation token to allow the task to be cancelled</param>
        /// <returns>The result of the save</returns>
        public static Task<CrmSaveResult> SaveEntityAsync(ICrmServiceProxy actualProxy, CrmServiceProxyCallContext callContext, CrmEntity entity, CrmOperationType saveType, CancellationToken cancellationToken)
        {
            if (actualProxy == null)
            {
                throw new ArgumentException("SaveEntityAsync called with actualProxy null.");
            }

            return attemptSaveAsync(actualProxy, callContext, entity, saveType, cancellationToken);
        }

        private static CrmSaveResult attemptSave(ICrmServiceProxy actualProxy, CrmServiceProxyCallContext callContext, CrmEntity entity, CrmOperationType saveType)
        {
            try
            {
                if (saveType == CrmOperationType.Delete)
                {
                    actualProxy.Delete(entity.GetIdentifier(), callContext);
                }
                else
                {
                    actualProxy.Save(entity, callContext);
                }
            }
            catch (Exception exc)
            {
                CrmSaveResult attemptResult = new CrmSaveResult();
                // A create that throws may still have been stored, so duplicate checking is
                // requested.
                if (saveType == CrmOperationType.Create) attemptResult.DuplicateDetectionNeeded = true;

                string saveTypeName = Enum.GetName(typeof(CrmOperationType), saveType);
                string message = "Failed to " + saveTypeName + " entity.\r\n\r\n" + entity.ToDiagString();
                Exception coreException = (exc is CrmException) ? (exc.InnerException ?? exc) : exc;
                SoapException soapException = coreException as SoapException;

                if (soapException != null)
                {
                    CrmLog.LogException(soapException, message);
                }
                else
                {
                    CrmLog.LogException(coreException, message);
                }
                
                attemptResult.Success = false;
                return attemptResult;
            }

            ///Everything completed well w/o any exception.
            return new CrmSaveResult { Success = true };
        }

        private static async Task<CrmSaveResult> attemptSaveAsync(ICrmServiceProxy actualProxy, CrmServiceProxyCallContext callContext, CrmEntity entity, CrmOperationType saveType, CancellationToken cToken)
        {
            // The result starts as failed, so every exception path returns Success false.
            CrmSaveResult result = new CrmSaveResult { Success = false };

            try
            {
                // Saves that are cancelled before starting skip the proxy entirely. The resulting
                // exception is caught below and logged as an ordinary failure.
                cToken.ThrowIfCancellationRequested();

                if (saveType == CrmOperationType.Delete)
                {
                    await actualProxy.DeleteAsync(entity.GetIdentifier(), callContext, cToken).ConfigureAwait(false);
                }
                else
                {
                    await actualProxy.SaveAsync(entity, callContext, cToken).ConfigureAwait(false);
                }
            }
            catch (Exception exception)
            {
                // Cancellation is caught here as well, so a skipped create also requests a
                // duplicate check.
                if (saveType == CrmOperationType.Create) result.DuplicateDetectionNeeded = true;
                string saveTypeName = Enum.GetName(typeof(CrmOperationType), saveType);
                string msg = "Failed to " + saveTypeName + " entity.\r\n\r\n" + entity.ToDiagString();
                Exception coreException = (exception is CrmException) ? (exception.InnerException ?? exception) : exception;
                SoapException soapException = coreException as SoapException;

                if (soapException != null)
                {
                    CrmLog.LogException(soapException, msg);
                }
                else
                {
                    CrmLog.LogException(coreException, msg);
                }

                //we return and this failure is captured in the bigger scope as a possible reason for rollback, or note failed items, etc.
                return result;
            }

            //Everything completed well w/o any exception.
            result.Success = true;

            return result;
        }

        #endregion Save Entity

        #region RecalculatePrice

        /// <summary>
        /// Recalculates the price of an entity in CRM.
        /// </summary>
        /// <param name="parameters">Parameters to use to perform the save.</param>
        /// <param name="entity">Entity to recalculate the price on.</param>
        public static void RecalculatePrice(CrmSaveParameters parameters, CrmEntity entity)
        {
            recalculatePriceViaWebApi(parameters, entity);
        }

        private static void recalculatePriceViaWebApi(CrmSaveParameters parameters, CrmEntity entity)
        {
            recalculatePriceViaWebApi(parameters.Proxy.ActualProxy.WebApiProxy, parameters.CallContext, entity);
        }

        private static void recalculatePriceViaWebApi(ICrmServiceProxy actualProxy, CrmServiceProxyCallContext callContext, CrmEntity entity)
        {
            try
            {
                // Fire and forget: the task is neither awaited nor observed. The catch only sees
                // errors thrown while starting the task, not errors from the recalculation itself.
                Task.Factory.StartNew(() => actualProxy.RecalculatePriceAsync(entity, callContext, CancellationToken.None), TaskCreationOptions.LongRunning).Unwrap();
            }
            catch (Exception exc)
            {
                string message = "Failed to recalculate price on entity.\r\n\r\n" + entity.ToDiagString();
                Exception coreException = (exc is CrmException) ? (exc.InnerException ?? exc) : exc;
                SoapException soapException = coreException as SoapException;

                if (soapException != null)
                {
                    CrmLog.LogException(soapException, message);
                }
                else
                {
                    CrmLog.LogException(coreException, message);
                }
            }
        }
        #endregion
    }
}
