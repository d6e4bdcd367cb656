/*
 * Fetches one page of the backend's group list, either synchronously or through a callback. Every
 * Get overload builds its request through the private builder, which clamps the page size and can
 * append a continuation key. Overloads without a key request the first page, and the parameterless
 * ones ask for the maximum of 100. No state is kept between calls, so each page must be asked for
 * with its key explicitly.
 */
using Api;
using ApiRequests;
using BackendRequests;
using BackEnd.Group;
using BackEnd.Utils;
using RequestBuilders;

namespace BackEnd.Functions
{
    public class GroupTableFunctions : Singleton<GroupTableFunctions>
    {
        private SignedRequest getGroupListURL(int limit, LastEvaluatedKey lastEvaluatedKey)
        {
            ApiRequest param = EndpointRegistry.GetGroupTable;
            try
            {
                // The page size is clamped to the range 1..100. For example, 0 or -5 becomes 1,
                // 250 becomes 100, and 40 stays 40.
                if (limit <= 0) { limit = 1; }
                if (limit > 100) { limit = 100; }

                // The whole query string, starting with "?", is the only format argument passed to
                // the request factory.
                string vs = string.Format("?limit={0}", limit);

                if (lastEvaluatedKey != null)
                {
                    // Unlike the group-member builder, this appends the key's uuid as it is,
                    // without URL encoding.
                    vs += "&LastEvaluatedKey=" + lastEvaluatedKey.uuid;
                }
                
                return RequestFactory.CreateAuthorizedRequest(param, new object[] { vs });
            }
            catch (System.Exception e)
            {
                // Any exception raised while building is returned as an exception request instead
                // of being thrown, so Get still hands the sender a request.
                return RequestFactory.CreateExceptionRequest(param, e);
            }
        }

        public void Get(int limit, LastEvaluatedKey lastEvaluatedKey, Backend.BackendCallback<BackendGroupReturnObject> callback)
        {
            Backend.GetRequestSender().SendRequestAsync(getGroupListURL(limit, lastEvaluatedKey), callback, true);
        }
        public BackendGroupReturnObject Get(int limit, LastEvaluatedKey lastEvaluatedKey)
        {
            return Backend.GetRequestSender().SendRequest<BackendGroupReturnObject>(getGroupListURL(limit, lastEvaluatedKey), true);
        }

        public void Get(int limit, Backend.BackendCallback<BackendGroupReturnObject> callback)
        {
            Backend.GetRequestSender().SendRequestAsync(getGroupListURL(limit, null), callback, true);
        }
        public BackendGroupReturnObject Get(int limit)
        {
            return Backend.GetRequestSender().SendRequest<BackendGroupReturnObject>(getGroupListURL(limit, null), true);
        }

        /// <summary>
        /// Defaults to the upper bound of 100, not the 10 used for group members.
        /// </summary>
        public void Get(Backend.BackendCallback<BackendGroupReturnObject> callback)
        {
            Backend.GetRequestSender().SendRequestAsync(getGroupListURL(100, null), callback, true);
        }
        public BackendGroupReturnObject Get()
        {
            return Backend.GetRequestSender().SendRequest<BackendGroupReturnObject>(getGroupListURL(100, null), true);
        }
    }
}
