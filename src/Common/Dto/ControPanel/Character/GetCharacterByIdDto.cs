/*
 * Control panel view of one character that combines its NFT data, level range, talent cap, two
 * affinity strings and dynamic NFT data.
 */
using VerkoSdk.ApiModels;
using VerkoSdk.ApiModels.Character;

namespace Common.Dto.ControPanel.Character
{
    public class GetCharacterByIdDto
    {
        public CharacterFromNftDataDto NftData { get; set; }
        
        public int MinLevel { get; set; }
        
        public int MaxLevel { get; set; }
        
        public int MaxTalent { get; set; }
        
        public string Affinity1 { get; set; }

        public string Affinity2 { get; set; }

        public NftDynamicData DynamicData { get; set; }
    }
}
