/*
 * Maps an update mode to a new updater instance for it.
 */
using Gaffeine.Data.Models.Update;
using GameUpdateService.Updaters.US4Updater.US4UpdateMode;

namespace GameUpdateService.Updaters.US4Updater
{
    internal class US4UpdaterFactory
    {
        #region Method
        /// <summary>
        /// Each call returns a new instance; Skip and any other mode without its own case get a
        /// direct update, though US4Updater only calls this for modes other than Skip.
        /// </summary>
        public static IUS4Updater Creator(UpdateMode type)
        {
            switch (type)
            {
                case UpdateMode.Level:
                    return new US4LevelUpdate();
                case UpdateMode.Direct:
                    return new US4DirectUpdate();
                case UpdateMode.Sequential:
                    return new US4SequentialUpdate();
                case UpdateMode.Separate:
                    return new US4SeparateUpdate();
                case UpdateMode.FileCheck:
                    return new US4FileCheckUpdate();
                case UpdateMode.LanguageUpdate:
                    return new US4LanguagePackageUpdate();
                default:
                    return new US4DirectUpdate();
            }
        }
        #endregion
    }
}
