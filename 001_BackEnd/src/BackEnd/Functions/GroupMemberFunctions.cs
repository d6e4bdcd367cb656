/*
 * Fetches one page of a named group's members from the backend, either synchronously or through a
 * callback. Every public Get overload goes through the private builder, which turns the group
 * name, page size and optional continuation key into a signed authorized request. The shorter
 * overloads supply no key and a page size of 10. The class keeps no fields of its own.
 */
using Api;
using ApiRequests;
using BackendRequests;
using BackEnd.Group;
using BackEnd.Utils;
using RequestBuilders;
using RequestUtilities;

namespace BackEnd.Functions
{
    public class GroupMemberFunctions : Singleton<GroupMemberFunctions>
    {
        /// <summary>
        /// Builds the request but does not send it. A null or empty group name produces a
        /// validation-error request naming groupName instead of throwing, so callers still get a
        /// request object.
        /// </summary>
        private SignedRequest getGroupMemberURL(string groupName, int limit, LastEvaluatedKey lastEvaluatedKey)
        {
            ApiRequest param = EndpointRegistry.GetGroupMember;
            if (string.IsNullOrEmpty(groupName))
            {
                return RequestFactory.CreateValidationErrorRequest(param, "groupName");
            }
            string vs = string.Empty;
            // The continuation key is URL-encoded and carries its own "&" separator. With no key,
            // the third format argument stays empty and the first page is requested.
            if (lastEvaluatedKey != null)
            {
                vs = "&LastEvaluatedKey=" + RequestHelper.UrlEncode(lastEvaluatedKey.uuid);
            }
            // limit is passed through unchanged here; only the group-list builder clamps it.
            return RequestFactory.CreateAuthorizedRequest(param, new object[] { groupName, limit, vs });
        }
        
        public void Get(string groupName, int limit, LastEvaluatedKey lastEvaluatedKey, Backend.BackendCallback<BackendGroupMemberReturnObject> callback)
        {
            Backend.GetRequestSender().SendRequestAsync(getGroupMemberURL(groupName, limit, lastEvaluatedKey), callback, true);
        }
        public BackendGroupMemberReturnObject Get(string groupName, int limit, LastEvaluatedKey lastEvaluatedKey)
        {
            return Backend.GetRequestSender().SendRequest<BackendGroupMemberReturnObject>(getGroupMemberURL(groupName, limit, lastEvaluatedKey), true);
        }

        public void Get(string groupName, int limit, Backend.BackendCallback<BackendGroupMemberReturnObject> callback)
        {
            Get(groupName, limit, (LastEvaluatedKey)null, callback);
        }
        public BackendGroupMemberReturnObject Get(string groupName, int limit)
        {
            return Get(groupName, limit, (LastEvaluatedKey)null);
        }

        /// <summary>
        /// Uses the default page size of 10 with no continuation key.
        /// </summary>
        public void Get(string groupName, Backend.BackendCallback<BackendGroupMemberReturnObject> callback)
        {
            Get(groupName, 10, (LastEvaluatedKey)null, callback);
        }
        public BackendGroupMemberReturnObject Get(string groupName)
        {
            return Get(groupName, 10, (LastEvaluatedKey)null);
        }
    }
}
