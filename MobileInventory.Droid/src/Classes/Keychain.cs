/*
 * Implements the IKeychainStore credential store on top of Xamarin.Auth's AccountStore, using the
 * provider name as the service id for every lookup and save. Each method creates a fresh store,
 * reports success as 1 and any caught exception as -1, and reads fall back to an empty dictionary.
 * SaveCredentials replaces all accounts for a provider by calling ClearCredentials first.
 * AddOrUpdateCredential merges one key into the first existing account.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Service.Autofill;
using FFImageLoading.Forms;
using MobileInventory.Services;
using Xamarin.Auth;

namespace MobileInventory.Droid.Classes
{
    public class Keychain : IKeychainStore
    {
        public Keychain()
        {
        }

        public int AddOrUpdateCredential(string UserName, string ProviderName, string key, string value)
        {
            int ret = -1;

            try
            {
                Dictionary<string, string> dat = new Dictionary<string, string>();

                var store = AccountStore.Create();

                // When accounts exist, only the first is edited; the cast keeps a reference to its
                // own Properties dictionary rather than a copy.
                var accountsIE = store.FindAccountsForService(ProviderName);
                Account account = null;
                if (accountsIE.Count() > 0)
                {
                    account = accountsIE.First();
                    dat = (Dictionary<string, string>)account.Properties;
                }

                // TryGetValue leaves val_ null for a missing key, which selects Add. For example,
                // properties {a:1} with key a and value 2 become {a:2}, while key b gives
                // {a:1,b:2}.
                string val_ = null;
                dat.TryGetValue(key, out val_);
                if (val_ != null)
                {
                    dat[key] = value;
                }
                else
                {
                    dat.Add(key, value);
                }

                // A newly created account uses the provider name as its username; the UserName
                // argument is not used here.
                if (account == null) { 
                    account = new Account(ProviderName, dat);
                }
                store.Save(account, ProviderName);
                ret = 1;
            }
            catch (Exception ex)
            {
                var message = ex.Message;
            }

            return ret;
        }

        /// <summary>
        /// Deletes every account under the provider's service id and returns 1 even when there were
        /// none.
        /// </summary>
        public int ClearCredentials(string ProviderName)
        {
            int ret = -1;

            try
            {
                var store = AccountStore.Create();

                var accountsIE = store.FindAccountsForService(ProviderName);

                foreach (var account in accountsIE)
                {
                    store.Delete(account, ProviderName);
                }
                ret = 1;
            }
            catch (Exception ex)
            {
                var message = ex.Message;
            }

            return ret;
        }

        /// <summary>
        /// Returns the first account's properties for the provider, or an empty dictionary when
        /// none exist or the lookup throws.
        /// </summary>
        public IDictionary<string, string> GetCredentials(string ProviderName)
        {
            Dictionary<string, string> returnValue = new Dictionary<string, string>();

            try
            {
                var store = AccountStore.Create();

                var accountsIE = store.FindAccountsForService(ProviderName);

                if (accountsIE != null)
                {
                    if (accountsIE.Count() > 0)
                    {
                        returnValue = (Dictionary<string, string>)accountsIE.First().Properties;
                    }
                }
            }
            catch (Exception ex)
            {
                var message = ex.Message;
            }
            return returnValue;
        }

        public int SaveCredentials(string UserName, string ProviderName, IDictionary<string, string> Data)
        {
            int ret = -1;

            try
            {
                // Clearing first leaves only the new account stored; if clearing returns -1,
                // nothing is saved and -1 is returned.
                int saveval = ClearCredentials(ProviderName);
                if (saveval > 0)
                {
                    var store = AccountStore.Create();

                    var account = new Account(UserName, Data);

                    store.Save(account, ProviderName);
                    ret = 1;
                }
            }
            catch (Exception ex)
            {
                var message = ex.Message;
            }

            return ret;
        }
    }
}
