// Stand-in for libraries the game only names in a `using` line (nothing from them is used): their
// namespaces, empty.
namespace Sirenix.Serialization { internal static class Placeholder { } }
namespace NaughtyAttributes { internal static class Placeholder { } }
namespace EnhancedEditor { internal static class Placeholder { } }
namespace Cinemachine { internal static class Placeholder { } }
namespace Pathfinding { internal static class Placeholder { } }
namespace QFSW.QC { internal static class Placeholder { } }
namespace Doozy.Engine.UI { internal static class Placeholder { } }
namespace KinematicCharacterController { internal static class Placeholder { } }
namespace Shapes2D { internal static class Placeholder { } }
namespace SWS { internal static class Placeholder { } }
namespace URuntimeGizmos { internal static class Placeholder { } }
namespace GoogleSheetsForUnity { internal static class Placeholder { } }
namespace NavMeshComponents { internal static class Placeholder { } }
