/*
 * Fetches terms-of-service and privacy-policy data from two policy endpoints, each offered as a
 * blocking call that returns the result object and as an async call that hands it to a callback.
 * Both forms build the same request through RequestFactory.CreatePublicRequest, with an empty
 * SortedList and a null third argument. The returned objects parse their JSON only when a getter
 * is first called, and keep the parsed result for later calls. The first version reads the fixed
 * keys "policy" and "policy2". The V3 version turns every top-level key into a named entry.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using LitJson;
using BackEnd.Utils;
using Api;
using DebugLogging;
using RequestBuilders;

namespace BackEnd.Functions
{
    public class PolicyFunctions : Singleton<PolicyFunctions>
    {
        /// <summary>
        /// 정책
        /// </summary>
        public void GetPolicy(Backend.BackendCallback<BackendPolicyReturnObject> callback)
        {
            // Async form: the result object goes to the callback instead of being returned, and
            // the final true is passed to the sender unchanged, as in every call here.
            Backend.GetRequestSender().SendRequestAsync<BackendPolicyReturnObject>(RequestFactory.CreatePublicRequest(EndpointRegistry.GetPolicy, new SortedList(), null), callback, true);
        }

        /// <summary>
        /// Blocking form of the same request, returning the sender's result directly.
        /// </summary>
        public BackendPolicyReturnObject GetPolicy()
        {
            return Backend.GetRequestSender().SendRequest<BackendPolicyReturnObject>(RequestFactory.CreatePublicRequest(EndpointRegistry.GetPolicy, new SortedList(), null), true);
        }

        /// <summary>
        /// 정책V3
        /// </summary>
        public void GetPolicyV3(Backend.BackendCallback<BackendPolicyReturnObjectV3> callback)
        {
            Backend.GetRequestSender().SendRequestAsync<BackendPolicyReturnObjectV3>(RequestFactory.CreatePublicRequest(EndpointRegistry.GetPolicyV3, new SortedList(), null), callback, true);
        }

        public BackendPolicyReturnObjectV3 GetPolicyV3()
        {
            return Backend.GetRequestSender().SendRequest<BackendPolicyReturnObjectV3>(RequestFactory.CreatePublicRequest(EndpointRegistry.GetPolicyV3, new SortedList(), null), true);
        }

        /// <summary>
        /// Every string starts as empty, so a field whose key is absent from the JSON reads as ""
        /// rather than null.
        /// </summary>
        public class BackendPolicyItem
        {
            public string terms; //약관
            public string termsURL; //약관URL
            public string privacy; //개인정보취급방침
            public string privacyURL; //개인정보취급방침URL

            /// <summary>
            /// Writes one "name : value" line per field, each ending in a newline.
            /// </summary>
            public override string ToString()
            {
                StringBuilder sb = new StringBuilder();

                sb.AppendLine("terms : " + terms);
                sb.AppendLine("termsURL : " + termsURL);
                sb.AppendLine("privacy : " + privacy);
                sb.AppendLine("privacyURL : " + privacyURL);

                return sb.ToString();
            }

            public BackendPolicyItem()
            {
                terms = string.Empty;
                termsURL = string.Empty;
                privacy = string.Empty;
                privacyURL = string.Empty;
            }
        }

        public class BackendPolicyReturnObject : BackendReturnObject
        {
            /// <summary>
            /// Caches for the parsed "policy" and "policy2" items; null means not parsed yet or the
            /// key was absent.
            /// </summary>
            BackendPolicyItem BackendPolicyItem = null;
            BackendPolicyItem BackendPolicyItemExtra = null;

            /// <summary>
            /// 약관
            /// </summary>
            public BackendPolicyItem GetReturnValueByPolicyItem()
            {
                // Returns null when the request failed. Returns the cached item when one exists.
                // If "policy" is missing, it returns null without caching, so the JSON is checked
                // again on the next call. Any exception is logged and null is returned.
                try
                {
                    if (!IsSuccess()) return null;
                    if (BackendPolicyItem != null) return this.BackendPolicyItem;
                    if (GetJson().ContainsKey("policy"))
                    {
                        BackendPolicyItem = makeBackendPolicyItem(GetJson()["policy"]);
                    }

                    return BackendPolicyItem;
                }
                catch (Exception e)
                {
                    Logger.LogMessage("GetReturnValueByPolicyItem : " + e.Message);
                }

                return null;
            }

            /// <summary>
            /// 약관
            /// </summary>
            public BackendPolicyItem GetReturnValueByExtraPolicyItem()
            {
                try
                {
                    if (!IsSuccess()) return null;
                    if (BackendPolicyItemExtra != null) return this.BackendPolicyItemExtra;
                    // Same flow as GetReturnValueByPolicyItem, but reads the "policy2" key into
                    // its own cache.
                    if (GetJson().ContainsKey("policy2"))
                    {
                        BackendPolicyItemExtra = makeBackendPolicyItem(GetJson()["policy2"]);
                    }

                    return BackendPolicyItemExtra;
                }
                catch (Exception e)
                {
                    Logger.LogMessage("GetReturnValueByExtraPolicyItem : " + e.Message);
                }

                return null;
            }

            /// <summary>
            /// Copies only the keys that are present, so absent ones keep their empty-string
            /// default. A key present with a JSON null value becomes null through the ?. operator.
            /// </summary>
            private BackendPolicyItem makeBackendPolicyItem(JsonData json)
            {
                BackendPolicyItem item = new BackendPolicyItem();

                if (json.ContainsKey("terms"))
                {
                    item.terms = json["terms"]?.ToString();
                }

                if (json.ContainsKey("termsURL"))
                {
                    item.termsURL = json["termsURL"]?.ToString();
                }

                if (json.ContainsKey("privacy"))
                {
                    item.privacy = json["privacy"]?.ToString();
                }

                if (json.ContainsKey("privacyURL"))
                {
                    item.privacyURL = json["privacyURL"]?.ToString();
                }

                return item;
            }
        }

        public class BackendPolicyContent
        {
            public string Title { get; set; } = string.Empty;
            public string Content { get; set; } = string.Empty;
            public string Url { get; set; } = string.Empty;

            public override string ToString()
            {
                return $"Title: {Title}, Content: {Content}, Url: {Url}";
            }

            /// <summary>
            /// A null node yields an item whose three properties are all empty strings. Otherwise
            /// each key is read without a ContainsKey check, and a null value is mapped to ""
            /// through ??.
            /// </summary>
            internal static BackendPolicyContent _FromJson(JsonData json)
            {
                if (json == null)
                    return new BackendPolicyContent();

                return new BackendPolicyContent
                {
                    Title = json["title"]?.ToString() ?? string.Empty,
                    Content = json["content"]?.ToString() ?? string.Empty,
                    Url = json["url"]?.ToString() ?? string.Empty,
                };
            }
        }

        /// <summary>
        /// Both parts start as empty BackendPolicyContent objects, so Terms and Privacy are
        /// non-null unless a caller assigns null.
        /// </summary>
        public class BackendPolicyItemV3
        {
            public BackendPolicyContent Terms { get; set; } = new BackendPolicyContent();
            public BackendPolicyContent Privacy { get; set; } = new BackendPolicyContent();

            public override string ToString()
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendLine("Terms:");
                sb.AppendLine($"    Title: {Terms.Title}");
                sb.AppendLine($"    Content: {Terms.Content}");
                sb.AppendLine($"    Url: {Terms.Url}");

                sb.AppendLine("Privacy:");
                sb.AppendLine($"    Title: {Privacy.Title}");
                sb.AppendLine($"    Content: {Privacy.Content}");
                sb.AppendLine($"    Url: {Privacy.Url}");

                return sb.ToString();
            }

            /// <summary>
            /// Builds Terms and Privacy from the "terms" and "privacy" child nodes. A null node
            /// gives an item whose four strings are all empty.
            /// </summary>
            internal static BackendPolicyItemV3 ParseItem(JsonData json)
            {
                if (json == null)
                    return new BackendPolicyItemV3();

                return new BackendPolicyItemV3
                {
                    Terms = BackendPolicyContent._FromJson(json["terms"]),
                    Privacy = BackendPolicyContent._FromJson(json["privacy"])
                };
            }
        }

        public class BackendPolicyReturnObjectV3 : BackendReturnObject
        {
            /// <summary>
            /// Maps each top-level JSON key to its parsed item; null until the first successful
            /// parse.
            /// </summary>
            private Dictionary<string, BackendPolicyItemV3> policyItems;

            /// <summary>
            /// 정책 항목을 반환합니다.
            /// key: 정책명, value: 약관 항목
            /// </summary>
            public Dictionary<string, BackendPolicyItemV3> GetReturnValueByPolicyItems()
            {
                // A failed request returns null before the cache is touched.
                if (!IsSuccess())
                    return null;

                if (policyItems != null)
                    return policyItems;

                try
                {
                    policyItems = new Dictionary<string, BackendPolicyItemV3>();
                    JsonData json = GetJson();

                    // Each top-level key becomes a dictionary entry. For example,
                    // {"a":{...},"b":{...}} gives two entries, "a" and "b", each parsed by
                    // ParseItem.
                    foreach (string key in json.Keys)
                    {
                        policyItems[key] = BackendPolicyItemV3.ParseItem(json[key]);
                    }

                    return policyItems;
                }
                catch (Exception e)
                {
                    // The exception is logged and null is returned to this caller.
                    Logger.LogMessage("GetReturnValueByPolicyItems: " + e.Message);
                    return null;
                }
            }
        }
    }
}
