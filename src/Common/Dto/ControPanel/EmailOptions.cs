/*
 * Carries email parameters: an optional recipient list, a sender, subject and text, an optional
 * body, and placeholder key/value pairs.
 */
#nullable enable

using System.Collections.Generic;

namespace Common.Dto.ControPanel;

public class EmailOptions
{
    public List<string>? ToEmails { get; set; }
    public string From { get; set; }
    public string Subject { get; set; }
    public string Text { get; set; }
    public string? Body { get; set; }
    public List<KeyValuePair<string, string>> PlaceHolders { get; set; }
}
