/*
 * Has no members, so JSON bound to it keeps no values.
 */
namespace Common.Orchestration.Models
{
    [System.Serializable]
    public class ActiveSessionPort
    {
    }
}
