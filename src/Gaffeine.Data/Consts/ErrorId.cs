namespace Gaffeine.Data.Consts
{
    /// <summary>
    /// Launcher error ids; the name is the error's name and the value its code.
    /// </summary>
    public enum ErrorId
    {
        RegistryInvalidAccessException = 1
    }
}
