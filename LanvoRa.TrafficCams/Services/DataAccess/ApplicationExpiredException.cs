/*
 * A parameterless exception that signals expiry and carries no message or data.
 */
using System;

namespace LanvoRa.TrafficCams.Services.DataAccess
{
    public sealed class ApplicationExpiredException : Exception
    {
        public ApplicationExpiredException()
            : base()
        {
        }
    }
}
