namespace Gaffeine.Data.Models.NPData
{
    /// <summary>
    /// The game server of the service region, as the update server gives it.
    /// </summary>
    public class GameServerInfo
    {
        public string Name { get; private set; }

        public string Ip { get; private set; }

        public string Port { get; private set; }

        public void SetGameServerInfo(string name, string ip, string port)
        {
            Name = name;
            Ip = ip;
            Port = port;
        }
    }
}
