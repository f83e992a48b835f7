/*
 * Plain container for the values JwtTokenGenerator.ReadClaimsFromToken extracts from a token.
 */
using System;

namespace DraroVia.Common.Authentication.Token
{
    public class TokenClaims
    {
        public string UserId;
        public string SessionId;
        public double LifeTimeInMinutes;
        public DateTime ValidTo;
        public string Subject;
    }
}
