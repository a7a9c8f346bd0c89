using Garlelio.Shared.Helpers;

namespace Garlelio.Tests;

public class UrlUtilTests
{
    // The subdomain sign-in stores this address; every start reads the subdomain back from it.
    [Fact]
    public void SubdomainSignInAddress_KeepsItsSubdomain() =>
        Assert.Equal("acme", UrlUtil.ExtractSubdomainFromUrl(UrlUtil.GetSubdomainUrl("acme"), null));
}
