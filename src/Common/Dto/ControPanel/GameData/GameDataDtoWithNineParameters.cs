/*
 * Represents a row of nine string fields. When a list of them is passed to ConvertToCsv, each is
 * written as one delimited line, Param1 through Param9 in declaration order. The method builds a
 * typed list, hands it to CsvHelper with the invariant culture and no header row, and returns the
 * filled StringBuilder. GetCSVInstance supplies an empty instance to call it on.
 */
namespace Common.Dto.ControPanel.GameData;

using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

using CsvHelper;
using CsvHelper.Configuration;

public class GameDataDtoWithNineParameters : ICSVFile, ICloneable
{
    /// <summary>
    /// All nine properties start as empty strings, so a value never set is written as an empty
    /// field between delimiters rather than dropped, and each line keeps nine columns.
    /// </summary>
    public string Param1 { get; set; } = "";
    public string Param2 { get; set; } = "";
    public string Param3 { get; set; } = "";
    public string Param4 { get; set; } = "";
    public string Param5 { get; set; } = "";
    public string Param6 { get; set; } = "";
    public string Param7 { get; set; } = "";
    public string Param8 { get; set; } = "";
    public string Param9 { get; set; } = "";

    public StringBuilder ConvertToCsv(IEnumerable<ICSVFile> enumer, string delimeter = ",")
    {
        var recordsList = new List<GameDataDtoWithNineParameters>();
        foreach (var singleObject in enumer)
        {
            var convertedObject = (GameDataDtoWithNineParameters)singleObject;
            recordsList.Add(convertedObject);
        }

        var builder = new StringBuilder();
        using (var writer = new StringWriter(builder))
        {
            var config = new CsvConfiguration(CultureInfo.InvariantCulture) { HasHeaderRecord = false, Delimiter = delimeter };
            using (var csv = new CsvWriter(writer, config))
            {
                csv.WriteRecords(recordsList);
            }
        }

        return builder;
    }

    public ICSVFile GetCSVInstance()
    {
        return new GameDataDtoWithNineParameters();
    }

    public object Clone()
    {
        return MemberwiseClone();
    }
}
