/*
 * Lets a view model expose, read-only, the Type named by TypeForView.
 */
using System;

namespace Melbetra.Interfaces
{
    public interface IParametrizedViewModel
    {
        Type TypeForView { get; }
    }
}
