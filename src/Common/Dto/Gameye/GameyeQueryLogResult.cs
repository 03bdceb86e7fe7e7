/*
 * Log lines from a Gameye query, keyed by string. The Line dictionary starts empty rather than
 * null.
 */
using System;
using System.Collections.Generic;

namespace Common.Dto.Gameye
{
    [Serializable]
    public class GameyeQueryLogResult
    {
        public Dictionary<string,GameyeQueryLogLineValue> Line { get; set; } = new ();
    }

    [Serializable]
    public class GameyeQueryLogLineValue
    {
        public int LineKey { get; set; }
        public string Payload { get; set; }
    }
}
