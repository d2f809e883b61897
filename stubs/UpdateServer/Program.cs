// Stand-in for the update server: the info protocol on TCP port 27500 and the patch repository over HTTP.
using System;

namespace UpdateServer
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            throw new NotImplementedException();
        }
    }
}
