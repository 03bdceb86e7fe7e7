/*
 * Holds ten string parameters per row and writes a sequence of such rows as delimited lines
 * without a header. Items are cast to this class, gathered into a list, and written by CsvHelper
 * into a StringWriter that wraps the returned StringBuilder. GetCSVInstance gives an empty object
 * for calling ConvertToCsv, and Clone gives a shallow copy.
 */
namespace Common.Dto.ControPanel.GameData;

using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

using CsvHelper;
using CsvHelper.Configuration;

public class GameDataDtoWithTenParameters : ICSVFile, ICloneable
{
    public string Param1 { get; set; } = "";
    public string Param2 { get; set; } = "";
    public string Param3 { get; set; } = "";
    public string Param4 { get; set; } = "";
    public string Param5 { get; set; } = "";
    public string Param6 { get; set; } = "";
    public string Param7 { get; set; } = "";
    public string Param8 { get; set; } = "";
    public string Param9 { get; set; } = "";
    public string Param10 { get; set; } = "";

    public StringBuilder ConvertToCsv(IEnumerable<ICSVFile> enumer, string delimeter = ",")
    {
        var recordsList = new List<GameDataDtoWithTenParameters>();
        foreach (var singleObject in enumer)
        {
            var convertedObject = (GameDataDtoWithTenParameters)singleObject;
            recordsList.Add(convertedObject);
        }

        var builder = new StringBuilder();
        using (var writer = new StringWriter(builder))
        {
            var config = new CsvConfiguration(CultureInfo.InvariantCulture) { HasHeaderRecord = false, Delimiter = delimeter };
            // The CsvWriter must be disposed, which flushes it, before the builder is read.
            // Returning the builder only after both using blocks end ensures all ten-field lines
            // are present.
            using (var csv = new CsvWriter(writer, config))
            {
                csv.WriteRecords(recordsList);
            }
        }

        return builder;
    }

    public ICSVFile GetCSVInstance()
    {
        return new GameDataDtoWithTenParameters();
    }

    public object Clone()
    {
        return MemberwiseClone();
    }
}
