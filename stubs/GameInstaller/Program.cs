// Stand-in for a game's setup program: registers the game at the install location its arguments give.
using System;

namespace GameInstaller
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            throw new NotImplementedException();
        }
    }
}
