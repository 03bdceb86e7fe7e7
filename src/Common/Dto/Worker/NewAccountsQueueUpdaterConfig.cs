/*
 * Worker config naming the guest template account for the new-accounts queue updater.
 */
namespace Common.Dto.Worker;

public class NewAccountsQueueUpdaterConfig: IWorkerConfig {
    public string GuestTemplateAccount { get; set; }
}
