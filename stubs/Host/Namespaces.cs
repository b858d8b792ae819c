// Stand-in for the rest of the host's SDK: namespaces that the plug-ins import and use nothing
// of. A namespace reaches another assembly only through a type, hence one empty type in each.
namespace Finkit.ManicTime.Client.Main.Extensions { internal static class Namespace { } }
namespace Finkit.ManicTime.Client.Main.Views.DayView.Timeline { internal static class Namespace { } }
namespace Finkit.ManicTime.Shared.Extensions { internal static class Namespace { } }
namespace Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager { internal static class Namespace { } }
namespace Finkit.ManicTime.Client.Main.Add_Timeline { internal static class Namespace { } }
namespace Finkit.ManicTime.Client.Main.ContextualHelp { internal static class Namespace { } }
namespace Finkit.ManicTime.Client.Main.Properties { internal static class Namespace { } }
namespace Finkit.ManicTime.Common.Log { internal static class Namespace { } }
namespace Finkit.ManicTime.Common.Messages.ErrorLog { internal static class Namespace { } }
namespace Finkit.ManicTime.Client.Common { internal static class Namespace { } }
namespace Finkit.ManicTime.Common.Symbols { internal static class Namespace { } }
