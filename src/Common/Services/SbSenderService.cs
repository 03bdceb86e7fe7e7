/*
 * Sends string payloads to an Azure Service Bus queue, either singly or buffered and flushed in
 * size-limited batches. The client and sender are built once from configuration over AMQP
 * WebSockets; when the connection string is blank both stay null, so SendMessage and
 * SubmitMessages do nothing while AddMessage keeps buffering.
 */
using Azure.Messaging.ServiceBus;
using Microsoft.Extensions.Configuration;

namespace Common.Services;

public class SbSenderService : IAsyncDisposable, IDisposable
{
    private ServiceBusClient client = null;
    private ServiceBusSender sender = null;
    private List<ServiceBusMessage> messages = new List<ServiceBusMessage>();

    public SbSenderService(IConfiguration config)
    {
        var connectionString = config.GetValue<string>("SbSender_XoxnoCn");
        if (!string.IsNullOrWhiteSpace(connectionString))
        {
            var clientOptions = new ServiceBusClientOptions
            {
                TransportType = ServiceBusTransportType.AmqpWebSockets
            };
            client = new ServiceBusClient(connectionString, clientOptions);
            sender = client.CreateSender(config.GetValue<string>("SbSender_QueueName"));
        }
    }

    public async Task SendMessage(string msg)
    {
        if (sender != null)
        {
            await sender.SendMessageAsync(new ServiceBusMessage(msg));
        }
    }

    public void AddMessage(string msg)
    {
        messages.Add(new ServiceBusMessage(msg));
    }
    public async Task SubmitMessages()
    {
        if (sender != null && messages.Count > 0)
        {
            // Messages are sent in batches that fit the size the sender allows, and each batch is
            // removed from the buffer once it has been sent.
            while (messages.Count > 0)
            {
                using ServiceBusMessageBatch batch = await sender.CreateMessageBatchAsync();
                int added = 0;
                // TryAddMessage returns false once the batch is full, and the loop stops at the
                // first message that does not fit, keeping order: with five buffered messages and
                // room for three, one pass sends three and the next pass sends the other two.
                while (added < messages.Count && batch.TryAddMessage(messages[added]))
                {
                    added++;
                }
                // A message too large even for an empty batch is removed and sent alone, so the
                // outer loop moves on instead of retrying it forever.
                if (added == 0)
                {
                    var single = messages[0];
                    messages.RemoveAt(0);
                    await sender.SendMessageAsync(single);
                    continue;
                }
                await sender.SendMessagesAsync(batch);
                messages.RemoveRange(0, added);
            }
        }
    }

    public async ValueTask DisposeAsync()
    {
        if (sender != null)
        {
            await sender.DisposeAsync();
        }

        if (client != null)
        {
            await client.DisposeAsync();
        }
    }

    public void Dispose()
    {
        DisposeAsync();
    }
}
