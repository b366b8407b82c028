/*
 * Actor that rewrites PID changesets and arrays of cached samples.
 */
namespace DataAcquisition.Interfaces;

public interface IDaqTransformer : IDaqActor, IDaqInjectableComponent
{
    PidChangeset TransformPids(PidChangeset changeset);

    CachedSample[] TransformSamples(CachedSample[] samples);
}
