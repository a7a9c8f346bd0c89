using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using Garlelio.Shared.Handlers;

namespace Garlelio.Tests;

/// <summary>
/// These tests read unsigned tokens built in place; nothing here checks a signature.
/// </summary>
public class TokenTests
{
    // The token reading members use none of the constructor's services.
    private static readonly TokenHandler Handler = new(null, null, null, null, null);

    // An unsigned JWT, as the handler only reads it.
    internal static string Jwt(DateTime expires, params Claim[] claims)
    {
        // Without signing credentials the written token has an empty signature part.
        return new JwtSecurityTokenHandler().WriteToken(new JwtSecurityToken(claims: claims, expires: expires));
    }

    /// <summary>
    /// A token one minute past expiry already counts as unavailable, so the check allows no grace
    /// period of that size.
    /// </summary>
    [Theory]
    [InlineData(60, true)]
    [InlineData(-1, false)]
    [InlineData(-60 * 24, false)]
    public void CheckTokenAvailability_TrueUntilExpiry(int expiresInMinutes, bool expected)
    {
        Assert.Equal(expected, Handler.CheckTokenAvailability(Jwt(DateTime.UtcNow.AddMinutes(expiresInMinutes))));
    }

    /// <summary>
    /// Unreadable input throws here, whereas ReadUserId and ReadActiveWorkspace return an empty
    /// string for the same input.
    /// </summary>
    [Theory]
    [InlineData("not-a-token")]
    [InlineData("")]
    [InlineData(null)]
    public void CheckTokenAvailability_ThrowsOnUnreadableToken(string token)
    {
        Assert.ThrowsAny<Exception>(() => Handler.CheckTokenAvailability(token));
    }

    [Fact]
    public void DecodeToken_ReturnsExpiryInUtc()
    {
        // JWT expiry is stored in whole seconds, so an expected time without fractions survives
        // the round trip and compares equal.
        var expires = new DateTime(2030, 1, 2, 3, 4, 5, DateTimeKind.Utc);

        Assert.Equal(expires, Handler.DecodeToken(Jwt(expires)));
    }

    [Fact]
    public void ReadUserIdAndActiveWorkspace_ReadClaims()
    {
        var expires = DateTime.UtcNow.AddHours(1);
        var token = Jwt(expires, new Claim("sub", "user-1"), new Claim("activeWs", "ws-1"));

        Assert.Equal("user-1", Handler.ReadUserId(token));
        Assert.Equal("ws-1", Handler.ReadActiveWorkspace(token));
        // A readable token without the claim gives null, unlike unreadable input.
        Assert.Null(Handler.ReadActiveWorkspace(Jwt(expires, new Claim("sub", "user-1"))));
    }

    [Theory]
    [InlineData(null)]
    [InlineData(" ")]
    [InlineData("not-a-token")]
    public void ReadUserIdAndActiveWorkspace_EmptyForUnreadableToken(string token)
    {
        Assert.Equal(string.Empty, Handler.ReadUserId(token));
        Assert.Equal(string.Empty, Handler.ReadActiveWorkspace(token));
    }

    [Theory]
    [InlineData("garlelio://accessToken=AAA&refreshToken=BBB/")]
    [InlineData("garlelio://accessToken=AAA\\u0026refreshToken=BBB")]
    [InlineData("\"garlelio://accessToken=AAA&refreshToken=BBB/\"")]
    public void ParseTokens_SplitsStartupArgumentIntoAccessAndRefreshToken(string argument)
    {
        Assert.Equal(new[] { "AAA", "BBB" }, Handler.ParseTokens(argument));
    }

    [Fact]
    public async Task StoredSession_IsRefreshedTenMinutesBeforeTheAccessTokenExpires()
    {
        using var services = new TestServices();
        services.SignedInUserHandler();
        var renewed = Jwt(DateTime.UtcNow.AddHours(1), new Claim("sub", "u1"));
        services.Http.Respond = request => request.RequestUri!.AbsolutePath.EndsWith("/auth/refresh")
            ? TestHttpHandler.Json($"{{\"token\":\"{renewed}\",\"refreshToken\":\"refresh-2\"}}")
            : new HttpResponseMessage(System.Net.HttpStatusCode.NotFound);
        var tokenHandler = services.Get<Garlelio.Shared.Handlers.Interfaces.ITokenHandler>();
        var changed = new TaskCompletionSource<Garlelio.Shared.Model.Token.AuthToken>();
        tokenHandler.TokenChanged += token => changed.TrySetResult(token);
        // An expiry 10 min 2 s away puts the refresh point, ten minutes before expiry, about two
        // seconds from now, well inside the 10 s wait.
        var stored = new Garlelio.Shared.Model.Token.AuthToken { userId = "u1", token = Jwt(DateTime.UtcNow.AddMinutes(10).AddSeconds(2)), refreshToken = "refresh-1" };

        tokenHandler.RestartRefreshTokenTimer(stored, new Garlelio.Shared.Model.BootData { ApiUrl = "http://127.0.0.1:5000/api" });

        var token = await changed.Task.WaitAsync(TimeSpan.FromSeconds(10));
        Assert.Equal((renewed, "refresh-2"), (token.token, token.refreshToken));
        // Exactly one refresh call is made, and it carries the stored refresh token.
        Assert.Contains("\"refreshToken\":\"refresh-1\"", Assert.Single(services.Http.Requests).Body);
        // Listeners hear of the new token before it is stored.
        for (var i = 0; i < 50 && tokenHandler.GetToken()?.refreshToken != "refresh-2"; i++)
            await Task.Delay(100);
        Assert.Equal("refresh-2", tokenHandler.GetToken()?.refreshToken);
        // Stop the timer before the services are disposed.
        tokenHandler.StopRefreshTokenTimer();
    }
}
