namespace Sollavo.SecurityManager.Interfaces
{
    public interface ISecurityManagerService
    {
        IUser CurrentUser { get; }
    }
}
