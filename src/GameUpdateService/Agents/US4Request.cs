/*
 * Queued update-server request; the request loop sets Completed, and Guid groups one GetGameAsync
 * call's batch.
 */
using GameUpdateService.ProtoBuf;
using System;

namespace GameUpdateService.Agents
{
    internal class US4Request
    {
        public WelvelioLuacherToUpdateServerCommands Command { get; set; }
        public string GameId { get; set; }
        public bool Completed { get; set; }
        public Guid Guid { get; set; }
    }
}
