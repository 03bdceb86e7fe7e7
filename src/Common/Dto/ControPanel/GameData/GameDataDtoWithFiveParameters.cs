/*
 * Five-column string row that can turn a sequence of rows into delimited text. ConvertToCsv casts
 * each incoming ICSVFile to this class, and any other type throws InvalidCastException. It writes
 * the rows through CsvHelper with the invariant culture, no header and the chosen delimiter, then
 * returns the filled StringBuilder. GetCSVInstance creates an empty row, and Clone a shallow copy.
 */
using CsvHelper;
using CsvHelper.Configuration;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;


namespace Common.Dto.ControPanel.GameData
{
    public class GameDataDtoWithFiveParameters : ICSVFile, ICloneable
    {
        public string Param1 { get; set; } = "";

        public string Param2 { get; set; } = "";

        public string Param3 { get; set; } = "";

        public string Param4 { get; set; } = "";

        public string Param5 { get; set; } = "";

        /// <summary>
        /// The delimiter defaults to a comma. Passing ";" only changes the separator between
        /// fields, not the line breaks between rows.
        /// </summary>
        public StringBuilder ConvertToCsv(IEnumerable<ICSVFile> enumer, string delimeter = ",")
        {
            List<GameDataDtoWithFiveParameters> list = new List<GameDataDtoWithFiveParameters>();
            foreach (ICSVFile item in enumer)
            {
                list.Add((GameDataDtoWithFiveParameters)item);
            }
            StringBuilder stringBuilder = new StringBuilder();
            using (StringWriter textWriter = new StringWriter(stringBuilder))
            {

                using (CsvWriter csvWriter = new CsvWriter(textWriter, new CsvConfiguration(CultureInfo.InvariantCulture)
                {
                    HasHeaderRecord = false,
                    Delimiter = delimeter
                }))
                {
                    csvWriter.WriteRecords(list);
                }
                return stringBuilder;
            }
        }

        public ICSVFile GetCSVInstance()
        {
            return new GameDataDtoWithFiveParameters();
        }

        public object Clone()
        {
            return MemberwiseClone();
        }
    }

}
