/*
 * Asks the user for HTTP or proxy credentials and reuses one dialog for matching requests.
 * Requests with the same proxy flag, host, port and scheme share an AuthCredentialRequest, which
 * gathers every message id waiting on it. The first such request starts an STA thread that shows
 * an AuthDialog, pre-filled with the credentials saved for the host. Closing the dialog answers
 * all gathered ids at once, and OK saves the entered credentials. Canceling a message removes its
 * id, and the dialog closes once no ids remain. Locks are taken in the order pendingRequests, then
 * the request object.
 */
using Microsoft.Practices.Unity;
using Newtonsoft.Json.Linq;
using GarmeVan.Core.Contracts;
using GarmeVan.WebView.Contracts.Cache;
using GarmeVan.WebView.Windows;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;

namespace GarmeVan.WebView.Messages.View
{
   internal class RequestAuthCredentials : BaseHandler {
      /// <summary>
      /// Holds one credential prompt: the challenge's identity, the message ids waiting for it, and
      /// the thread and dialog that serve it.
      /// </summary>
      private class AuthCredentialRequest {
         public bool IsProxy;
         public string Host;
         public int Port;
         public string Realm;
         public string Scheme;
         /// <summary>
         /// Guarded by locking this request object. Each id here is also registered as cancelable.
         /// </summary>
         public List<string> PendingMessageIds = new List<string>();
         public Thread Thread;
         public AuthDialog AuthDialog;

         public AuthCredentialRequest(bool isProxy, string host, int port, string realm, string scheme) {
            this.IsProxy = isProxy;
            this.Host = host;
            this.Port = port;
            this.Realm = realm;
            this.Scheme = scheme;
         }

         /// <summary>
         /// Realm is left out, so two challenges that differ only in realm share one dialog and one
         /// answer.
         /// </summary>
         public override bool Equals(object obj) {
            if (obj == null) {
               return false;
            }
            if (!(obj is AuthCredentialRequest)) {
               return false;
            }

            var other = obj as AuthCredentialRequest;
            return other.IsProxy == this.IsProxy && other.Host == this.Host && other.Port == this.Port && other.Scheme == this.Scheme;
         }

         public override int GetHashCode() {
            // Uses the same fields as Equals, so equal requests have equal hashes.
            return this.IsProxy.GetHashCode() ^ this.Host.GetHashCode() ^ this.Port.GetHashCode() ^ this.Scheme.GetHashCode();
         }
      }

      private GarmeVan.WebView.Contracts.Cache.IAuthenticationManager authManager;
      private ChromiumWebView webView;
      private IStringTable stringTable;
      private List<AuthCredentialRequest> pendingRequests = new List<AuthCredentialRequest>();

      public RequestAuthCredentials(IUnityContainer container, CefRPCCommands commands, ChromiumWebView webView) : base(container, commands) {
         this.webView = webView;
         this.authManager = container.Resolve<GarmeVan.WebView.Contracts.Cache.IAuthenticationManager>();
         this.stringTable = container.Resolve<IStringTable>();
      }

      public override void Perform(string messageId, JArray args) {
         bool isProxy = (bool)args[0];
         string host = (string)args[1];
         int port = (int)args[2];
         string realm = (string)args[3];
         string scheme = (string)args[4];
         // The search and the add happen under one lock, so a second message for the same key
         // cannot start a second dialog.
         lock (this.pendingRequests) {
            AuthCredentialRequest newPendingRequest = new AuthCredentialRequest(isProxy, host, port, realm, scheme);
            AuthCredentialRequest pendingRequest = this.pendingRequests.Find(request => request.Equals(newPendingRequest));

            if (pendingRequest != null) {
               this.AddMessageIdToPendingRequest(pendingRequest, messageId);
               return;
            } else {
               this.AddMessageIdToPendingRequest(newPendingRequest, messageId);
               this.pendingRequests.Add(newPendingRequest);
               RunAuthRequest(newPendingRequest);
            }
         }
      }

      /// <summary>
      /// Monitor locks are re-entrant, so this can be called while the caller already holds
      /// pendingRequests.
      /// </summary>
      private void RemovePendingAuthRequest(AuthCredentialRequest pendingRequest) {
         lock (this.pendingRequests) {
            this.pendingRequests.Remove(pendingRequest);
         }
      }

      /// <summary>
      /// Sends the same result to every waiting id, then drops the request from the pending list.
      /// </summary>
      private void RespondPendingAuthRequest(AuthCredentialRequest pendingRequest, JObject result) {
         lock (this.pendingRequests) {
            foreach (var messageId in pendingRequest.PendingMessageIds) {
               this.SendResponse(messageId, result);
            }

            this.RemovePendingAuthRequest(pendingRequest);
         }
      }

      private void AddMessageIdToPendingRequest(AuthCredentialRequest pendingRequest, string messageId) {
         lock (pendingRequest) {
            pendingRequest.PendingMessageIds.Add(messageId);

            // If this message is canceled, its id is taken off the request, and the dialog may
            // close once no ids are left.
            commands.CancelRequestHandler.RegisterCancelableRequest(messageId, () => {
               RemoveMessageIdFromPendingRequest(pendingRequest, messageId);
            });
         }
      }

      /// <summary>
      /// The empty check happens under the request's lock, but the dialog is closed after that lock
      /// is released.
      /// </summary>
      private void RemoveMessageIdFromPendingRequest(AuthCredentialRequest pendingRequest, string messageId) {
         bool pendingRequestEmptyAfterRemoval = false;

         lock (pendingRequest) {
            pendingRequest.PendingMessageIds.Remove(messageId);

            if (pendingRequest.PendingMessageIds.Count == 0) {
               pendingRequestEmptyAfterRemoval = true;
            }
         }

         // a dialog not shown yet closes itself when it is shown (ThreadProc)
         if (pendingRequestEmptyAfterRemoval && pendingRequest.AuthDialog != null && pendingRequest.AuthDialog.IsHandleCreated) {
            lock (pendingRequest.AuthDialog) {
               // Invoke runs Close on the dialog's own thread, which is why the handle must
               // already exist.
               pendingRequest.AuthDialog.Invoke(new Action(() => {
                  if (pendingRequest.AuthDialog.Visible) {
                     pendingRequest.AuthDialog.Close();
                  }
               }));
            }
         }
      }

      /// <summary>
      /// The STA thread is needed for the Windows Forms dialog and its message loop.
      /// </summary>
      private void RunAuthRequest(AuthCredentialRequest pendingRequest) {
         pendingRequest.Thread = new Thread(ThreadProc);
         pendingRequest.Thread.SetApartmentState(ApartmentState.STA);
         pendingRequest.Thread.Start(pendingRequest);
      }

      private void ThreadProc(object param) {
         AuthCredentialRequest pendingRequest = (AuthCredentialRequest)param;
         // Saved credentials are looked up by host alone, and the manager lower-cases it, so
         // different ports and schemes on one host share saved credentials.
         IAuthenticationData authData = this.authManager.GetAuthData(pendingRequest.Host);
         AuthDialog authDialog = pendingRequest.AuthDialog = new AuthDialog(this.stringTable, pendingRequest.Host, pendingRequest.Port);

         if (authData.HasCredentials) {
            authDialog.Username = authData.Username;
            authDialog.Password = authData.Password;
         }

         // Runs once when the dialog closes, whether the user confirmed or canceled.
         authDialog.ClosedOrCanceled += (object s, FormClosedEventArgs e) => {
            lock (this.pendingRequests) {
               // The request leaves the pending list first, so a later message for the same key
               // opens a new dialog.
               this.pendingRequests.Remove(pendingRequest);

               lock (pendingRequest) {
                  foreach (var messageId in pendingRequest.PendingMessageIds) {
                     // The waiting ids are being answered now, so their cancel callbacks are
                     // removed.
                     commands.CancelRequestHandler.UnregisterCancelableRequest(messageId);
                  }

                  JObject response = new JObject();

                  if (authDialog.DialogResult == DialogResult.OK) {
                     response["username"] = authDialog.Username;
                     response["password"] = authDialog.Password;
                     response["shouldCancel"] = false;
                     // SetCredentials stores the values through the authentication manager. Empty
                     // username and password remove any saved entry.
                     authData.SetCredentials(authDialog.Username, authDialog.Password);
                  } else {
                     response["shouldCancel"] = true;
                  }

                  foreach (var messageId in pendingRequest.PendingMessageIds) {
                     this.SendResponse(messageId, response);
                  }
               }
            }

            // Ends this thread's message loop, so the STA thread can finish after the dialog
            // closes.
            Application.ExitThread();
         };

         authDialog.Shown += (object s, EventArgs e) => {
            // Covers every id being canceled before the dialog had a handle, a case
            // RemoveMessageIdFromPendingRequest cannot close.
            if (pendingRequest.PendingMessageIds.Count == 0) authDialog.Close();
         };
         authDialog.ShowAsChild(webView.WindowHandle, parentCenter: true);
      }
   }
}
