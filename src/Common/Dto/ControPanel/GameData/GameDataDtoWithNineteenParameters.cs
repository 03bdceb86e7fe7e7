/*
 * Carries nineteen string columns per row and serialises a sequence of these rows into headerless
 * delimited text. ConvertToCsv casts each item to this class, collects them, and lets CsvHelper
 * write one line per item, with columns in property declaration order. The result stays in memory
 * as a StringBuilder for the caller. A blank instance from GetCSVInstance is enough to invoke it.
 */
namespace Common.Dto.ControPanel.GameData;

using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

using CsvHelper;
using CsvHelper.Configuration;

public class GameDataDtoWithNineteenParameters : ICSVFile, ICloneable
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

    public StringBuilder ConvertToCsv(IEnumerable<ICSVFile> enumer, string delimeter = ",")
    {
        var recordsList = new List<GameDataDtoWithNineteenParameters>();
        foreach (var singleObject in enumer)
        {
            var convertedObject = (GameDataDtoWithNineteenParameters)singleObject;
            recordsList.Add(convertedObject);
        }

        var builder = new StringBuilder();
        using (var writer = new StringWriter(builder))
        {
            // Because HasHeaderRecord is false, the output starts directly with data, and an empty
            // input sequence yields an empty builder. CsvHelper quotes a field that contains the
            // chosen delimiter, a quote character or a line break.
            var config = new CsvConfiguration(CultureInfo.InvariantCulture) { HasHeaderRecord = false, Delimiter = delimeter };
            // Leaving this using block disposes the CsvWriter, which flushes its buffered rows
            // into the builder; the builder is returned only after both writers are closed.
            using (var csv = new CsvWriter(writer, config))
            {
                csv.WriteRecords(recordsList);
            }
        }

        return builder;
    }

    public ICSVFile GetCSVInstance()
    {
        return new GameDataDtoWithNineteenParameters();
    }

    public object Clone()
    {
        return MemberwiseClone();
    }
}
