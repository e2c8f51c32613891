// Stand-in for namespaces that the mod imports and calls nothing from. A namespace reaches another
// assembly only through a type, so each holds an empty internal one.
namespace Gungeon { internal static class Namespace { } }
namespace Brave.BulletScript { internal static class Namespace { } }
namespace dungeonplaceablevfx { internal static class Namespace { } }
namespace MultiplayerBasicExample { internal static class Namespace { } }
namespace HutongGames.PlayMaker.Actions { internal static class Namespace { } }
namespace HunterCustomGungeonAPI { internal static class Namespace { } }
