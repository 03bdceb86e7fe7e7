/*
 * Response to joining a challenge event, returning the player's event record.
 */
namespace Common.Dto;

public class JoinChallengeEventResponse : BaseResponse
{
    public ChallengeEventCloudData ChallengeEvent { get; set; }
}
