/*
 * Declares read-only user identity contracts; the non-generic interface fixes the covariant origin
 * type to string.
 */
namespace UserManagement.DTO;

public interface IUserIdentity<out TOrigin>
{
    string Id { get; }
    string Name { get; }
    TOrigin OriginSystem { get; }
}

public interface IUserIdentity : IUserIdentity<string>
{
}
