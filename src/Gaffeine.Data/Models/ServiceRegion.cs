namespace Gaffeine.Data.Models
{
    /// <summary>
    /// The service region (company) a game is served by, and its registry key.
    /// </summary>
    public class ServiceRegion
    {
        public int Id { get; set; }

        public string RegistryRoot { get; set; }
    }
}
