/*
 * Catalogue row for a character: text, ImageUrl and Dna string, stats, one required and one
 * optional perk with values, optional AttributesJson, and an IsEnabled flag. Id is the key, so
 * CharacterId is not declared unique here.
 */
using System.ComponentModel.DataAnnotations;

namespace Common.Data.Entities.GameContext
{
    public class CharactersData
    {
        [Key]
        public int Id { get; set; }
        public string CharacterId { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string ImageUrl { get; set; }
        public string Dna { get; set; }
        public bool IsGenesis { get; set; }
        public int Defense { get; set; }
        public int Vitality { get; set; }
        public int Agility { get; set; }
        public string Perk1 { get; set; }
        public int Perk1Value { get; set; }
        public string? Perk2 { get; set; }
        public int? Perk2Value { get; set; }
        public string? AttributesJson { get; set; }
        public bool IsEnabled { get; set; }
    }
}
