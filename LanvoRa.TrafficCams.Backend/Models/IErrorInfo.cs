/*
 * Shared by the result types so any of them can hold an Exception in Error.
 */
using System;

namespace LanvoRa.TrafficCams.Backend.Models
{
    public interface IErrorInfo
    {
        Exception Error { get; set; }
    }
}
