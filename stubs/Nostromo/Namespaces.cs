// Stand-in for the Nostromo MVVM framework (assembly Nostromo): namespaces that the app imports but
// takes nothing from.
namespace Nostromo.Attributes { internal static class NamespaceMarker { } }
namespace Nostromo.Exceptions { internal static class NamespaceMarker { } }
namespace Nostromo.Extensions { internal static class NamespaceMarker { } }
namespace Nostromo.Factories { internal static class NamespaceMarker { } }
namespace Nostromo.Helpers { internal static class NamespaceMarker { } }
namespace Nostromo.Helpers.ViewHelpers { internal static class NamespaceMarker { } }
namespace Nostromo.Messages { internal static class NamespaceMarker { } }
namespace Nostromo.ReactiveUI { internal static class NamespaceMarker { } }
namespace Nostromo.Services { internal static class NamespaceMarker { } }
namespace Nostromo.ViewModels { internal static class NamespaceMarker { } }
namespace Nostromo.Views { internal static class NamespaceMarker { } }
