/*
 * Configures AutoMapper to turn a signed-in user session into storage entities and back: the
 * user's Id becomes the entity Uid, claims become rows, and a stored session is rebuilt as a
 * UserSession.
 */
using AutoMapper;
using SignInManagement.AuthStorage.Entities;
using SignInManagement.Session;
using UserContext = Common.SignInManagement.Dto.UserContext;

namespace SignInManagement.AuthStorage;

/// <summary>
/// Maps sessions between the sign-in model and the storage entities.
/// </summary>
public class AuthMapperProfile : Profile
{
    public AuthMapperProfile()
    {
        CreateMap<UserContext, User>()
            .ForMember(d => d.Uid, o => o.MapFrom(s => s.Id));
        // Each mapping makes a new Guid key, so mapping the same claim twice gives two different
        // rows; Session is left for the owning session entity to set.
        CreateMap<System.Security.Claims.Claim, Claim>()
            .ForMember(d => d.Uid, o => o.MapFrom(s => Guid.NewGuid().ToString()))
            .ForMember(d => d.Name, o => o.MapFrom(s => s.Type))
            .ForMember(d => d.Session, o => o.Ignore());
        CreateMap<UserSession, Entities.Session>()
            .ForMember(d => d.Uid, o => o.MapFrom(s => s.SessionUid))
            .ForMember(d => d.UserId, o => o.MapFrom(s => s.User.Id));
        // Builds the UserSession by hand; the entity must have User and Claims loaded, or the
        // access throws, and only each claim's type and value survive the round trip.
        CreateMap<Entities.Session, UserSession>()
            .ConvertUsing(s => new UserSession(s.Uid,
                new UserContext(s.User.Uid, s.User.Name, s.User.OriginSystem, s.User.Role, s.User.HostName),
                s.AuthenticationMethod,
                s.Claims.Select(c => new System.Security.Claims.Claim(c.Name, c.Value)).ToArray()));
    }
}
