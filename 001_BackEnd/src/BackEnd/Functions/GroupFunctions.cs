/*
 * Wraps the group endpoints: it fetches the caller's group and renames a group, optionally sending
 * a leaderboard reset code, in both callback (SendRequestAsync) and blocking (SendRequest) forms.
 * Every Update overload goes through BuildUpdateRequest. That method turns missing fields or
 * thrown exceptions into a SignedRequest describing the error, so the sender always gets a request
 * instead of the caller getting an exception. The constructor wires the Table and Member sub-APIs
 * to their shared singleton instances.
 */
using System;
using System.Collections;
using BackEnd;

using BackEnd.Group;
using BackEnd.Utils;

using Api;
using ApiRequests;
using BackendRequests;
using RequestBuilders;

namespace BackEnd.Functions
{
	public class GroupFunctions : Singleton<GroupFunctions>
	{
        public GroupTableFunctions Table;
        public GroupMemberFunctions Member;

        public void Get(Backend.BackendCallback<BackendMyGroupReturnObject> callback)
        {
            Backend.GetRequestSender().SendRequestAsync<BackendMyGroupReturnObject>(RequestFactory.CreateAuthorizedRequest(EndpointRegistry.GetGroup, null), callback, true);
        }

        public BackendMyGroupReturnObject Get()
        {
            return Backend.GetRequestSender().SendRequest<BackendMyGroupReturnObject>(RequestFactory.CreateAuthorizedRequest(EndpointRegistry.GetGroup, null), true);
        }

		/// <summary>
		/// Table and Member are read from their singletons here, so every GroupFunctions instance
		/// shares the same sub-API objects.
		/// </summary>
		public GroupFunctions()
		{
			Table = Singleton<GroupTableFunctions>.GetInstance;
			Member = Singleton<GroupMemberFunctions>.GetInstance;
		}

        /// <summary>
        /// groupUuid is validated before groupName, so when both are empty the error names only
        /// "groupUuid". resetLeaderboardCode is never checked and is added as given. Any exception
        /// raised while building becomes an exception request for the same endpoint.
        /// </summary>
        private SignedRequest BuildUpdateRequest(string groupUuid, string groupName, string resetLeaderboardCode)
        {
            ApiRequest api = EndpointRegistry.UpdateGroupV1;
            try
            {
                Param param = new Param();

                if (String.IsNullOrEmpty(groupUuid))
                {
                    return RequestFactory.CreateValidationErrorRequest(api, "groupUuid");
                }

                if (String.IsNullOrEmpty(groupName))
                {
                    return RequestFactory.CreateValidationErrorRequest(api, "groupName");
                }

                param.Add("groupUuid", groupUuid);
                param.Add("groupName", groupName);
                param.Add("resetLeaderboardCode", resetLeaderboardCode);

                // The parameters become the request body as a SortedList; no positional URL
                // arguments are passed.
                return RequestFactory.CreateAuthorizedBodyRequest<SortedList>(api, param.GetValue(), null);
            }
            catch (Exception e)
            {
                return RequestFactory.CreateExceptionRequest(api, e);
            }
        }

        /// <summary>
        /// Overloads without a policy pass the literal string "null" as the reset code, not a null
        /// reference.
        /// </summary>
        public void Update(string groupUuid, string groupName, Backend.BackendCallback callback)
		{
            // The lambda only forwards, so the caller's callback receives exactly what the sender
            // produces, including validation or exception results.
            Backend.GetRequestSender().SendRequestAsync<BackendReturnObject>(BuildUpdateRequest(groupUuid, groupName, "null"), afterCallback =>
            {
                callback(afterCallback);
            }, true);
        }

        public void Update(string groupUuid, string groupName, string leaderboardValuePolicy, Backend.BackendCallback callback)
        {
            Backend.GetRequestSender().SendRequestAsync<BackendReturnObject>(BuildUpdateRequest(groupUuid, groupName, leaderboardValuePolicy), afterCallback =>
            {
                callback(afterCallback);
            }, true);
        }

        /// <summary>
        /// Maps the enum to the wire string: None becomes "null", Reset becomes "reset" and
        /// Recalculate becomes "recalculate" (ToString then ToLower). It then delegates to the
        /// string overload.
        /// </summary>
        public void Update(string groupUuid, string groupName, LeaderboardValuePolicy leaderboardValuePolicy, Backend.BackendCallback callback)
        {
            string leaderboardValuePolicySTR = "null";
            if (leaderboardValuePolicy != LeaderboardValuePolicy.None)
            {
                leaderboardValuePolicySTR = leaderboardValuePolicy.ToString().ToLower();
            }

            Update(groupUuid, groupName, leaderboardValuePolicySTR, callback);
        }


        public BackendReturnObject Update(string groupUuid, string groupName)
        {
            return Backend.GetRequestSender().SendRequest<BackendReturnObject>(BuildUpdateRequest(groupUuid, groupName, "null"), true);
        }

        public BackendReturnObject Update(string groupUuid, string groupName, string leaderboardValuePolicy)
        {
            return Backend.GetRequestSender().SendRequest<BackendReturnObject>(BuildUpdateRequest(groupUuid, groupName, leaderboardValuePolicy), true);
        }

        /// <summary>
        /// This is the blocking twin of the enum overload above and uses the same mapping, for
        /// example Recalculate becomes "recalculate".
        /// </summary>
        public BackendReturnObject Update(string groupUuid, string groupName, LeaderboardValuePolicy leaderboardValuePolicy)
        {
            string leaderboardValuePolicySTR = "null";
            if (leaderboardValuePolicy != LeaderboardValuePolicy.None)
            {
                leaderboardValuePolicySTR = leaderboardValuePolicy.ToString().ToLower();
            }

            return Update(groupUuid, groupName, leaderboardValuePolicySTR);
        }


        /// <summary>
        /// None means no policy is sent; the other members are sent as their lowercased names.
        /// </summary>
        public enum LeaderboardValuePolicy
        {
            None,
            Reset,
            Recalculate
        }
	}
}
