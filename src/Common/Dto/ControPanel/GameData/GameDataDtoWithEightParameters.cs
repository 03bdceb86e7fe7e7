/*
 * Row of eight string columns that can also render a sequence of rows as CSV text. ConvertToCsv
 * does not read the instance it is called on. It casts each item of the sequence to this class, so
 * an item of any other ICSVFile type throws InvalidCastException. CsvHelper then writes all rows
 * using the invariant culture, no header line and the given delimiter. GetCSVInstance hands out a
 * new empty row, and Clone makes a shallow copy.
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
    public class GameDataDtoWithEightParameters : ICSVFile, ICloneable
    {
        /// <summary>
        /// Each column defaults to an empty string rather than null.
        /// </summary>
        public string Param1 { get; set; } = "";

        public string Param2 { get; set; } = "";

        public string Param3 { get; set; } = "";

        public string Param4 { get; set; } = "";

        public string Param5 { get; set; } = "";

        public string Param6 { get; set; } = "";

        public string Param7 { get; set; } = "";

        public string Param8 { get; set; } = "";

        public StringBuilder ConvertToCsv(IEnumerable<ICSVFile> enumer, string delimeter = ",")
        {
            List<GameDataDtoWithEightParameters> list = new List<GameDataDtoWithEightParameters>();
            foreach (ICSVFile item in enumer)
            {
                list.Add((GameDataDtoWithEightParameters)item);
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
                // The inner CsvWriter block has already ended here, which flushes its buffered
                // output into stringBuilder before the builder is returned.
                return stringBuilder;
            }
        }

        public ICSVFile GetCSVInstance()
        {
            return new GameDataDtoWithEightParameters();
        }

        public object Clone()
        {
            return MemberwiseClone();
        }
    }

}
