/*
 * Carries a sheet's Data text under a Key.
 */
using System.ComponentModel.DataAnnotations;

namespace Common.Data.Entities;

public class GooglesheetDto
{
    public string Key { get; set; }
    public string Data { get; set; }
}
