/*
 * Signs and checks HS256 JSON Web Tokens with the JWT builder. Token_SECRET is regenerated on each
 * start, so tokens signed with it stop validating after a restart. ValidateJwtToken returns fixed
 * strings instead of throwing, so callers must compare the result with expired, invalid and error
 * before treating it as payload JSON.
 */
using JWT.Algorithms;
using JWT.Builder;
using JWT.Exceptions;
using System;
using System.Collections.Generic;

namespace BackupsServer.Utils
{
    /// <summary>
    /// JWT令牌
    /// </summary>
    public static class Token
    {
        /// <summary>
        /// 签名密钥,每次启动重新生成
        /// </summary>
        public static string Token_SECRET = GetRandom.getRandomString(32);

        /// <summary>
        /// 生成HS256令牌,过期时间为空时12小时后过期,jti使每次生成的令牌不同
        /// </summary>
        public static string CreateJwtToken(Dictionary<string, object> payload, string secret, DateTime? expires)
        {
            return JwtBuilder.Create()
                .WithAlgorithm(new HMACSHA256Algorithm())
                .WithSecret(secret)
                .AddClaims(payload)
                .AddClaim("jti", GetRandom.getRandomString(16))
                .AddClaim("exp", new DateTimeOffset(expires ?? DateTime.Now.AddHours(12)).ToUnixTimeSeconds())
                .Encode();
        }

        /// <summary>
        /// 校验令牌,返回载荷的JSON,或 expired、invalid、error
        /// </summary>
        public static string ValidateJwtToken(string token, string secret)
        {
            try
            {
                return JwtBuilder.Create()
                    .WithAlgorithm(new HMACSHA256Algorithm())
                    .WithSecret(secret)
                    .MustVerifySignature()
                    .Decode(token);
            }
            catch (TokenExpiredException)
            {
                return "expired";
            }
            catch (Exception ex) when (ex is SignatureVerificationException || ex is InvalidTokenPartsException || ex is FormatException)
            {
                return "invalid";
            }
            catch (Exception)
            {
                return "error";
            }
        }
    }
}
