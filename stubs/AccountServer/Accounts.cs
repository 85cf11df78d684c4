// Stand-in for the account service's store (users, tokens, subscriptions, orders): in memory, gone when it stops.
// Subscriptions and orders come only from the in-process calls GiveSubscription and AddOrder: no route sells one.
using System.Security.Cryptography;
using Microsoft.AspNetCore.Identity;

namespace AccountServer
{
    public class Accounts(int tokenSeconds)
    {
        public class User
        {
            public int Id;
            public string Email, PasswordHash, Name;
            public Dictionary<string, DateTime> Subscriptions = new();
            public List<Order> Orders = new();
        }

        public record Order(string Number, string Product, string Total, string Status, DateTime OrderedAt);

        private record Token(User User, DateTime ExpiresUtc);

        private readonly object gate = new();
        private readonly Dictionary<string, User> users = new(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, Token> tokens = new();
        private readonly Dictionary<string, User> socialKeys = new();
        private readonly PasswordHasher<User> hasher = new();

        public int TokenSeconds => tokenSeconds;

        // 邮箱已注册时返回 null；密码为 null 的用户只能经社交登录进入
        public User Register(string email, string password)
        {
            lock (gate)
            {
                if (users.ContainsKey(email)) return null;
                var user = new User { Id = users.Count + 1, Email = email, Name = email.Split('@')[0] };
                if (password != null) user.PasswordHash = hasher.HashPassword(user, password);
                return users[email] = user;
            }
        }

        public User Find(string email)
        {
            lock (gate) return users.GetValueOrDefault(email);
        }

        public User Check(string email, string password)
        {
            var user = Find(email);
            if (user?.PasswordHash == null || password == null) return null;
            return hasher.VerifyHashedPassword(user, user.PasswordHash, password) == PasswordVerificationResult.Failed ? null : user;
        }

        public string Issue(User user)
        {
            var token = Convert.ToHexString(RandomNumberGenerator.GetBytes(20));
            lock (gate) tokens[token] = new Token(user, DateTime.UtcNow.AddSeconds(tokenSeconds));
            return token;
        }

        // 未过期的令牌对应的用户
        public User UserOf(string token)
        {
            lock (gate) return token != null && tokens.TryGetValue(token, out var t) && t.ExpiresUtc > DateTime.UtcNow ? t.User : null;
        }

        // 已签发的令牌（过期的也可以）换一个新令牌，旧的作废
        public string Refresh(string token)
        {
            Token old;
            lock (gate)
            {
                if (token == null || !tokens.Remove(token, out old)) return null;
            }
            return Issue(old.User);
        }

        // 替身的社交登录页面为这个 key 登录了用户
        public void SignInSocial(string socialKey, User user)
        {
            lock (gate) socialKeys[socialKey] = user;
        }

        public User TakeSocial(string socialKey)
        {
            lock (gate) return socialKey != null && socialKeys.Remove(socialKey, out var user) ? user : null;
        }

        public void GiveSubscription(string email, string application, DateTime endsAtUtc)
        {
            lock (gate) users[email].Subscriptions[application] = endsAtUtc;
        }

        public void AddOrder(string email, Order order)
        {
            lock (gate) users[email].Orders.Add(order);
        }

        public DateTime? SubscriptionOf(User user, string application)
        {
            lock (gate) return user.Subscriptions.TryGetValue(application, out var endsAt) ? endsAt : null;
        }

        public Order[] OrdersOf(User user)
        {
            lock (gate) return user.Orders.ToArray();
        }
    }
}
