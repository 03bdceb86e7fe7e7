/*
 * Describes a six-column row of strings and serialises collections of these rows into headerless
 * delimited text through CsvHelper. The instance ConvertToCsv is called on contributes nothing, so
 * GetCSVInstance can provide a throwaway object for it. Clone returns a shallow copy.
 */
namespace Common.Dto.ControPanel.GameData;

using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

using CsvHelper;
using CsvHelper.Configuration;

public class GameDataDtoWithSixParameters : ICSVFile, ICloneable
{
    public string Param1 { get; set; } = "";
    public string Param2 { get; set; } = "";
    public string Param3 { get; set; } = "";
    public string Param4 { get; set; } = "";
    public string Param5 { get; set; } = "";
    public string Param6 { get; set; } = "";

    public StringBuilder ConvertToCsv(IEnumerable<ICSVFile> enumer, string delimeter = ",")
    {
        var recordsList = new List<GameDataDtoWithSixParameters>();
        foreach (var singleObject in enumer)
        {
            var convertedObject = (GameDataDtoWithSixParameters)singleObject;
            recordsList.Add(convertedObject);
        }

        var builder = new StringBuilder();
        using (var writer = new StringWriter(builder))
        {
            // The invariant culture keeps formatting independent of the machine's regional
            // settings. The delimiter is taken from the caller, so passing a tab or semicolon
            // changes only the separator between the six fields, not the field order.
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
        return new GameDataDtoWithSixParameters();
    }

    public object Clone()
    {
        return MemberwiseClone();
    }
}
