/*
 * Contract for issuing a token from login details; the base API controller calls it.
 */
using Backend.Models;

namespace Backend.Jwt
{
    public interface IJwtHelpers
    {

        TnToken GenerateToken(JwtLogin login);
    }
}
