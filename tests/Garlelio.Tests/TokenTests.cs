using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using Garlelio.Shared.Handlers;

namespace Garlelio.Tests;

public class TokenTests
{
    // The token reading members use none of the constructor's services.
    private static readonly TokenHandler Handler = new(null, null, null, null, null);

    // An unsigned JWT, as the handler only reads it.
    private static string Jwt(DateTime expires, params Claim[] claims)
    {
        return new JwtSecurityTokenHandler().WriteToken(new JwtSecurityToken(claims: claims, expires: expires));
    }

    [Theory]
    [InlineData(60, true)]
    [InlineData(-1, false)]
    [InlineData(-60 * 24, false)]
    public void CheckTokenAvailability_TrueUntilExpiry(int expiresInMinutes, bool expected)
    {
        Assert.Equal(expected, Handler.CheckTokenAvailability(Jwt(DateTime.UtcNow.AddMinutes(expiresInMinutes))));
    }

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
}
