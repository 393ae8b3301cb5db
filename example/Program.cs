using System.IO;
using Resto.Front.Api;

namespace LormeDor.Front.PelriRen.Example
{
    /// <summary>
    /// The start: does the host's part and no more. It sets the in-memory front up and asks it to
    /// load the plug-in, which asks the licence stand-in for the plug-in's module.
    /// </summary>
    internal static class Program
    {
        private static void Main()
        {
            var front = new InMemoryFront(Path.Combine(Path.GetTempPath(), "PelriRen"));
            front.LoadPlugin(typeof(PelriRenPlugin));
        }
    }
}
