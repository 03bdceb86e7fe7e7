/*
 * Response to a race token conversion, carrying only the resulting inventory changes.
 */
namespace Common.Dto;

public class ConvertRaceTokensResponse : BaseResponse
{
    public InventoryChanges InventoryChanges { get; set; }
}
