// Devices.Common.Transport.Enums and .Settings: named by CerberusProtocolStarter's usings; nothing of them is used.
namespace Devices.Common.Transport.Enums
{
}

namespace Devices.Common.Transport.Settings
{
}
