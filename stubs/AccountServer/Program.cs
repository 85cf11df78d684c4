// Stand-in for the account and subscription web API (UrlHelp.BaseUrl) and its accounts pages: the routes and JSON
// shapes that UrlHelp, LoginViewModel, OrderViewModel and VipViewModel call and read. Sign-in and billing are not
// rebuilt: users and tokens live in memory, the social sign-in page stands in for the provider, the purchase page
// takes no payment (the subscription stays unpaid). Start: dotnet run --project stubs/AccountServer
// (http://127.0.0.1:5080; --urls to change it, --TokenSeconds for the token lifetime).
using System.Net;
using AccountServer;

AccountApp.Create(args).Run();

namespace AccountServer
{
    public static class AccountApp
    {
        // 32x32 PNG，所有用户共用的头像
        private static readonly byte[] avatar = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAACAAAAAgCAMAAABEpIrGAAAABlBMVEVKkNn1+PxanyV/AAAARElEQVQ4y93ROQ4AIAwDwez/Pw0VokBZDqXBraeInIgPQ4/1GWHEeqx3QA04OuJuhok8PKM+29/2pRcERBiAXICIStAAoZUBKgDjVqcAAAAASUVORK5CYII=");

        public static WebApplication Create(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);
            builder.WebHost.UseUrls(builder.Configuration["urls"] ?? "http://127.0.0.1:5080");
            builder.Services.AddSingleton(new Accounts(builder.Configuration.GetValue("TokenSeconds", 604800)));
            var app = builder.Build();
            var accounts = app.Services.GetRequiredService<Accounts>();

            //{"status":200,"errors":[],"data":{"access_token":"XX","token_type":"bearer","expires_in":604800}}
            IResult Ok(object data) => Results.Json(new { status = 200, errors = Array.Empty<object>(), data });
            IResult Error(int status, string detail) => Results.Json(new { status, errors = new[] { new { status, detail } }, data = (object)null }, statusCode: status);
            IResult TokenOf(string token) => token == null ? Error(401, "The token is invalid.")
                : Ok(new { access_token = token, token_type = "bearer", expires_in = accounts.TokenSeconds });
            string Bearer(HttpRequest req) => req.Headers.Authorization.ToString() is var h && h.StartsWith("Bearer ") ? h[7..] : null;
            IResult Page(string html) => Results.Content($"<!DOCTYPE html><html><body style=\"font-family:sans-serif\">{html}</body></html>", "text/html");

            app.MapPost("/api/v1/auth/register", (Dictionary<string, string> body) =>
            {
                string email = body.GetValueOrDefault("email"), password = body.GetValueOrDefault("password");
                if (string.IsNullOrWhiteSpace(email) || !email.Contains('@') || string.IsNullOrEmpty(password))
                    return Error(422, "An e-mail address and a password are required.");
                var user = accounts.Register(email.Trim(), password);
                return user == null ? Error(422, "The email has already been taken.") : TokenOf(accounts.Issue(user));
            });

            app.MapPost("/api/v1/auth/login", (Dictionary<string, string> body) =>
            {
                var user = accounts.Check(body.GetValueOrDefault("email")?.Trim() ?? "", body.GetValueOrDefault("password"));
                return user == null ? Error(401, "These credentials do not match our records.") : TokenOf(accounts.Issue(user));
            });

            app.MapPost("/api/v1/auth/refresh", (HttpRequest req) => TokenOf(accounts.Refresh(Bearer(req))));

            app.MapPost("/api/v1/auth/social-key-login", (Dictionary<string, string> body) =>
            {
                var user = accounts.TakeSocial(body.GetValueOrDefault("social_key"));
                return user == null ? Error(404, "Nobody has signed in with this key yet.") : TokenOf(accounts.Issue(user));
            });

            // 替身的社交登录页面（代替 Google/Twitter/Facebook）：填邮箱后为这个 social_key 登录
            app.MapGet("/auth/social/login/{type}", (string type, string social_key, string channel, string email) =>
            {
                if (string.IsNullOrWhiteSpace(email) || !email.Contains('@'))
                    return Page($"<h3>Sign in with {WebUtility.HtmlEncode(type)} (stand-in)</h3><form>"
                        + $"<input type=\"hidden\" name=\"social_key\" value=\"{WebUtility.HtmlEncode(social_key)}\">"
                        + $"<input type=\"hidden\" name=\"channel\" value=\"{WebUtility.HtmlEncode(channel)}\">"
                        + "E-mail <input name=\"email\"> <button>Sign in</button></form>");
                email = email.Trim();
                accounts.SignInSocial(social_key, accounts.Find(email) ?? accounts.Register(email, null) ?? accounts.Find(email));
                return Page($"<h3>Signed in as {WebUtility.HtmlEncode(email)}</h3><p>You can go back to the program.</p>");
            });

            app.MapGet("/api/v1/user/info", (HttpRequest req) =>
            {
                var user = accounts.UserOf(Bearer(req));
                return user == null ? Error(401, "Unauthenticated.")
                    : Ok(new { id = user.Id, email = user.Email, name = user.Name, avatar = $"{req.Scheme}://{req.Host}/avatar/{user.Id}.png" });
            });

            app.MapGet("/avatar/{id}.png", (int id) => Results.Bytes(avatar, "image/png"));

            app.MapGet("/api/v1/my-subscriptions/{application}", (string application, HttpRequest req) =>
            {
                var user = accounts.UserOf(Bearer(req));
                if (user == null) return Error(401, "Unauthenticated.");
                var endsAt = accounts.SubscriptionOf(user, application);
                return endsAt == null ? Error(404, "No active subscription.") : Ok(new { application, ends_at = endsAt.Value });
            });

            app.MapGet("/api/v1/order", (HttpRequest req) =>
            {
                var user = accounts.UserOf(Bearer(req));
                if (user == null) return Error(401, "Unauthenticated.");
                return Ok(new
                {
                    data = accounts.OrdersOf(user).Select(o => new
                    {
                        number = o.Number,
                        format_total = o.Total,
                        status = o.Status,
                        ordered_at = new DateTimeOffset(o.OrderedAt).ToUnixTimeSeconds(),
                        items = new[] { new { name = o.Product } },
                    }),
                });
            });

            // 替身的购买页面：不收款，订阅保持未付费
            app.MapGet("/purchase/{application}", (string application, string token) =>
            {
                var user = accounts.UserOf(token);
                return Page(user == null ? "<h3>Please sign in to the program first.</h3>"
                    : $"<h3>{WebUtility.HtmlEncode(application)} VIP for {WebUtility.HtmlEncode(user.Email)}</h3>"
                    + "<p>This stand-in of the account service takes no payment: the subscription stays unpaid.</p>");
            });

            return app;
        }
    }
}
