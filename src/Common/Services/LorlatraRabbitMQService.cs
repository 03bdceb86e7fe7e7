/*
 * Publishes NFT data messages as persistent UTF-8 JSON to a durable RabbitMQ queue through the
 * default exchange. The constructor opens one connection and channel from configuration, and every
 * send reuses them; sends are skipped when no connection URI is configured. Callers wrap a payload
 * with CreateLorlatraQueueMsg, then either publish at once through SendMessage or SendMessages, or
 * buffer with AddMessage and flush with SubmitMessages. Errors are logged rather than thrown.
 */
using Common.Abstraction.Services;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using RabbitMQ.Client;
using VerkoSdk.ApiModels;

namespace Common.Services
{
    public class LorlatraRabbitMQService : IAsyncDisposable, IDisposable
    {
        public class LorlatraQueuePattern
        {
            public string cmd { get; set; }
        }
        /// <summary>
        /// Serialized as-is with Newtonsoft defaults, so the JSON keys are exactly pattern, cmd,
        /// data and id, in the lower case used here.
        /// </summary>
        public class LorlatraQueueNftMessage
        {
            public LorlatraQueuePattern pattern { get; set; }
            /// <summary>
            /// Newtonsoft writes the runtime object here, so the JSON includes the dynamicData of
            /// whichever implementation was passed, even though the interface declares only
            /// identifier.
            /// </summary>
            public IQueueNftMessage data { get; set; } // Either QueueNftMessage or QueueWeaponNftMessage
            public string id { get; set; }
        }

        public class QueueNftMessage : IQueueNftMessage
        {
            public string identifier { get; set; }
            public NftDynamicData dynamicData { get; set; }
        }

        public class QueueWeaponNftMessage : IQueueNftMessage
        {
            public string identifier { get; set; }
            public DynamicDataResponseDto dynamicData { get; set; }
        }

        // Interface for the messages
        public interface IQueueNftMessage
        {
            string identifier { get; set; }
        }

        private IConnection connection;
        private IModel channel;
        private string rabbitUri;
        private string queueName;
        public Microsoft.Extensions.Logging.ILogger<LorlatraRabbitMQService> logger { get; }
        /// <summary>
        /// Filled by AddMessage and published by SubmitMessages; direct sends through SendMessage
        /// or SendMessages bypass it.
        /// </summary>
        private List<LorlatraQueueNftMessage> messages = new List<LorlatraQueueNftMessage>();

        public LorlatraRabbitMQService(Microsoft.Extensions.Logging.ILogger<LorlatraRabbitMQService> logger,
            Microsoft.Extensions.Configuration.IConfiguration configuration)
        {
            this.logger = logger;
            // Any failure in setup is logged, so the service still constructs and later sends
            // fail inside SendMessages' catch and are only logged.
            try
            {
                rabbitUri = configuration.GetValue<string>("LorlatraRabbitMQConnection");
                queueName = configuration.GetValue<string>("LorlatraRabbitMQueue");
                if (!string.IsNullOrEmpty(rabbitUri))
                {
                    var factory = new ConnectionFactory { Uri = new Uri(rabbitUri) };
                    connection = factory.CreateConnection();
                    channel = connection.CreateModel();
                    // Declaring an existing queue with different durability or arguments makes the
                    // broker reject the call, which this catch then logs.
                    channel.QueueDeclare(queue: queueName,
                                         durable: true,
                                         exclusive: false,
                                         autoDelete: false,
                                         arguments: null);
                }
            }
            catch (Exception ex)
            {
                logger.LogError(ex, $"Lorlatra RabbitMQ setup failed for queue {queueName}");
            }
        }

        /// <summary>
        /// Builds the envelope without sending it: cmd repeats the configured queue name, and id is
        /// the identifier, an underscore and the current UTC time as
        /// day/month/year-hour:minute:second.millisecond, where the slash and colon follow the
        /// current culture's separators.
        /// </summary>
        public LorlatraQueueNftMessage CreateLorlatraQueueMsg(IQueueNftMessage msg)
        {
            return new LorlatraQueueNftMessage()
            {
                pattern = new LorlatraQueuePattern()
                {
                    cmd = queueName
                },
                data = msg,
                id = $"{msg.identifier}_{DateTime.UtcNow:dd/MM/yyyy-HH:mm:ss.fff}"
            };
        }

        public void SendMessage(LorlatraQueueNftMessage msg)
        {
            SendMessages(new List<LorlatraQueueNftMessage>() { msg });
        }

        public void SendMessages(List<LorlatraQueueNftMessage> msgs)
        {
            try
            {
                if (!string.IsNullOrEmpty(rabbitUri))
                {
                    // Messages are published one by one, so an exception part way through leaves
                    // the earlier ones already on the queue while the catch logs the whole list.
                    foreach (LorlatraQueueNftMessage msg in msgs)
                    {
                        // Persistent delivery, together with the durable queue declared in the
                        // constructor, asks the broker to keep each message across broker
                        // restarts.
                        var properties = channel.CreateBasicProperties();
                        properties.Persistent = true;
                        
                        string jsonString = JsonConvert.SerializeObject(msg);
                        byte[] messageBodyBytes = System.Text.Encoding.UTF8.GetBytes(jsonString);

                        // The empty exchange name is the default exchange, which routes a message
                        // to the queue whose name equals the routing key.
                        channel.BasicPublish(exchange: string.Empty, 
                                             routingKey: queueName,
                                             basicProperties: properties,
                                             body: messageBodyBytes);
                    }

                    logger.LogInformation($"LorlatraQueueNftMessage sent messages - {msgs.Count}");
                }
            }
            catch(Exception ex)
            {
                logger.LogError($"Lorlatra SendMessages exception: {ex} for msgs: {(msgs == null ? "was null" : JsonConvert.SerializeObject(msgs))}");
            }
        }

        public void AddMessage(LorlatraQueueNftMessage msg)
        {
            messages.Add(msg);
        }

        public void SubmitMessages()
        {
            // SendMessages catches its own errors, so the buffer is emptied whether or not
            // publishing succeeded; an empty buffer makes no call at all.
            if (messages.Count > 0)
            {
                SendMessages(messages);
                messages.Clear();
                messages = new List<LorlatraQueueNftMessage>();
            }
        }

        /// <summary>
        /// Closes the channel before the connection it belongs to; nothing here awaits, so all the
        /// work is done before the task is returned.
        /// </summary>
        public async ValueTask DisposeAsync()
        {
            if (channel != null)
            {
                channel.Dispose();
            }

            if (connection != null)
            {
                connection.Dispose();
            }
        }

        public void Dispose()
        {
            // Because DisposeAsync runs synchronously, disposal is complete when this returns.
            DisposeAsync();
        }
    }
}
