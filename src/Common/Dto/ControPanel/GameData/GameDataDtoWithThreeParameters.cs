/*
 * Stores a three-column string row and converts lists of these rows into delimited text without a
 * header. ConvertToCsv relies on CsvHelper writing properties in declaration order. GetCSVInstance
 * and Clone return an empty instance and a shallow copy.
 */
namespace Common.Dto.ControPanel.GameData;

using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

using CsvHelper;
using CsvHelper.Configuration;

public class GameDataDtoWithThreeParameters : ICSVFile, ICloneable
{
    public string Param1 { get; set; } = "";
    public string Param2 { get; set; } = "";
    public string Param3 { get; set; } = "";

    /// <summary>
    /// Example: with delimeter ";" and one record holding "a", "b" and "c", the result is the line
    /// a;b;c followed by a line break. An empty enumer returns an empty builder.
    /// </summary>
    public StringBuilder ConvertToCsv(IEnumerable<ICSVFile> enumer, string delimeter = ",")
    {
        var recordsList = new List<GameDataDtoWithThreeParameters>();
        foreach (var singleObject in enumer)
        {
            var convertedObject = (GameDataDtoWithThreeParameters)singleObject;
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
        return new GameDataDtoWithThreeParameters();
    }

    public object Clone()
    {
        return MemberwiseClone();
    }
}
