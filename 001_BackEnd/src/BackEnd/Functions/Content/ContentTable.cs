/*
 * Fetches the content table from the backend, either whole or for one folder, and each way either
 * blocking or with a callback. Every Get overload builds an authorized request from an
 * EndpointRegistry endpoint and hands it to the shared request sender. The folder overloads get
 * their request from CreateFolderRequest first.
 */
using BackEnd.Utils;
using BackEnd.Content;
using Api;
using RequestBuilders;
using BackendRequests;

namespace BackEnd.Functions.Content
{
    public class ContentTable : Singleton<ContentTable>
    {
        public BackEnd.Content.BackendContentTableReturnObject Get()
        {
            // Blocks until the sender returns the typed result; the callback overload below sends
            // the same request without waiting.
            var bro = Backend.GetRequestSender().SendRequest<BackEnd.Content.BackendContentTableReturnObject>(RequestFactory.CreateAuthorizedRequest(EndpointRegistry.GetContentTable, null), true);
            return bro;
        }

        public void Get(Backend.BackendCallback<BackEnd.Content.BackendContentTableReturnObject> backendCallback)
        {
            Backend.GetRequestSender().SendRequestAsync<BackEnd.Content.BackendContentTableReturnObject>(RequestFactory.CreateAuthorizedRequest(EndpointRegistry.GetContentTable, null), backendCallback, true);
        }

        /// <summary>
        /// A null or empty folderId does not throw: it yields a validation-error request naming the
        /// parameter, which the Get overloads still pass to the sender like any other.
        /// </summary>
        SignedRequest CreateFolderRequest(string folderId)
        {
            if (string.IsNullOrEmpty(folderId))
            {
                return RequestFactory.CreateValidationErrorRequest(EndpointRegistry.GetContentTableByFolder, nameof(folderId));
            }
            return RequestFactory.CreateAuthorizedRequest(EndpointRegistry.GetContentTableByFolder, new object[] { folderId });
        }

        public BackEnd.Content.BackendContentTableReturnObject Get(string folderId)
        {
            var bro = Backend.GetRequestSender().SendRequest<BackEnd.Content.BackendContentTableReturnObject>(CreateFolderRequest(folderId), true);
            return bro;
        }

        public void Get(string folderId, Backend.BackendCallback<BackEnd.Content.BackendContentTableReturnObject> backendCallback)
        {
            Backend.GetRequestSender().SendRequestAsync<BackEnd.Content.BackendContentTableReturnObject>(CreateFolderRequest(folderId), backendCallback, true);
        }
    }
}
