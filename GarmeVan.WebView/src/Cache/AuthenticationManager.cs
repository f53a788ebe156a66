/*
 * Keeps an in-memory map from lower-cased origin to AuthenticationData and decides whether each
 * one is stored. GetAuthData returns either the stored instance or a new, unstored one. That
 * instance joins the map only when its own SetCredentials calls SaveChanges with a non-empty
 * value. All map access and id changes happen under syncRoot.
 */
using GarmeVan.Core.Contracts;
using GarmeVan.WebView.Contracts.Cache;
using System;
using System.Collections.Generic;

namespace GarmeVan.WebView.Cache
{
   public class AuthenticationManager : IAuthenticationManager {
      private ILog logger;
      private object syncRoot = new object();
      private Dictionary<string, AuthenticationData> originToAuthData = new Dictionary<string, AuthenticationData>();

      public AuthenticationManager(string baseDir, ILog logger) {
         this.logger = logger;
      }

      public void DeleteAllEntries() {
         int count;
         lock (syncRoot) {
            count = this.originToAuthData.Count;
            // Resets each instance's id and encrypted fields before clearing, so callers still
            // holding these objects see HasCredentials false and empty credentials.
            foreach (var authData in this.originToAuthData.Values) {
               authData.id = -1;
               authData.usernameEncrypted = authData.passwordEncrypted = string.Empty;
            }
            this.originToAuthData.Clear();
         }
         // The count is taken inside the lock, and logging runs after the lock is released.
         logger.Log(LogType.Console, LogLevel.Information, "GarmeVanNG", string.Format("{0} authentication entries successfully deleted.", count));
      }

      public IAuthenticationData GetAuthData(string origin) {
         lock (syncRoot) {
            // Keys are lower-cased, so "Example.COM" and "example.com" share one entry.
            origin = origin.ToLowerInvariant();
            AuthenticationData authData;
            if(!this.originToAuthData.TryGetValue(origin, out authData)) {
               // The new instance is not added to the map here. It stays unstored, with id -1,
               // until SaveChanges inserts it.
               authData = new AuthenticationData(this, origin, "", "");
            }
            return authData;
         }
      }

      internal void SaveChanges(AuthenticationData authenticationData) {
         lock (this.syncRoot) {
            // Both values empty means the credentials were removed. An instance that is already
            // stored and has a new non-empty value needs no work, because the map holds this same
            // object, which already carries the new value.
            if (string.IsNullOrEmpty(authenticationData.passwordEncrypted) && string.IsNullOrEmpty(authenticationData.usernameEncrypted)) {
               DeleteEntry(authenticationData);
            } else if (authenticationData.id == -1) {
               InsertEntry(authenticationData);
            }
         }
      }

      private void DeleteEntry(AuthenticationData authenticationData) {
         this.originToAuthData.Remove(authenticationData.Origin);
         authenticationData.id = -1;
      }

      private void InsertEntry(AuthenticationData authenticationData) {
         // Dictionary.Add requires that no other instance was inserted for this origin before.
         this.originToAuthData.Add(authenticationData.Origin, authenticationData);
         authenticationData.id = 0;
      }
   }
}
