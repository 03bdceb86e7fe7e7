/*
 * Response carrying game-data tables as a list of name and string value pairs, on top of
 * BaseResponse.
 */
using System.Collections.Generic;

namespace Common.Dto.GameData;

public class GameDatasResponse : BaseResponse
{
    public List<TableClass> Tables { get; set; }

    public class TableClass
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }
}
