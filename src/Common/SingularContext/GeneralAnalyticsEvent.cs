/*
 * Adds no members; the analytics event row takes all its columns from BaseUnityAnalyticsEvent.
 */
namespace Common.SingularContext
{
    using Common.Data.Entities.SingularContext;
    using System.ComponentModel.DataAnnotations;

    public class GeneralAnalyticsEvent : BaseUnityAnalyticsEvent
    {

    }
}
