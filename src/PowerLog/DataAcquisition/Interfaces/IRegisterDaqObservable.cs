/*
 * Internal hook letting an observable be registered with the implementer.
 */
namespace DataAcquisition.Interfaces;

internal interface IRegisterDaqObservable
{
	void RegisterDaqObservable(IDaqObservable daqObservable);
}
