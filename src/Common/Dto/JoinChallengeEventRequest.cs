/*
 * Request naming, by id, the challenge event to join.
 */
namespace Common.Dto;

public class JoinChallengeEventRequest
{
    public string EventId { get; set; }
}
