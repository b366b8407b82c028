/*
 * Resolves the PID loader locator from the DI container and looks up the loader by the actor's
 * name.
 */
namespace DataAcquisition
{
    using global::Common;
    using DataAcquisition.Interfaces;

    public static class DaqActorExt
    {
        public static IPidLoader PidLoader(this IDaqActor actor)
        {
            return DILocator.Instance.One<IPidLoaderLocator>().Locate(actor.Name);
        }
    }
}
