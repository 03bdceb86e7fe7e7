/*
 * Stores one named asset as a string payload, keyed by a string.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace WelsaLor.Data.Entities
{
    public class GameAssets
    {
        [Key]
        public string Key { get; set; }
        public string Data { get; set; }
    }
}
