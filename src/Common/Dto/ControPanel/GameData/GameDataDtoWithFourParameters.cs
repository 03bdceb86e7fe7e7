/*
 * Holds one row of four text values and turns a batch of such rows into delimited text with no
 * header, using CsvHelper. ConvertToCsv reads nothing from the object it is called on, so a blank
 * instance from GetCSVInstance can write a whole list. Clone gives a shallow copy.
 */
namespace Common.Dto.ControPanel.GameData;

using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

using CsvHelper;
using CsvHelper.Configuration;

public class GameDataDtoWithFourParameters : ICSVFile, ICloneable
{
    public string Param1 { get; set; } = "";
    public string Param2 { get; set; } = "";
    public string Param3 { get; set; } = "";
    public string Param4 { get; set; } = "";

    public StringBuilder ConvertToCsv(IEnumerable<ICSVFile> enumer, string delimeter = ",")
    {
        var recordsList = new List<GameDataDtoWithFourParameters>();
        foreach (var singleObject in enumer)
        {
            // Every element must be this exact class or derive from it; any other ICSVFile makes
            // the cast throw InvalidCastException, and no text is returned.
            var convertedObject = (GameDataDtoWithFourParameters)singleObject;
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
        return new GameDataDtoWithFourParameters();
    }

    public object Clone()
    {
        return MemberwiseClone();
    }
}
