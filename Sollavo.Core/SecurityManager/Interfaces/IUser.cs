namespace Sollavo.SecurityManager.Interfaces
{
    public interface IUser
    {
        string UserName { get; }
    }
}
