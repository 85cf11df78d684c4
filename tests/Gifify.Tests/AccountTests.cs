using System.Globalization;
using System.Text.Json;
using AccountServer;
using GifClient.Util;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;

namespace Gifify.Tests;

// Sign-in, token refresh, VIP state and orders through UrlHelp and UserConfig, against the account stand-in.
// UserConfig.Instance and Config.Instance are static: all account tests stay in this one class (run one after another).
public class AccountTests(AccountTests.StandIn server) : IClassFixture<AccountTests.StandIn>
{
    // the stand-in on a free port of 127.0.0.1; its tokens live 4 s so that one can be seen to expire
    public class StandIn : IAsyncLifetime
    {
        /// <summary>
        /// Port 0 lets the system pick a free port. App.Urls reports the bound port only after
        /// StartAsync.
        /// </summary>
        public WebApplication App { get; } = AccountApp.Create(["--urls", "http://127.0.0.1:0", "--TokenSeconds", "4"]);
        /// <summary>
        /// The same singleton that the routes read, so GiveSubscription and AddOrder show up in the
        /// server's answers at once.
        /// </summary>
        public Accounts Accounts => App.Services.GetRequiredService<Accounts>();

        public async Task InitializeAsync()
        {
            // UrlHelp.Country() needs a culture with a region (a Windows user always has one; C.UTF-8 has none)
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.CurrentCulture = new CultureInfo("en-US");
            await App.StartAsync();
            // Set after StartAsync, because only then does Urls hold the real port rather than 0.
            Config.Instance.ApiUrl = App.Urls.First();
        }

        public Task DisposeAsync() => App.StopAsync();
    }

    /// <summary>
    /// Parses into a JsonElement, so responses are read by property name without response classes.
    /// </summary>
    private static JsonElement Json(string text) => JsonSerializer.Deserialize<JsonElement>(text);

    private static async Task<int> UserInfoStatus(string token) =>
        Json(await UrlHelp.GetJsonAsync<string>($"{UrlHelp.BaseUrl}/api/v1/user/info", UrlHelp.GetHeaders(token))).GetProperty("status").GetInt32();

    // as LoginViewModel.LoginExecuteAsync: register or log in, keep the token, read the user into UserConfig
    private static async Task<JsonElement> SignIn(string route, string email, string password)
    {
        // Clears the previous test's sign-in. A failed attempt therefore leaves AccessToken null,
        // as the second test checks.
        UserConfig.Delete();
        var res = Json(await UrlHelp.PostJsonAsync($"{UrlHelp.BaseUrl}/api/v1/auth/{route}",
            new() { { "email", email }, { "password", password } }, route == "login" ? UrlHelp.GetHeaders() : null));
        // On an error the raw response is returned, and UserConfig stays as Delete left it.
        if (res.GetProperty("errors").GetArrayLength() > 0) return res;
        var d = res.GetProperty("data");
        UserConfig.Instance.AccessToken = d.GetProperty("access_token").GetString();
        // The expiry is kept as the client's own clock plus expires_in, here now plus 4 s, which
        // the refresh test waits out.
        UserConfig.Instance.ExpiresIn = DateTime.UtcNow.AddSeconds(d.GetProperty("expires_in").GetInt32());
        Assert.True(await UrlHelp.GetUserInfonAsync(UserConfig.Instance.AccessToken));
        return res;
    }

    [Fact]
    public async Task Register_then_sign_in_reads_the_user_and_VIP_only_after_a_subscription_is_given()
    {
        await SignIn("register", "ann@test.example", "pw-ann");
        // a region format with no LCID of its own (Windows "English (Germany)") still sends its country
        CultureInfo.CurrentCulture = new CultureInfo("en-DE");
        // In the register-then-login test, checks that the x-po-country header is taken from the
        // current culture's region.
        Assert.Equal("DE", UrlHelp.GetHeaders()["x-po-country"]);
        await SignIn("login", "ann@test.example", "pw-ann");
        Assert.True(UserConfig.Instance.IsLogin);
        Assert.Equal("ann@test.example", UserConfig.Instance.Email);
        Assert.Equal("ann", UserConfig.Instance.Nickname);
        Assert.False(UserConfig.Instance.IsVip);

        server.Accounts.GiveSubscription("ann@test.example", UrlHelp.Application, DateTime.UtcNow.AddDays(30));
        // Still false, because IsVip is what was read at the last sign-in. The new subscription
        // shows only after the user info is read again in the next step.
        Assert.False(UserConfig.Instance.IsVip);
        await UrlHelp.GetUserInfonAsync(await UserConfig.Instance.GetAccessToken());
        Assert.True(UserConfig.Instance.IsVip);
    }

    [Fact]
    public async Task Taken_email_and_wrong_password_give_the_server_error_text()
    {
        await SignIn("register", "bob@test.example", "pw-bob");
        // A second register with the same e-mail makes Accounts.Register return null, which the
        // route answers with 422.
        var taken = await SignIn("register", "bob@test.example", "other");
        Assert.Equal("The email has already been taken.", taken.GetProperty("errors")[0].GetProperty("detail").ToString());
        var wrong = await SignIn("login", "bob@test.example", "wrong");
        Assert.Equal("These credentials do not match our records.", wrong.GetProperty("errors")[0].GetProperty("detail").ToString());
        // Both failures returned before storing a token, and SignIn had cleared the old one.
        Assert.Null(UserConfig.Instance.AccessToken);
    }

    [Fact]
    public async Task GetAccessToken_refreshes_an_expired_token()
    {
        await SignIn("register", "cy@test.example", "pw-cy");
        var old = UserConfig.Instance.AccessToken;
        // Waits until about 200 ms past the stored expiry, so the server's expiry check in UserOf
        // now fails for the old token.
        await Task.Delay(UserConfig.Instance.ExpiresIn.Value - DateTime.UtcNow + TimeSpan.FromMilliseconds(200));
        Assert.Equal(401, await UserInfoStatus(old));
        Assert.False(await UrlHelp.GetUserInfonAsync(old));

        var fresh = await UserConfig.Instance.GetAccessToken();
        Assert.NotEqual(old, fresh);
        Assert.Equal(200, await UserInfoStatus(fresh));
    }

    [Fact]
    public async Task The_order_route_answers_the_users_orders_as_OrderViewModel_reads_them()
    {
        await SignIn("register", "dee@test.example", "pw-dee");
        var orderedAt = new DateTime(2025, 1, 2, 3, 4, 5, DateTimeKind.Utc);
        server.Accounts.AddOrder("dee@test.example", new("GF-1001", "Gifify VIP 1 year", "$29.99", "paid", orderedAt));

        var txt = await UrlHelp.GetJsonAsync<string>($"{UrlHelp.BaseUrl}/api/v1/order", UrlHelp.GetHeaders(await UserConfig.Instance.GetAccessToken()));
        // The envelope's data holds the route's own object, whose data is the order array, hence
        // data twice.
        var order = Assert.Single(Json(txt).GetProperty("data").GetProperty("data").EnumerateArray());
        Assert.Equal("GF-1001", order.GetProperty("number").ToString());
        Assert.Equal("Gifify VIP 1 year", order.GetProperty("items")[0].GetProperty("name").ToString());
        // FromUnixTimeSeconds(...).DateTime has Kind Unspecified, but DateTime equality compares
        // only ticks, so it equals the Utc value.
        Assert.Equal(orderedAt, DateTimeOffset.FromUnixTimeSeconds(order.GetProperty("ordered_at").GetInt64()).DateTime);
    }
}
