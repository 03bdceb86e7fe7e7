/*
 * Has no members; the request body keeps labels in a dictionary.
 */
namespace Common.Orchestration.Models
{
    [System.Serializable]
    public class StartSessionRequesBodyLabels
    {
    }
}
