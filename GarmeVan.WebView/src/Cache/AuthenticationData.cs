/*
 * Stores one origin's saved username and password in encrypted form and hands the decrypted values
 * out on demand. Each instance belongs to an AuthenticationManager: SetCredentials and
 * DeleteCredentials change the encrypted fields, then call the owner's SaveChanges, which inserts,
 * removes or keeps the entry. The id field is the shared state. It is -1 while the manager does
 * not hold the entry, and any other value while it does.
 */
using GarmeVan.WebView.Contracts.Cache;

namespace GarmeVan.WebView.Cache
{
   public class AuthenticationData : IAuthenticationData {
      private AuthenticationManager owner;
      /// <summary>
      /// -1 means the manager's dictionary does not hold this instance. The manager sets it to 0 on
      /// insert and back to -1 on delete or clear.
      /// </summary>
      internal long id;
      internal string usernameEncrypted;
      internal string passwordEncrypted;
      public readonly string Origin;

      internal AuthenticationData(AuthenticationManager owner, string origin, string usernameEncrypted = "", string passwordEncrypted = "", long id = -1) {
         this.owner = owner;
         this.id = id;
         this.usernameEncrypted = usernameEncrypted;
         this.passwordEncrypted = passwordEncrypted;
         this.Origin = origin;
      }

      /// <summary>
      /// Decrypts on every read. An empty stored value gives an empty string without calling the
      /// cipher.
      /// </summary>
      public string Username {
         get {
            return Decrypt(usernameEncrypted);
         }
      }
      public string Password {
         get {
            return Decrypt(passwordEncrypted);
         }
      }

      public bool HasCredentials {
         get {
            return id != -1;
         }
      }

      /// <summary>
      /// Returns early when both encrypted values match the stored ones, so SaveChanges runs only
      /// on a change. If both inputs are null or empty, the encrypted values become empty and
      /// SaveChanges removes the entry.
      /// </summary>
      public void SetCredentials(string username, string password) {

         var usernameEncryptedNew = Encrypt(username);
         var passwordEncryptedNew = Encrypt(password);
         if (usernameEncryptedNew == usernameEncrypted && passwordEncryptedNew == this.passwordEncrypted) {
            return;
         }
         this.usernameEncrypted = usernameEncryptedNew;
         this.passwordEncrypted = passwordEncryptedNew;
         this.owner.SaveChanges(this);
      }

      public void DeleteCredentials() {
         // An instance the manager has never stored has nothing to remove, so the owner is not
         // called.
         if (this.id == -1)
            return;
         this.usernameEncrypted = this.passwordEncrypted = string.Empty;
         this.owner.SaveChanges(this);
      }

      private string Encrypt(string value) {
         if (string.IsNullOrEmpty(value)) {
            return string.Empty;
         }
         // The origin is passed as the cipher's key argument, so Decrypt must get the same origin
         // that was used to encrypt.
         return StringCipher.Encrypt(value, Origin);
      }

      private string Decrypt(string value) {
         if (string.IsNullOrEmpty(value)) {
            return string.Empty;
         }
         return StringCipher.Decrypt(value, Origin);
      }
   }
}
