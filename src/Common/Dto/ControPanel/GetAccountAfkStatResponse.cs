/*
 * Holds a list of AFK session models alongside a separate total count.
 */
using System.Collections.Generic;

namespace Common.Dto.ControPanel;

public class GetAccountAfkStatResponse
{
    public List<PlayerSessionAfkModel> DataToShow { get; set; }
    public int CountOfAllData { get; set; }
}
