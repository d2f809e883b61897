/*
 * Names the kind of installer a setup uses, or None.
 */
namespace GameUpdateService.Models
{
    public enum InstallerType
    {
        None,
        InstallShieldSilent,
        InstallShieldNormalOrNSIS,
        MSI
    };
}
