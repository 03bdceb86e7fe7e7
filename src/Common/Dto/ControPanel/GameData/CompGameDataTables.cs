/*
 * Immutable record that pairs a key and an EnumCrudState with an old and a new string. The
 * constructor is the only place the four getter-only properties get their values.
 */
namespace Common.Dto.ControPanel.GameData
{
    public class CompGameDataTables
    {
        public CompGameDataTables(string Key, EnumCrudState State, string Old, string New)
        {
            this.Key = Key;
            this.State = State;
            this.Old = Old;
            this.New = New;
        }

        public string Key { get; }

        public EnumCrudState State { get; }
        public string Old { get; }
        public string New { get; }
    }
}
