using Microsoft.IdentityModel.Tokens;
using System;
using System.Configuration;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Security.Claims;
using System.Text;

namespace ApplicationManager.JWTMiddleWare
{
    public class JWT
    {
        public string accessToken;
        public string refreshToken;
    }

    public class JWTView : JWT
    {
        public string companyName;
        public bool forcePasswordReset;
    }

    // HS256 tokens; the secret and the lifetimes in minutes come from Web.config.
    public static class JWTCtrl
    {
        private static readonly JwtSecurityTokenHandler handler = new JwtSecurityTokenHandler();
        private static readonly string[] issuedClaims = { "jti", "exp", "nbf", "iat" };

        private static SymmetricSecurityKey key()
        {
            return new SymmetricSecurityKey(Encoding.UTF8.GetBytes(ConfigurationManager.AppSettings["jwt_secret"]));
        }

        public static string generateJwtToken(Claim[] _claims, bool _refresh)
        {
            double minutes = double.Parse(ConfigurationManager.AppSettings[_refresh ? "jwt_refresh_minutes" : "jwt_access_minutes"]);
            var token = new JwtSecurityToken(
                claims: _claims.Append(new Claim("jti", Guid.NewGuid().ToString())), // no two tokens alike
                expires: DateTime.UtcNow.AddMinutes(minutes),
                signingCredentials: new SigningCredentials(key(), SecurityAlgorithms.HmacSha256));
            return handler.WriteToken(token);
        }

        // a new token with the claims of _token, which must be valid
        public static string renew(string _token, bool _refresh)
        {
            return generateJwtToken(validate(_token).Claims.Where(x => !issuedClaims.Contains(x.Type)).ToArray(), _refresh);
        }

        public static JwtSecurityToken validate(string _token)
        {
            var parameters = new TokenValidationParameters
            {
                IssuerSigningKey = key(),
                ValidateIssuer = false,
                ValidateAudience = false,
                ClockSkew = TimeSpan.Zero
            };
            handler.ValidateToken(_token, parameters, out SecurityToken token);
            return (JwtSecurityToken)token;
        }
    }
}
