/*
 * Row of eleven string columns with CSV export for a whole sequence of such rows. ConvertToCsv
 * collects the items into a typed list by casting. An item of another ICSVFile type throws
 * InvalidCastException before anything is written. CsvHelper then writes every row with the
 * invariant culture, the given delimiter and no header record. GetCSVInstance returns a fresh row
 * whose columns are all empty strings, and Clone returns a memberwise copy.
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
    public class GameDataDtoWithElevenParameters : ICSVFile, ICloneable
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

        /// <summary>
        /// An empty sequence yields an empty builder, because no header line is produced.
        /// </summary>
        public StringBuilder ConvertToCsv(IEnumerable<ICSVFile> enumer, string delimeter = ",")
        {
            List<GameDataDtoWithElevenParameters> list = new List<GameDataDtoWithElevenParameters>();
            foreach (ICSVFile item in enumer)
            {
                list.Add((GameDataDtoWithElevenParameters)item);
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
            return new GameDataDtoWithElevenParameters();
        }

        public object Clone()
        {
            // MemberwiseClone copies the eleven string references. Strings cannot be changed in
            // place, so setting a property on the copy leaves the original row as it was.
            return MemberwiseClone();
        }
    }

}
