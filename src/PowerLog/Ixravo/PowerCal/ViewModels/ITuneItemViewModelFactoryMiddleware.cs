/*
 * Declares the step signature a middleware calls to pass a new view model request onward, and a
 * way to register a middleware for a set of tune item types.
 */
using System;

namespace Ixravo.PowerCal.ViewModels
{
    public delegate void NextMiddlewareDelegate(Factory.NewTuneItemViewModelRequest request);

    public interface ITuneItemViewModelFactoryMiddleware
    {
        void Add(IViewModelMiddleware middleware, Type[] applicableTuneItemTypes);
    }
}
