/*
 * Builds one set of reward values from four named sheets: per-event amounts from the first, a
 * single 1v1 amount, and ordered FFA and TDM lists. Each is read at the column offset that its
 * sheet's layout uses.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Common.GoogleSheet;

public class RewardData
{
    public int kill;
    public int matchFinish;
    public int firstBlood;
    public int assist;
    public int oneVOne;
    public List<int> ffa = new();
    public List<int> tdm = new();

    public RewardData(string sheet1, string sheet1V1, string sheetFFA, string sheetTDM)
    {
        firstBlood = GoogleSheetReader.GetSheet(sheet1).FindIntValueOnColumn("first blood", 1);
        matchFinish = GoogleSheetReader.GetSheet(sheet1).FindIntValueOnColumn("match finish", 1);
        kill = GoogleSheetReader.GetSheet(sheet1).FindIntValueOnColumn("kill", 1);
        assist = GoogleSheetReader.GetSheet(sheet1).FindIntValueOnColumn("assist", 1);
        oneVOne = GoogleSheetReader.GetSheet(sheet1V1).FindIntValueOnColumn("1v1", 4);
        // The lists keep sheet row order, and an unknown sheet name or missing label makes the
        // constructor throw.
        ffa = GoogleSheetReader.GetSheet(sheetFFA).FindAllIntValues("FFA", 4);
        tdm = GoogleSheetReader.GetSheet(sheetTDM).FindAllIntValues("TDM", 5);
    }
}
