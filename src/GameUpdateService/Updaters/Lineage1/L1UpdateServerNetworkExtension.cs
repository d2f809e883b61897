/*
 * Maps an L1UpdateServerNetwork value to the ServerType member with the same name, and throws
 * NotSupportedException when that name does not parse.
 */
using System;
using Gaffeine.Data.Enums;
using PRIRAVIO.Lineage1;

namespace GameUpdateService.Updaters.Lineage1
{
    public static class L1UpdateServerNetworkExtension
    {
        public static ServerType GetServerType(this L1UpdateServerNetwork network)
        {
            var name = network.ToString();

            if (!Enum.TryParse(name, out ServerType result))
            {
                throw new NotSupportedException(name + "는 리니지1 서버 타입에 없는 값입니다.");
            }

            return result;
        }
    }
}
