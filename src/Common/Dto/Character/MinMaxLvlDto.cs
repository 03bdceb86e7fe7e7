/*
 * Level range pair; the explicit empty constructor allows parameterless creation.
 */
namespace Common.Dto.Character
{
    public class MinMaxLvlDto
    {
        public int MinLvl { get; set; }
        
        public int MaxLvl { get; set; }
        
        public MinMaxLvlDto(){}
    }
}
