// Namespaces named by MainWindowViewModel's usings and by nothing else (assemblies of the old multi-assembly build);
// what the view model calls from them stands elsewhere.
namespace Devices.Common.Models
{
}

namespace NorveLor.PowerLog.Common
{
}

namespace PowerCal.UI.Controls.ViewModels
{
}

namespace PowerCal.UI.Controls.Events
{
}
