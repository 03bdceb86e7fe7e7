/*
 * A count paired with the date it belongs to.
 */
using System;

namespace Common.Dto.ControPanel
{
    public class PlayerSessionAfkModel
    {
        public int Count { get; set; }
        public DateTime Date { get; set; }
    }
}
