// Part of the stand-in sign-in server: access and refresh tokens are random strings kept in
// memory; an access token lapses after the configured lifetime, a refresh token is used once.
using System.Collections.Concurrent;
using System.Security.Cryptography;

namespace ZENVOLIN.ZENMEREN.FormServer;

internal class TokenStore
{
    private readonly ConcurrentDictionary<string, DateTime> _accessTokens = new();
    private readonly ConcurrentDictionary<string, string> _refreshTokens = new();

    public TokenStore(TimeSpan lifetime)
    {
        Lifetime = lifetime;
    }

    public TimeSpan Lifetime { get; }

    public (string AccessToken, string RefreshToken) Issue(string user)
    {
        var accessToken = NewToken();
        var refreshToken = NewToken();
        _accessTokens[accessToken] = DateTime.UtcNow + Lifetime;
        _refreshTokens[refreshToken] = user;
        return (accessToken, refreshToken);
    }

    /// <summary>
    /// Retires the refresh token and gives the user it was issued to.
    /// </summary>
    public bool Redeem(string refreshToken, out string user) => _refreshTokens.TryRemove(refreshToken, out user);

    public bool IsLive(HttpRequest request)
    {
        var header = request.Headers.Authorization.ToString();
        return header.StartsWith("Bearer ") && _accessTokens.TryGetValue(header["Bearer ".Length..], out var expires) &&
               expires > DateTime.UtcNow;
    }

    private static string NewToken() => Convert.ToHexString(RandomNumberGenerator.GetBytes(32));
}
