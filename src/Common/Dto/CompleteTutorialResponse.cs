/*
 * Response to completing a tutorial, returning a nullable ulong of the same type as
 * AccountData.CompletedTutorials.
 */
namespace Common.Dto;

public class CompleteTutorialResponse : BaseResponse
{
    public ulong? CompletedTutorials { get; set; }
}
