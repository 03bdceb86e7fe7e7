/*
 * Models a row of seven string values and converts a list of such rows into delimited text with no
 * header line. ConvertToCsv casts, collects and hands the items to CsvHelper, while GetCSVInstance
 * and Clone produce a new empty object and a shallow copy respectively.
 */
namespace Common.Dto.ControPanel.GameData;

using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

using CsvHelper;
using CsvHelper.Configuration;

public class GameDataDtoWithSevenParameters : ICSVFile, ICloneable
{
    public string Param1 { get; set; } = "";
    public string Param2 { get; set; } = "";
    public string Param3 { get; set; } = "";
    public string Param4 { get; set; } = "";
    public string Param5 { get; set; } = "";
    public string Param6 { get; set; } = "";
    public string Param7 { get; set; } = "";

    public StringBuilder ConvertToCsv(IEnumerable<ICSVFile> enumer, string delimeter = ",")
    {
        var recordsList = new List<GameDataDtoWithSevenParameters>();
        foreach (var singleObject in enumer)
        {
            // The cast requires every element to be this class or a subclass; mixing in other
            // ICSVFile types throws InvalidCastException partway through the loop.
            var convertedObject = (GameDataDtoWithSevenParameters)singleObject;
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
        return new GameDataDtoWithSevenParameters();
    }

    public object Clone()
    {
        // MemberwiseClone copies the seven string references. Strings are immutable, so later
        // setting a property on the copy leaves the original unchanged.
        return MemberwiseClone();
    }
}
