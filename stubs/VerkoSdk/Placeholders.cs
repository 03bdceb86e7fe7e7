// Stands in for the VerkoSdk SDK, which no package registry serves. Written from the callers in
// this repository, not from the vendor's code.

// The callers import these namespaces but use nothing from them. Each holds one internal type so
// that the namespace exists and the using directives compile.

namespace VerkoSdk.ApiModels.Core { internal static class Placeholder { } }
namespace VerkoSdk.ApiModels.GameEconomy.FiatPurchaseRequest { internal static class Placeholder { } }
namespace VerkoSdk.ApiModels.GameEconomy.FiatTransaction { internal static class Placeholder { } }
namespace VerkoSdk.ApiModels.Item { internal static class Placeholder { } }
namespace VerkoSdk.ApiModels.Shop { internal static class Placeholder { } }
namespace VerkoSdk.CharacterModels { internal static class Placeholder { } }
namespace VerkoSdk.CharacterModels.Nfts { internal static class Placeholder { } }
namespace VerkoSdk.ItemModels { internal static class Placeholder { } }
namespace VerkoSdk.Game.Data.Entities.GameEntities { internal static class Placeholder { } }
namespace VerkoSdk.LibraryModel { internal static class Placeholder { } }
namespace VerkoSdk.Interfaces.ClassicSdk { internal static class Placeholder { } }
