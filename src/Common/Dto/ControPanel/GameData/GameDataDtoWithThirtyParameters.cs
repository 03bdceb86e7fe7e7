/*
 * Represents a wide row of thirty string columns and serialises lists of these rows into delimited
 * text with no header record. ConvertToCsv casts each ICSVFile to this class, and any other type
 * throws. It passes the typed list to CsvHelper, which writes one line per item with columns in
 * declaration order, Param1 to Param30. GetCSVInstance gives a blank instance to call it on, and
 * Clone makes a shallow copy.
 */
namespace Common.Dto.ControPanel.GameData;

using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

using CsvHelper;
using CsvHelper.Configuration;

public class GameDataDtoWithThirtyParameters : ICSVFile, ICloneable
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
    public string Param11 { get; set; } = "";
    public string Param12 { get; set; } = "";
    public string Param13 { get; set; } = "";
    public string Param14 { get; set; } = "";
    public string Param15 { get; set; } = "";
    public string Param16 { get; set; } = "";
    public string Param17 { get; set; } = "";
    public string Param18 { get; set; } = "";
    public string Param19 { get; set; } = "";
    public string Param20 { get; set; } = "";
    public string Param21 { get; set; } = "";
    public string Param22 { get; set; } = "";
    public string Param23 { get; set; } = "";
    public string Param24 { get; set; } = "";
    public string Param25 { get; set; } = "";
    public string Param26 { get; set; } = "";
    public string Param27 { get; set; } = "";
    public string Param28 { get; set; } = "";
    public string Param29 { get; set; } = "";
    public string Param30 { get; set; } = "";

    public StringBuilder ConvertToCsv(IEnumerable<ICSVFile> enumer, string delimeter = ",")
    {
        var recordsList = new List<GameDataDtoWithThirtyParameters>();
        foreach (var singleObject in enumer)
        {
            var convertedObject = (GameDataDtoWithThirtyParameters)singleObject;
            recordsList.Add(convertedObject);
        }

        var builder = new StringBuilder();
        using (var writer = new StringWriter(builder))
        {
            var config = new CsvConfiguration(CultureInfo.InvariantCulture) { HasHeaderRecord = false, Delimiter = delimeter };
            using (var csv = new CsvWriter(writer, config))
            {
                // Example: two records, each with only Param1 set, and delimiter "|" produce two
                // lines of thirty fields each, with 29 separators per line; the empty-string
                // defaults fill the remaining fields.
                csv.WriteRecords(recordsList);
            }
        }

        return builder;
    }

    public ICSVFile GetCSVInstance()
    {
        // The new instance has all thirty properties as empty strings and shares no state with the
        // current object.
        return new GameDataDtoWithThirtyParameters();
    }

    public object Clone()
    {
        return MemberwiseClone();
    }
}
