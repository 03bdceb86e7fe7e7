/*
 * Consumes weapon NFT update messages from a RabbitMQ queue and applies them to the matching
 * AccountWeapons row. The constructor connects and declares the queue, and ExecuteAsync attaches
 * an event consumer with manual acknowledgement. Each delivery goes through UpdateWeaponNfts,
 * which sets status, owner and nonce. For successful mint and withdrawn events it also pushes the
 * weapon's dynamic data to two outgoing queues through SendDataToXoxnoAndLorlatra, and its result
 * decides whether the delivery is acknowledged.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Common.Abstraction.Services;
using Common.Data.Entities;
using Common.Dto.SessionInfo;
using Common.Services;
using WelsaLor.Data;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using RabbitMQ.Client;
using RabbitMQ.Client.Events;
using VerkoSdk;
using VerkoSdk.ApiModels;

namespace Common.Workers.RabbitMQWorkers
{
    public class RabbitMQMessageReceiver : BackgroundService
    {
        public readonly ILogger<RabbitMQMessageReceiver> logger;
        public readonly LorlatraRabbitMQService lorlatraRabbitMQ;
        private IConnection connection;
        private IModel channel;
        private string rabbitUri;
        private string queueName;
        private readonly IServiceScopeFactory scopeFactory;
        private readonly VerkoClient verkoClient;

        public RabbitMQMessageReceiver(IServiceScopeFactory scopeFactory, ILogger<RabbitMQMessageReceiver> logger, IConfiguration configuration, 
            VerkoClient verkoClient, LorlatraRabbitMQService lorlatraRabbitMQ)
        {
            try
            {
                rabbitUri = configuration.GetValue<string>("GameDataRepositoryRabbitMQConnection");
                queueName = configuration.GetValue<string>("GameDataRepositoryRabbitMQueue");
                var factory = new ConnectionFactory { Uri = new Uri(rabbitUri) };
                connection = factory.CreateConnection();
                channel = connection.CreateModel();
                // Declared durable, not exclusive and not auto-deleted, so the queue outlives this
                // connection and broker restarts.
                channel.QueueDeclare(queueName, true, false, false, null);

                // These assignments follow the connection steps inside the try, so a failed
                // connect leaves verkoClient null, which ExecuteAsync checks.
                this.scopeFactory = scopeFactory;
                this.logger = logger;
                this.verkoClient = verkoClient;
                this.lorlatraRabbitMQ = lorlatraRabbitMQ;
            }
            catch (Exception ex)
            {
                // Logged; the worker then does not consume.
                logger?.LogError(ex, "RabbitMQMessageReceiver failed to connect to the queue; no messages will be consumed");
            }
        }

        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            // Null means the constructor stopped early, so there is no usable channel to consume
            // from.
            if (verkoClient == null) return;
            
            var consumer = new EventingBasicConsumer(channel);
            // The handler is async and runs once per delivery; ExecuteAsync itself returns right
            // after BasicConsume registers it.
            consumer.Received += async (model, ea) =>
            {
                var body = ea.Body.ToArray();
                var message = Encoding.UTF8.GetString(body);
                var result = await UpdateWeaponNfts(message);
                if (result.IsError)
                    logger.LogError($"UpdateWeaponNfts failed: {result.Message}, passed json - {message}");
                // Only acknowledged messages leave the queue; a delivery with ToAck false stays
                // unacknowledged, and the broker redelivers it once this channel closes.
                if (result.ToAck && channel.IsOpen)
                    channel.BasicAck(ea.DeliveryTag, false);
                else if (channel.IsClosed)
                    logger.LogError($"UpdateWeaponNfts failed: channel was closed");
            };
            // autoAck is false, so acknowledgement happens only in the handler above.
            channel.BasicConsume(queueName, false, consumer);
        }

        private async Task<RabbitQueueDelegateResult> UpdateWeaponNfts(string json)
        {
            SbSenderService queueService = null;
            
            try
            {
                using var scope = scopeFactory.CreateScope();
                using var gameContext = scope.ServiceProvider.GetService<GameContext>();
                var model = JsonConvert.DeserializeObject<WeaponNftUpdateDto>(json);
                // A weapon is matched on both Index and TokenId, and only the first match is
                // updated.
                var weapon = gameContext.AccountWeapons.Where(x => x.Index == model.data.index
            && x.TokenId == model.data.tokenId).FirstOrDefault();
                if (weapon == null)
                    return new RabbitQueueDelegateResult { Message = "no weapons in db for message found from this collection", IsError = true, ToAck = true };
                weapon.Nonce = model.data.nonce;
                // These defaults apply before the method branches: an empty or null receiver gives
                // Pending, and any other value gives WorkableNft and becomes the owner. A
                // successful mint keeps them, so a mint with receiver "abc" ends as WorkableNft
                // owned by "abc".
                weapon.Status = string.IsNullOrEmpty(model.data.receiver) ? EnumNftWeaponStatus.Pending : EnumNftWeaponStatus.WorkableNft;
                weapon.AccountId = model.data.receiver;
                if (!model.success)
                {
                    // Any failed event other than mint, including deposit or withdrawn, is marked
                    // CorruptedOnBurn.
                    weapon.Status = model.method == "mint" 
                        ? EnumNftWeaponStatus.CorruptedOnMint 
                        : EnumNftWeaponStatus.CorruptedOnBurn;
                    weapon.AccountId = null;
                }
                else if (model.method == "burn")
                {
                    weapon.Status = EnumNftWeaponStatus.Dismantled;
                }
                else if (model.method == "withdrawn")
                {
                    queueService = scope.ServiceProvider.GetService<SbSenderService>();
                    // If this throws, SaveChangesAsync is skipped and the catch below leaves the
                    // delivery unacknowledged for redelivery.
                    await SendDataToXoxnoAndLorlatra(queueService, weapon);
                    weapon.Status = EnumNftWeaponStatus.Withdrawed;
                }
                else if (model.method == "deposit")
                {
                    weapon.Status = EnumNftWeaponStatus.WorkableNft;
                }
                else if(model.method == "mint")
                {
                    queueService = scope.ServiceProvider.GetService<SbSenderService>();
                    await SendDataToXoxnoAndLorlatra(queueService, weapon);
                }
                else
                {
                    // An unknown method is still saved with the defaults above and acknowledged.
                    logger.LogError($"UpdateWeaponNfts unknown method: {model.method}");
                }

                await gameContext.SaveChangesAsync();
                return new RabbitQueueDelegateResult { IsError = false,  ToAck = true};
            }
            catch (Exception ex)
            {
                // Any exception, such as malformed JSON or a message without a data object,
                // returns ToAck false.
                return new RabbitQueueDelegateResult { Message = $"exception: {ex.ToString()}", IsError = true, ToAck = false };
            }
            finally
            {
                // The sender is resolved only in the withdrawn and mint branches, so it is
                // disposed here only when one of them ran.
                if (queueService != null)
                {
                    await queueService.DisposeAsync();
                }
            }
        }

        public async System.Threading.Tasks.Task SendDataToXoxnoAndLorlatra(SbSenderService queueService, AccountWeapon weapon)
        {
            DynamicDataResponseDto dynamicWeaponData = await verkoClient.GetWeaponDynamicData(weapon.TokenId, weapon.Index.Value);
            if (dynamicWeaponData != null)
            {
                // Without stats nothing is sent to either queue, yet the caller still updates and
                // saves the weapon.
                if (dynamicWeaponData.Stats == null) {
                    logger.LogError($"SendDataToXoxnoAndLorlatra didn't receive dynamic data for weapon {weapon.Id}");
                    return;
                }
                var weaponNft = new LorlatraRabbitMQService.QueueWeaponNftMessage { identifier = weapon.GetWeaponNftId(), dynamicData = dynamicWeaponData };
                string weaponNftMessage = JsonConvert.SerializeObject(weaponNft);
                
                // Sends the same payload to the SbSenderService queue, then to the Lorlatra queue.
                await queueService.SendMessage(weaponNftMessage);
                lorlatraRabbitMQ.SendMessage(lorlatraRabbitMQ.CreateLorlatraQueueMsg(weaponNft));
                logger.LogInformation("SendDataToXoxnoAndLorlatra send message to xoxno and lorlatra: " + weaponNftMessage);
            }
            else
            {
                logger.LogError($"SendDataToXoxnoAndLorlatra getDynamicData is broken: {weapon.Id}");
            }
        }

        public class RabbitQueueDelegateResult
        {
            /// <summary>
            /// IsError only drives logging; ToAck alone decides the acknowledgement.
            /// </summary>
            public bool IsError { get; set; }
            public string Message { get; set; }
            public bool ToAck { get; set; }

        }

        public override void Dispose()
        {
            // Null-conditional because the constructor may have failed before opening either one;
            // the channel is closed before its connection.
            channel?.Close();
            connection?.Close();
            base.Dispose();
        }
    }
}
