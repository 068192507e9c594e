/*
 * Contract for delivering command and query steps to a backend with completion callbacks.
 */
using System;

namespace LanvoRa.Framework
{
    public interface IBackend
    {
        void Send(CommandStep commandStep, Action reply);
        void Send<TResponse>(QueryStep<TResponse> queryStep, Action<TResponse> reply);
    }
}
