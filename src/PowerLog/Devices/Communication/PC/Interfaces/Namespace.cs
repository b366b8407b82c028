// Devices.Communication.PC.Interfaces: named by the Lorsatix command's usings; the PC devices' interfaces
// (ISerialObserver) stand beside their classes.
namespace Devices.Communication.PC.Interfaces
{
}
