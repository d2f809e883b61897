using System;

namespace Gaffeine.Data
{
    /// <summary>
    /// An updater's side event; Params holds an object[] whose shape depends on What.
    /// </summary>
    public class CommonEventArgs : EventArgs
    {
        public string GameId { get; set; }

        public CommonParameterType What { get; set; }

        public object Params { get; set; }
    }
}
