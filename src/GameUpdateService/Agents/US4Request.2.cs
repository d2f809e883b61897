using System;
using System.Net.Sockets;
using GameUpdateService.ProtoBuf;
using NCLog;
using ProtoBuf;

namespace GameUpdateService.Agents
{
    /// <summary>
    /// One command sent to the update server for one game, tagged with a Guid so its completion can
    /// be matched.
    /// </summary>
    internal class US4Request
    {
        public WelvelioLuacherToUpdateServerCommands Command { get; set; }

        public string GameId { get; set; }

        public bool Completed { get; set; }

        public Guid Guid { get; set; }
    }
}
