/*
 * Wraps a single string value so that lists of such values can be written by CsvHelper as
 * headerless text, one value per line, with a caller-chosen delimiter. GetCSVInstance returns an
 * empty instance for invoking ConvertToCsv.
 */
namespace Common.Dto.ControPanel.GameData;

using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

using CsvHelper;
using CsvHelper.Configuration;

public class GameDataDtoWithOneParameter : ICSVFile, ICloneable
{
    public string Param1 { get; set; } = "";

    public StringBuilder ConvertToCsv(IEnumerable<ICSVFile> enumer, string delimeter = ",")
    {
        var recordsList = new List<GameDataDtoWithOneParameter>();
        foreach (var singleObject in enumer)
        {
            var convertedObject = (GameDataDtoWithOneParameter)singleObject;
            recordsList.Add(convertedObject);
        }

        var builder = new StringBuilder();
        using (var writer = new StringWriter(builder))
        {
            var config = new CsvConfiguration(CultureInfo.InvariantCulture) { HasHeaderRecord = false, Delimiter = delimeter };
            using (var csv = new CsvWriter(writer, config))
            {
                // With a single property, each record becomes a single field per line. For
                // example, Param1 "x" gives the line x. The delimiter matters only for quoting:
                // with the default comma, the value a,b is written wrapped in double quotes.
                csv.WriteRecords(recordsList);
            }
        }

        return builder;
    }

    public ICSVFile GetCSVInstance()
    {
        return new GameDataDtoWithOneParameter();
    }

    public object Clone()
    {
        return MemberwiseClone();
    }
}
