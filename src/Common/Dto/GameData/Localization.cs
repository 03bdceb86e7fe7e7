/*
 * One Localization row: a text ID and one string column for each of the language codes EN, FR, IT,
 * GE, ES, BR and RU.
 */
namespace Common.Dto.GameData
{
    public class Localization: IGameData
    {
        public const string TableName = "Localization";
        public string ID { get; set; }
        public string EN { get; set; }
        public string FR { get; set; }
        public string IT { get; set; }
        public string GE { get; set; }
        public string ES { get; set; }
        public string BR { get; set; }
        public string RU { get; set; }
    }
}
