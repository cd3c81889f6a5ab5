/*
 * Values are explicit and skip 2, so stored integers must match them exactly.
 */
namespace GitHub.ViewModels
{
    public enum LoginMode
    {
        None = 0,
        DotComOrEnterprise = 1,
        DotComOnly = 3,
        EnterpriseOnly = 4
    }
}
