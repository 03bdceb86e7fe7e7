/*
 * Response wrapping a single PhotonGameRoom on top of BaseResponse.
 */
namespace Common.Dto.Matchmaker;

public class HostingProviderResponse : BaseResponse
{
    public PhotonGameRoom PhotonGameRoom { get; set; }
}
