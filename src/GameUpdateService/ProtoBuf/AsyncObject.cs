/*
 * Pairs a newly allocated 4096-byte buffer, sized by BUFFER_SIZE, with a StateId that starts
 * empty.
 */
using System.Net.Sockets;

namespace GameUpdateService.ProtoBuf
{
    class AsyncObject
    {
        public AsyncObject()
        {
            Data = new byte[BUFFER_SIZE];
        }

        public const int BUFFER_SIZE = 4096;
        public byte[] Data;
        public string StateId = string.Empty;
    }
}
