/*
 * Applies a store resource change for one account while holding a Redis distributed lock and a
 * database transaction, then saves the transaction records that describe it. With no ambient
 * transaction it opens and owns one; inside a caller's transaction it undoes only its own work,
 * using a uniquely named savepoint. InternalManageUserResources does the actual work, and its
 * error result or exception decides between rollback and commit. Records attached to itemsData are
 * saved after the lock is released, so failed attempts are stored too.
 */
using Common;
using Common.Data.Entities;
using Common.Dto;
using Common.Dto.Store;
using Common.Services;
using Google.Apis.AndroidPublisher.v3.Data;
using Google.Apis.Auth.OAuth2.Responses;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.IdentityModel.Tokens;
using Newtonsoft.Json;
using RedLockNet;
using RedLockNet.SERedis;
using StackExchange.Redis;
using System.Diagnostics.CodeAnalysis;
using System.Security.Cryptography.X509Certificates;
using VerkoSdk;
using VerkoSdk.ApiModels;
using VerkoSdk.Game.Data.Entities.GameEntities;
using VerkoSdk.LibraryModel;
using GameMap = VerkoSdk.ApiModels.GameMap;

namespace WelsaLor.Services
{
	public partial class StoreService
	{
		public async Task<BaseResponse<InventoryChanges>> ManageUserResources(StoreServiceDto itemsData)
		{
			var transaction = dbContext.Database.CurrentTransaction;
			var isNewTran = transaction == null;
			// The Guid keeps savepoint names from clashing when calls nest inside one outer
			// transaction.
			var savepointName = $"tranSavepoint_{Guid.NewGuid()}";
			if (isNewTran)
				transaction = await dbContext.Database.BeginTransactionAsync();
			transaction.CreateSavepoint(savepointName);
			var lockKey = Locks.RedisKeyCreator.GetLockAccountStoreService(itemsData.AccountId);
			BaseResponse<InventoryChanges> result;
            // The lock expires after 20 seconds. Acquisition retries every 500 ms for up to 10
            // seconds.
            await using (var redLock = await redLockFactory.CreateLockAsync(lockKey, TimeSpan.FromSeconds(20), TimeSpan.FromSeconds(10), TimeSpan.FromMilliseconds(500)))
            {
                if (redLock.IsAcquired == false)
                {
                    logger.LogError("ManageUserResources account " + itemsData.AccountId + " is locked for more than 10 secs");
					// A caller's transaction is left untouched here, and the method returns before
					// any records are saved.
					if (isNewTran)
						await transaction.RollbackAsync();
                    return new() { ErrorCode = "SR_ResourceLocked" };
                }
                try
                {
                    result = await InternalManageUserResources(itemsData);
                    if(result.IsError()) 
                    {
						// An owned transaction is fully discarded. A shared one only rolls back to
						// the savepoint, so the caller's earlier changes survive.
						if (isNewTran)
							await transaction.RollbackAsync();
						else
							await transaction.RollbackToSavepointAsync(savepointName);
					}
                    else
                    {
						// When the transaction is shared, committing it is left to the caller.
						if (isNewTran)
							await transaction.CommitAsync();
					}
                }
                catch (Exception e)
                {
                    logger.LogError($"ManageUserResources exception: {e}");
                    result = new()
                    { 
                        ErrorCode = "SR_DataOrServiceError", 
                        MessageParameters = [ e.Message ]
                    };
					if (isNewTran)
						await transaction.RollbackAsync();
					else
						await transaction.RollbackToSavepointAsync(savepointName);
					if (itemsData.Transaction != null)
                    {
                        FailTransaction(itemsData, EnumOperationType.StoreItemPurchase, itemsData.Description, null, "Transaction caught an exception: " + e.Message + " \nparams: " + JsonConvert.SerializeObject(itemsData));
                        itemsData.Transaction.Status = EnumTransactionStatus.ExceptionCaught;
                    }
                }
            }
			try
			{
				// This runs after the owned transaction has been committed or rolled back, so
				// failure records persist even after a rollback.
				if (itemsData.Transaction != null)
				{
					await dbContext.Transactions.AddAsync(itemsData.Transaction);
					await dbContext.Operations.AddRangeAsync(itemsData.Operations);
					if (itemsData.Receipt != null && itemsData.ReceiptOperation != null)
						itemsData.Receipt.Operation = itemsData.ReceiptOperation;
					await dbContext.SaveChangesAsync();
				}
			}
			catch (Exception e)
			{
				logger.LogError($"ManageUserResources exception 2: {e}");
				logger.LogError("ManageUserResources trans - " + JsonConvert.SerializeObject(itemsData.Transaction) + ", operations - " + JsonConvert.SerializeObject(itemsData.Operations));
				// This replaces any earlier result, including a success.
				result = new()
				{
					ErrorCode = "SR_DataOrServiceError",
					MessageParameters = [e.Message]
				};
			}
			return result;
		}
	}
}
