using System;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TorneNex.SymeLix.Tests
{
    /// <summary>
    /// The programs run in their output folder, which holds the content of ApplicationRoot; the
    /// tests do the same.
    /// </summary>
    public abstract class ApplicationRoot
    {
        protected ApplicationRoot()
        {
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
        }

        protected static string RootPath(params string[] theParts)
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Path.Combine(theParts));
        }
    }
}
