/*
 * Saves and restores a username and password in the add-in's section of the host settings. The
 * password is encrypted with Windows DPAPI for the current user and kept as Base64. Callers either
 * fill the properties and call StoreCredentials, or call LoadCredentials and then read the
 * properties. An empty password is written and read back as an empty string, with no encryption.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using Lime;

namespace Telavox.Utils
{
    public class CredentialStore
    {
        public string Username { get; set;}
        public string Password { get; set;}

        public void LoadCredentials(Application application)
        {
            var settings = application.Settings.Item("TelavoxAddin");
            Username = (string)settings.Read("Username", string.Empty);

            var encodedEncryptedPassword = (string)settings.Read("Password", string.Empty);
            if (string.IsNullOrEmpty(encodedEncryptedPassword))
            {
                Password = string.Empty;
                return;
            }

            // Only the same Windows user can decrypt the value; malformed Base64 or a blob from
            // another user makes these calls throw, and the exception goes to the caller.
            var encryptedPassword = Convert.FromBase64String(encodedEncryptedPassword);
            var decryptedBytes = ProtectedData.Unprotect(encryptedPassword, null, DataProtectionScope.CurrentUser);
            var decryptedPassword = System.Text.Encoding.UTF8.GetString(decryptedBytes);
            Password = decryptedPassword;
        }

        public void StoreCredentials(Application application)
        {
            var settings = application.Settings.Item("TelavoxAddin");
            settings.Write("Username", Username);

            // Writing an empty string is how logout and a login that is not remembered erase a
            // saved password.
            if (string.IsNullOrEmpty(Password))
            {
                settings.Write("Password", string.Empty);
                return;
            }

            var passwordBytes = Encoding.UTF8.GetBytes(Password);
            var encryptedBytes = ProtectedData.Protect(passwordBytes, null, DataProtectionScope.CurrentUser);
            var encryptedPassword = Convert.ToBase64String(encryptedBytes);
            settings.Write("Password", encryptedPassword);
        }
    }
}
