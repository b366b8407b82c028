// Common.Container: named by the Lorsatix serial manager's usings; the DI container itself is Common.DILocator.
namespace Common.Container
{
}
