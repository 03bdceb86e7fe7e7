// Stand-in for the TELSALIA common utilities library, which no package registry serves:
// provides only the [SkipProperty] marker attribute. Written from this repository's callers.

namespace TELSALIA.Common.Utils.Attributes;

/// <summary>Marks a property to be skipped. Carries no data; nothing in this library reads it.</summary>
[AttributeUsage(AttributeTargets.Property)]
public sealed class SkipPropertyAttribute : Attribute
{
}
