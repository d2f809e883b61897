using System;

namespace Launcher
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            throw new NotImplementedException();
        }
    }
}
