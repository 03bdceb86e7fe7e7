/*
 * Has no members, so "env" serializes as an empty object.
 */
namespace Common.Orchestration.Models
{
    [System.Serializable]
    public class StartSessionRequesBodyEnv
    {
    }
}
