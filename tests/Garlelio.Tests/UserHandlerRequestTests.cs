using System.Net;
using Garlelio.Shared.Enums;
using Garlelio.Shared.Model;
using Garlelio.Shared.Model.Config;

namespace Garlelio.Tests;

/// <summary>
/// The requests the desktop app's jobs send through UserHandler, against the test's own HTTP handler.
/// </summary>
public class UserHandlerRequestTests
{
    private const string Api = "http://127.0.0.1:5000/api";
    /// <summary>
    /// Token renewal is switched off, so a refused request is not repeated with another token; the
    /// outdated-token test uses a config without this flag.
    /// </summary>
    private static readonly ApiCallConfig Config = new("access", null, obtainNewTokenIfCurrentIsInvalid: false);

    /// <summary>
    /// STOP with id new_1 posts a new entry like START instead of updating one. DISCARD targets the
    /// running entry whatever the id. DUPLICATE alone goes through the user's path and adds a view
    /// query.
    /// </summary>
    [Theory]
    [InlineData(EntryAction.START, "", "POST", "/workspaces/ws1/time-entries")]
    [InlineData(EntryAction.CONTINUE, "", "POST", "/workspaces/ws1/time-entries")]
    [InlineData(EntryAction.STOP, "e1", "PUT", "/workspaces/ws1/time-entries/e1")]
    [InlineData(EntryAction.STOP, "new_1", "POST", "/workspaces/ws1/time-entries")]
    [InlineData(EntryAction.MANUAL_ADD, "", "POST", "/workspaces/ws1/time-entries")]
    [InlineData(EntryAction.MANUAL_ADD, "e1", "PUT", "/workspaces/ws1/time-entries/e1")]
    [InlineData(EntryAction.DISCARD, "e1", "DELETE", "/workspaces/ws1/running-time-entry")]
    [InlineData(EntryAction.DUPLICATE, "e1", "POST", "/workspaces/ws1/users/u1/time-entries/e1/duplicate?view=TIME_SENSITIVE_VIEW")]
    public async Task EntryAction_SendsItsRequest(EntryAction action, string id, string method, string path)
    {
        using var services = new TestServices();
        var userHandler = services.SignedInUserHandler();
        // One reply fits every action; only the request sent is checked.
        services.Http.Respond = _ => TestHttpHandler.Json("{\"id\":\"e1\",\"isLocked\":false}");

        var request = new TimeEntryRequest { id = id, userId = "u1", EntryAction = action, start = "2026-12-01T09:00:00Z" };
        await userHandler.EntryActionAsync(request, "ws1", null, Config);

        var sent = Assert.Single(services.Http.Requests);
        Assert.Equal((method, Api + path), (sent.Method.Method, sent.Url));
    }

    [Fact]
    public async Task DeleteAction_SendsNothing()
    {
        using var services = new TestServices();
        var userHandler = services.SignedInUserHandler();

        // DELETE makes no request from this method.
        await userHandler.EntryActionAsync(new TimeEntryRequest { id = "e1", EntryAction = EntryAction.DELETE }, "ws1", null, Config);

        Assert.Empty(services.Http.Requests);
    }

    [Fact]
    public async Task StartLoad_ReadsUserAndEntriesPage()
    {
        using var services = new TestServices();
        var userHandler = services.SignedInUserHandler();
        services.Http.Respond = request => request.RequestUri!.AbsolutePath.EndsWith("/users/u1")
            ? TestHttpHandler.Json("{\"id\":\"u1\",\"email\":\"user@example.test\",\"settings\":{\"timeZone\":\"Europe/Berlin\"}}")
            : TestHttpHandler.Json("{\"allEntriesCount\":1,\"timeEntriesList\":[{\"id\":\"e1\",\"description\":\"Homepage\",\"timeInterval\":{\"start\":\"2026-12-01T09:00:00Z\"}}]}");

        var user = await userHandler.GetUser(Config, "u1");
        var entries = await userHandler.GetTimeEntries("u1", "ws1", "TIME_SENSITIVE_VIEW", Config, page: 2);

        Assert.Equal(("user@example.test", "Europe/Berlin"), (user.email, user.settings.timeZone));
        Assert.Equal("Homepage", Assert.Single(entries.timeEntriesList).description);
        // Requests[1] is the entries call because GetUser ran first; page and view end up in the
        // query string.
        Assert.Equal(Api + "/workspaces/ws1/users/u1/time-entries?page=2&timeViewMode=TIME_SENSITIVE_VIEW", services.Http.Requests[1].Url);
    }

    [Fact]
    public async Task CreatingTagClientAndTask_PostsThemAndReadsTheNewIds()
    {
        using var services = new TestServices();
        var userHandler = services.SignedInUserHandler();
        // Each reply's id echoes the last path segment, so a result shows which endpoint answered
        // it.
        services.Http.Respond = request => TestHttpHandler.Json("{\"id\":\"id-" + request.RequestUri!.Segments.Last() + "\",\"name\":\"x\"}");

        var tag = await userHandler.PostTag(new GarlelioTag { name = "Urgent" }, "ws1", Config);
        var client = await userHandler.PostClient(new Client { name = "Acme" }, "ws1", Config);
        var task = await userHandler.PostTask(new GarlelioTask { name = "Design", projectId = "p1" }, "ws1", Config);

        Assert.Equal(("id-tags", "id-clients", "id-tasks"), (tag.id, client.id, task.id));
        Assert.All(services.Http.Requests, sent => Assert.Equal("POST", sent.Method.Method));
        // A task is posted under its project, not under the workspace root.
        Assert.Equal(Api + "/workspaces/ws1/projects/p1/tasks", services.Http.Requests[2].Url);
        Assert.Contains("\"name\":\"Acme\"", services.Http.Requests[1].Body);
    }

    [Fact]
    public async Task Screenshot_IsUploadedAsMultipartWithItsSignature()
    {
        using var services = new TestServices();
        var userHandler = services.SignedInUserHandler();
        // Screenshots go to frontendUrl plus screenShotsEndpoint, not to the API base.
        userHandler.Boot = new BootData { frontendUrl = "https://127.0.0.1:5000", screenShotsEndpoint = "/screenshots" };
        services.Http.Respond = _ => new HttpResponseMessage(HttpStatusCode.OK);
        var screenshot = new ScreenshotModel { workspaceId = "ws1", entryId = "e1", name = "shot.jpg", content = [1, 2, 3], dateCreated = "2026-12-01T09:00:00Z", resolution = "LOW", groupingByDate = 1764579600, signature = "sig", randomString = "req-1" };

        Assert.True(await userHandler.PostScreenshotsAsync(screenshot, Config));

        var sent = Assert.Single(services.Http.Requests);
        Assert.Equal("https://127.0.0.1:5000/screenshots/workspaces/ws1/time-entries/e1/screenshots", sent.Url);
        Assert.Contains("name=screenshot-data", sent.Body);
        // The metadata part renames dateCreated, resolution and groupingByDate and passes their
        // values through unchanged.
        Assert.Contains("{\"createdAt\":\"2026-12-01T09:00:00Z\",\"screenshotType\":\"LOW\",\"timestampGroup\":1764579600}", sent.Body);
        // The signature and randomString travel as headers, not in the body.
        Assert.Contains("Signature: sig", sent.Headers);
        Assert.Contains("Request-Id: req-1", sent.Headers);
    }

    [Fact]
    public async Task Discard_IsSentAgainAfterATransportFailure()
    {
        using var services = new TestServices();
        var userHandler = services.SignedInUserHandler();
        // Only the first call fails, and it fails with a transport error rather than an HTTP
        // status.
        services.Http.Respond = _ => services.Http.Requests.Count == 1 ? throw new HttpRequestException("connection reset") : new HttpResponseMessage(HttpStatusCode.OK);

        await userHandler.EntryActionAsync(new TimeEntryRequest { id = "e1", userId = "u1", EntryAction = EntryAction.DISCARD }, "ws1", null, Config);

        Assert.Equal(2, services.Http.Requests.Count);
        // The repeated request carries the same body, which holds only the user id.
        Assert.All(services.Http.Requests, sent => Assert.Equal("{\"userId\":\"u1\"}", sent.Body));
    }

    [Fact]
    public async Task Discard_RefusedForAnOutdatedToken_IsSentAgainWithTheStoredToken()
    {
        using var services = new TestServices();
        var userHandler = services.SignedInUserHandler();
        var tokenHandler = services.Get<Garlelio.Shared.Handlers.Interfaces.ITokenHandler>();
        // The stored token differs from the "access" token in the call's config, and the reply
        // succeeds only for the stored one.
        tokenHandler.SaveToken(new Garlelio.Shared.Model.Token.AuthToken { userId = "u1", token = "access-2", refreshToken = "refresh" });
        // With the token handler set, the repeated request can pick up the stored token.
        services.Get<Garlelio.Shared.Http.Base.IGarlelioHttpWrapper>().TokenHandler = tokenHandler;
        services.Http.Respond = request => new HttpResponseMessage(request.Headers.GetValues("X-Auth-Token").Single() == "access-2" ? HttpStatusCode.OK : HttpStatusCode.Unauthorized);

        // Unlike Config, this config does not switch token renewal off, which lets the refused
        // call be repeated.
        await userHandler.EntryActionAsync(new TimeEntryRequest { id = "e1", userId = "u1", EntryAction = EntryAction.DISCARD }, "ws1", null, new ApiCallConfig("access", null));

        Assert.Equal(2, services.Http.Requests.Count);
        Assert.Contains("X-Auth-Token: access-2", services.Http.Requests[1].Headers);
    }

    [Fact]
    public async Task FailedRequest_GivesNoResult()
    {
        using var services = new TestServices();
        var userHandler = services.SignedInUserHandler();
        // A 400 reply yields null rather than an exception.
        services.Http.Respond = _ => new HttpResponseMessage(HttpStatusCode.BadRequest);

        Assert.Null(await userHandler.PostTag(new GarlelioTag { name = "Urgent" }, "ws1", Config));
    }
}
