// Stands in for the VerkoSdk SDK, which no package registry serves. Written from the callers in
// this repository, not from the vendor's code.

namespace VerkoSdk;

/// <summary>
/// State of a lending offer, stored as an int in CharacterLending.State. The numbers follow the
/// order in which the callers list the states; the code does not show the stored values.
/// </summary>
public enum EnumLendingOfferState
{
    Lended = 0,
    ClaimedAndLended = 1,
    Finished = 2,
    Canceled = 3,
    LendClaimed = 4,
    Breached = 5,
    BreachedLimbo = 6,
    BreachClaimed = 7,
    ClaimedBackBreach = 8,
    ClaimedBack = 9,
    CancelClaimed = 10
}
