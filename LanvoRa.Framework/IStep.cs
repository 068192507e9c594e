/*
 * Contract for a unit of work that raises Completed after Execute finishes.
 */
using System;

namespace LanvoRa.Framework
{
    public interface IStep
    {
        void Execute();
        event EventHandler Completed;
  }
}
