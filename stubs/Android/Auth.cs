// Stand-in for Xamarin.Auth's Account and AccountStore: the accounts are kept in the device's storage folder.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.Content;
using Newtonsoft.Json;
using StandIn;

namespace Xamarin.Auth
{
    public class Account
    {
        public string Username { get; set; }
        public Dictionary<string, string> Properties { get; set; } = new Dictionary<string, string>();
    }

    public class AccountStore
    {
        static readonly object sync = new object();

        /// <summary>
        /// The context is ignored, whereas Xamarin.Auth's Android store uses it to open its key
        /// store file in the app's private storage.
        /// </summary>
        public static AccountStore Create(Context context) => new AccountStore();

        static string File(string serviceId) => Path.Combine(Device.Storage, "accounts-" + serviceId + ".json");

        static List<Account> Load(string serviceId) =>
            System.IO.File.Exists(File(serviceId)) ? JsonConvert.DeserializeObject<List<Account>>(System.IO.File.ReadAllText(File(serviceId))) : new List<Account>();

        static void Store(string serviceId, IEnumerable<Account> accounts) =>
            System.IO.File.WriteAllText(File(serviceId), JsonConvert.SerializeObject(accounts.ToList(), Formatting.Indented));

        public IEnumerable<Account> FindAccountsForService(string serviceId)
        {
            lock (sync) return Load(serviceId);
        }

        public void Save(Account account, string serviceId)
        {
            lock (sync)
            {
                Store(serviceId, Load(serviceId).Where(a => a.Username != account.Username).Append(account));
            }
        }

        public void Delete(Account account, string serviceId)
        {
            lock (sync)
            {
                Store(serviceId, Load(serviceId).Where(a => a.Username != account.Username));
            }
        }
    }
}
