using Gaffeine.Data.Models.Games;

namespace Gaffeine.Data
{
    /// <summary>
    /// An updater working on one game.
    /// </summary>
    public interface IGameUpdater
    {
        Game Game { get; }
    }
}
