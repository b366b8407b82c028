namespace DataAcquisition.Interfaces;

using System.Collections.Generic;

public interface IPidLoader
{
	/// <summary>
	/// The <see cref="IDaqActor"/> that owns this <see cref="IPidLoader"/>.
	/// </summary>
    string DaqActorOwner { get; }

	/// <summary>
	/// Indicates if the collection of <see cref="IPid"/>s which this <see cref="IPidLoader"/> owns has
	/// become out of date and requires reloading on its next <see cref="LoadOrSupplementPids"/> call.
	/// </summary>
    bool IsStale { get; }

	/// <summary>
	/// Loads, or supplements, existing <see cref="IPid"/>s. Depending on the nature of the
	/// <see cref="IPidLoader"/> instance, fresh IPids may be loaded, or existing ones may be supplemented.
	/// In the latter case, the existing IPids are <b>always</b> returned by this method.
	/// </summary>
	/// <typeparam name="T">The type of additional details the <see cref="IPidLoader"/> expects.</typeparam>
	/// <param name="loadDetails">Additional details used to load, or supplement, the collection of <see cref="IPid"/>s.</param>
	/// <param name="pids">If provided, this is used to supplement the current set of <see cref="IPid"/>s. Usually null.</param>
	/// <returns>A collection of <see cref="IPid"/>s, either newly loaded or the previous set with supplementation.</returns>
    IEnumerable<IPid> LoadOrSupplementPids<T>(T loadDetails, IEnumerable<IPid>? pids = null);
}
