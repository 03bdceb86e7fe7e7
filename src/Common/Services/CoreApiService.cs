/*
 * Applies weapon NFT update messages to stored account weapons and forwards a weapon's dynamic
 * data to two message queues. UpdateWeaponNfts finds the weapon by index and token id. It sets the
 * nonce, owner and status from the message's method and success flag, may call
 * SendDataToXoxnoAndLorlatra, and then saves through the shared GameContext.
 * SendDataToXoxnoAndLorlatra reads dynamic data from VerkoClient and sends it, with the weapon's
 * NFT identifier, to the Service Bus sender and the RabbitMQ service. Outcomes and exceptions come
 * back as a RabbitQueueDelegateResult instead of being thrown.
 */
using Azure.Messaging.ServiceBus;
using WelsaLor.Data;
using Common.Abstraction.Services;
using Common.Data.Entities;
using Common.Dto.SessionInfo;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using RabbitMQ.Client;
using System.Linq;
using System.Threading.Tasks;
using VerkoSdk;

namespace Common.Services
{
    public class CoreApiService
    {
        private readonly SbSenderService queueService;
        private readonly GameContext gameContext;
        private readonly VerkoClient verkoClient;
        private readonly LorlatraRabbitMQService lorlatraRabbitMQ;

        public ILogger<CoreApiService> logger { get; }
        public IGameDataService gameDataService { get; }

        public CoreApiService(ILogger<CoreApiService> logger, IGameDataService gameDataService, SbSenderService queueService, GameContext gameContext, VerkoClient verkoClient, LorlatraRabbitMQService lorlatraRabbitMQ)
        {
            this.logger = logger;
            this.gameDataService = gameDataService;
            this.queueService = queueService;
            this.gameContext = gameContext;
            this.verkoClient = verkoClient;
            this.lorlatraRabbitMQ = lorlatraRabbitMQ;
        }


        public async Task<RabbitQueueDelegateResult> UpdateWeaponNfts(WeaponNftUpdateDto model)
        {
            try
            {
                // Both index and token id must match; if several rows match, only the first is
                // updated.
                var weapon = gameContext.AccountWeapons.FirstOrDefault(x => x.Index == model.data.index && x.TokenId == model.data.tokenId);
                if (weapon == null)
                {
                    // Nothing is saved in this case, and the message is reported as an error.
                    return new RabbitQueueDelegateResult
                    {
                        Message = "no weapons in db for message found",
                        IsError = true,
                    };
                }

                weapon.Nonce = model.data.nonce;
                // Default outcome: an empty receiver leaves the weapon Pending, otherwise it becomes
                // a WorkableNft. The branches below may overwrite Status.
                weapon.Status = string.IsNullOrEmpty(model.data.receiver) ? EnumNftWeaponStatus.Pending : EnumNftWeaponStatus.WorkableNft;
                // The receiver is copied as given, so an empty receiver yields a Pending weapon
                // whose AccountId is the empty string.
                weapon.AccountId = model.data.receiver;

                // A failed message of any method other than "mint" is recorded as CorruptedOnBurn,
                // and the owner is cleared.
                if (!model.success)
                {
                    weapon.Status = model.method == "mint" ? EnumNftWeaponStatus.CorruptedOnMint : EnumNftWeaponStatus.CorruptedOnBurn;
                    weapon.AccountId = null;
                }
                else if (model.method == "burn")
                {
                    weapon.Status = EnumNftWeaponStatus.Dismantled;
                }
                else if (model.method == "withdrawn")
                {
                    // The data is sent before the status changes and before saving, so a failed
                    // send skips SaveChangesAsync and discards every change made above.
                    await SendDataToXoxnoAndLorlatra(weapon);
                    weapon.Status = EnumNftWeaponStatus.Withdrawed;
                }
                else if (model.method == "deposit")
                {
                    weapon.Status = EnumNftWeaponStatus.WorkableNft;
                }
                else if (model.method == "mint")
                {
                    // A successful mint keeps the WorkableNft or Pending status set above and only
                    // forwards the weapon's data.
                    await SendDataToXoxnoAndLorlatra(weapon);
                }
                else
                {
                    // An unknown method is only logged; the nonce, owner and default status set
                    // above are still saved and the result is not an error.
                    logger.LogError($"UpdateWeaponNfts unknown method: {model.method}");
                }

                await gameContext.SaveChangesAsync();

                return new RabbitQueueDelegateResult
                {
                    IsError = false,
                };
            }
            catch (System.Exception ex)
            {
                // This catches failures from the lookup, from SendDataToXoxnoAndLorlatra and from
                // SaveChangesAsync alike.
                return new RabbitQueueDelegateResult
                {
                    Message = "exception: " + ex.ToString(),
                    IsError = true,
                };
            }
        }

        //it is unsafe to send data to someone, if you haven't checked weapons on blockchain
        public async Task SendDataToXoxnoAndLorlatra(AccountWeapon weapon)
        {
            // Index.Value throws if Index is null; from UpdateWeaponNfts that exception becomes an
            // error result.
            var dynamicData = await verkoClient.GetWeaponDynamicData(weapon.TokenId, weapon.Index.Value);
            if (dynamicData != null)
            {
                // Returning here sends nothing, but the caller still goes on to set the status and
                // save.
                if (dynamicData.Stats == null)
                {
                    logger.LogError($"SendDataToXoxnoAndLorlatra didn't receive dynamic data for weapon {weapon.Id}");
                    return;
                }
                var weaponNft = new LorlatraRabbitMQService.QueueWeaponNftMessage
                {
                    identifier = weapon.GetWeaponNftId(),
                    dynamicData = dynamicData
                };
                // The JSON is built once, so the Service Bus body and the logged text are
                // identical.
                var weaponNftMessage = JsonConvert.SerializeObject(weaponNft);
                await queueService.SendMessage(weaponNftMessage);
                // This runs only after the Service Bus send has completed. If that send throws, no
                // RabbitMQ message goes out.
                lorlatraRabbitMQ.SendMessage(lorlatraRabbitMQ.CreateLorlatraQueueMsg(weaponNft));
                logger.LogInformation("SendDataToXoxnoAndLorlatra send message to xoxno and lorlatra: " + weaponNftMessage);
            }
            else
            {
                logger.LogError($"SendDataToXoxnoAndLorlatra getDynamicData is broken: {weapon.Id}");
            }
        }

        /// <summary>
        /// IsError is false only on the successful path, where Message is left unset.
        /// </summary>
        public class RabbitQueueDelegateResult
        {
            public bool IsError { get; set; }
            public string Message { get; set; }
        }
    }


}
