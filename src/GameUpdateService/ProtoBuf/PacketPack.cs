/*
 * Pairs a ushort command with a payload stored as object; Factory<T> sets both, so readers must
 * cast Data back.
 */
namespace GameUpdateService.ProtoBuf
{
    internal class PacketPack
    {
        public static PacketPack Factory<T>(ushort _command, T _data)
        {
            return new PacketPack()
            {
                Command = _command,
                Data = _data
            };
        }

        public PacketPack()
        {
        }

        public ushort Command { set; get; }

        public object Data { set; get; }
    }
}
