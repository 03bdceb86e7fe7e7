/*
 * Second context type over the GameContext model, configured through its own typed options.
 */
using WelsaLor.Data.Entities;
using Microsoft.EntityFrameworkCore;

namespace WelsaLor.Data
{
    public class GameContextReadOnly : GameContext
    {
        public GameContextReadOnly(DbContextOptions<GameContextReadOnly> options)
            : base(options)
        {
        }
    }
}
