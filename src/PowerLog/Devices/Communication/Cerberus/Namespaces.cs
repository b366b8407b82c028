// Namespaces that files name in their usings and of which nothing is used: Devices.Common.Transport.Enums and
// .Settings (CerberusProtocolStarter), Devices.Communication.Cerberus.Dtos (004's CerberusDaqProvider).
namespace Devices.Common.Transport.Enums
{
}

namespace Devices.Common.Transport.Settings
{
}

namespace Devices.Communication.Cerberus.Dtos
{
}
