namespace Common.Dto.ControPanel.GameData;

using System.Collections.Generic;
using System.Text;

/// <summary>
/// A game-data record that can be written out as headerless CSV.
/// </summary>
public interface ICSVFile
{
    StringBuilder ConvertToCsv(IEnumerable<ICSVFile> enumer, string delimeter = ",");

    ICSVFile GetCSVInstance();
}
