namespace Gaffeine.Data.Enums
{
    /// <summary>
    /// The update server network of the patch module; names match its ServerType names.
    /// </summary>
    public enum L1UpdateServerNetwork
    {
        Live,
        Test,
        Dev
    }
}
