/*
 * One link in the view model request chain. Invoke receives the request and the next step, which
 * it can call to pass the request on.
 */
namespace Ixravo.PowerCal.ViewModels
{
    public interface IViewModelMiddleware
    {
        void Invoke(NextMiddlewareDelegate next, Factory.NewTuneItemViewModelRequest request);
    }
}
