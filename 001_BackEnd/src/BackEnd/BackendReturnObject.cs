using System;
using System.Collections.Generic;
using System.Text;
using LitJson;

namespace BackEnd
{
    /// <summary>
    /// Error codes the SDK itself sets on a BackendReturnObject (its name is the ErrorCode text).
    /// </summary>
    public enum BackendErrorCode
    {
        ClientException,
        ResultParseError,
        UnknonwError,
    }

    /// <summary>
    /// The answer to one backend request: status code, error code, message and the returned JSON
    /// text, with readers for the JSON (raw, and unmarshalled from the typed form
    /// {"S": "text"}, {"N": "1"}, {"M": {...}}, {"L": [...]}, {"BOOL": true}, {"NULL": true}).
    /// </summary>
    public class BackendReturnObject
    {
        internal int StatusCode;
        internal string ErrorCode = string.Empty;
        internal string Message = string.Empty;
        internal string ReturnValue = string.Empty;
        internal string Code;
        internal string ErrorMessage;
        internal string ErrorDataString;
        internal JsonData ErrorData;
        internal string RequestUrl;

        /// <summary>
        /// Parsed forms of ReturnValue, built on first read and dropped by SetReturnValue, so they
        /// never describe older text.
        /// </summary>
        private JsonData json;
        private JsonData flattenJson;

        /// <summary>
        /// Any 2xx counts as success; the 0 left by Clear does not.
        /// </summary>
        public bool IsSuccess() => StatusCode >= 200 && StatusCode < 300;

        public string GetStatusCode() => StatusCode.ToString();
        public string GetErrorCode() => ErrorCode;
        public string GetMessage() => Message;
        public string GetReturnValue() => ReturnValue;
        public string GetErrorMessage() => ErrorMessage;
        public JsonData GetErrorData() => ErrorData;

        /// <summary>The returned JSON as it came; null when there is none.</summary>
        public JsonData GetReturnValuetoJSON()
        {
            // Parsed once and cached. Empty text gives null. A parse failure throws and caches
            // nothing, so the next call parses again.
            if (json == null && !string.IsNullOrEmpty(ReturnValue))
            {
                json = JsonMapper.ToObject(ReturnValue);
            }
            return json;
        }

        public JsonData GetJson() => GetReturnValuetoJSON();

        /// <summary>The returned JSON with every typed value replaced by the plain value.</summary>
        public JsonData GetFlattenJSON()
        {
            // Built from the parsed JSON once and cached with it; null while there is no JSON.
            if (flattenJson == null && GetReturnValuetoJSON() != null)
            {
                flattenJson = Unmarshal(GetReturnValuetoJSON());
            }
            return flattenJson;
        }

        public JsonData GetUnmarshalledJson() => GetFlattenJSON();

        public JsonData GetJsonRows() => GetJson()["rows"];

        public JsonData GetUnmarshalledJsonRows() => GetUnmarshalledJson()["rows"];

        /// <summary>The key to pass for the next page; empty when there is no next page.</summary>
        public string FirstKeystring()
        {
            var value = GetReturnValuetoJSON();
            // The key comes back as JSON text, not the bare value, so a string key abc is returned
            // as "abc" with its quotes.
            if (value == null || !value.IsObject || !value.ContainsKey("firstKey") || value["firstKey"] == null)
            {
                return string.Empty;
            }
            return value["firstKey"].ToJson();
        }

        public string LastEvaluatedKeyString()
        {
            var value = GetReturnValuetoJSON();
            if (value == null || !value.IsObject || !value.ContainsKey("LastEvaluatedKey") || value["LastEvaluatedKey"] == null)
            {
                return string.Empty;
            }
            return value["LastEvaluatedKey"].ToJson();
        }

        /// <summary>Turns typed JSON into plain JSON; other values are copied as they are.</summary>
        internal static JsonData Unmarshal(JsonData data)
        {
            if (data == null)
            {
                return null;
            }
            // Arrays are rebuilt item by item, so typed values inside a list are unwrapped too.
            if (data.IsArray)
            {
                var list = new JsonData();
                list.SetJsonType(JsonType.Array);
                foreach (JsonData item in data)
                {
                    list.Add(Unmarshal(item));
                }
                return list;
            }
            if (!data.IsObject)
            {
                return data;
            }
            // Only an object with exactly one key can be a typed value. An object whose one key is
            // no type tag, or that has more keys, is copied key by key, e.g.
            // {"lv":{"N":"3"},"nm":{"S":"a"}} gives {"lv":3,"nm":"a"}.
            if (data.Count == 1)
            {
                foreach (var key in data.Keys)
                {
                    var value = data[key];
                    switch (key)
                    {
                        case "S":
                            return new JsonData(value?.ToString());
                        case "N":
                            return ToNumber(value?.ToString());
                        case "BOOL":
                            // Takes a JSON boolean as it is or parses its text, so "true" works;
                            // other text makes bool.Parse throw.
                            return value != null && value.IsBoolean ? value : new JsonData(bool.Parse(value.ToString()));
                        case "NULL":
                            // Becomes a C# null, so a map key with a NULL value holds null.
                            return null;
                        case "M":
                            // The payload of M and L is unwrapped again: L through the array
                            // branch, M through the key-by-key copy.
                            return Unmarshal(value);
                        case "L":
                            return Unmarshal(value);
                    }
                }
            }
            var map = new JsonData();
            map.SetJsonType(JsonType.Object);
            foreach (var key in data.Keys)
            {
                map[key] = Unmarshal(data[key]);
            }
            return map;
        }

        private static JsonData ToNumber(string text)
        {
            if (long.TryParse(text, out long l))
            {
                // Whole numbers that fit an int stay int, larger ones become long: "42" gives int
                // 42, "3000000000" a long. Anything else is read as double with the invariant
                // culture, so "1.5" parses the same on every locale and non-numeric text throws.
                return l >= int.MinValue && l <= int.MaxValue ? new JsonData((int)l) : new JsonData(l);
            }
            return new JsonData(double.Parse(text, System.Globalization.CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// This check is case-sensitive; the device check below ignores case.
        /// </summary>
        public bool IsBadAccessTokenError() =>
            StatusCode == 401 && Message != null && Message.Contains("accessToken");

        public bool IsDeviceBlockError() =>
            StatusCode == 403 && Message != null && Message.IndexOf("device", StringComparison.OrdinalIgnoreCase) >= 0;

        /// <summary>
        /// Matches on the error code text alone too, whatever the status.
        /// </summary>
        public bool IsClientRequestFailError() =>
            StatusCode == 408 || ErrorCode == "ConnectionError" || ErrorCode == "HttpRequestException";

        public bool IsTooManyRequestError() => StatusCode == 429;

        /// <summary>
        /// All three must match exactly, message text included.
        /// </summary>
        public bool IsTooManyRequestByLocalError() =>
            StatusCode == 403 && ErrorCode == "Forbidden" && Message == "403 Forbidden by Local";

        public bool IsMaintenanceError() => StatusCode == 503;

        /// <summary>
        /// Includes 503, so a maintenance answer also counts as a server error.
        /// </summary>
        public bool IsServerError() => StatusCode >= 500;

        internal void SetStatusCode(int statusCode) => StatusCode = statusCode;
        internal void SetErrorCode(string errorCode) => ErrorCode = errorCode;
        internal void SetMessage(string message) => Message = message;

        internal void SetReturnValue(string returnValue)
        {
            ReturnValue = returnValue;
            // The cached parses belong to the old text and would go stale.
            json = null;
            flattenJson = null;
        }

        internal void ClearReturnValue() => SetReturnValue(string.Empty);

        internal void Clear()
        {
            // RequestUrl is left as it is.
            StatusCode = 0;
            ErrorCode = string.Empty;
            Message = string.Empty;
            Code = null;
            ErrorMessage = null;
            ErrorDataString = null;
            ErrorData = null;
            ClearReturnValue();
        }

        /// <summary>A copy holding the same status and JSON text, read afresh.</summary>
        internal object CloneJsonString()
        {
            // MemberwiseClone would share the cached JsonData trees; clearing them makes the copy
            // parse its own. ErrorData is still shared.
            var copy = (BackendReturnObject)MemberwiseClone();
            copy.json = null;
            copy.flattenJson = null;
            return copy;
        }

        public override string ToString()
        {
            var builder = new StringBuilder();
            builder.Append("StatusCode : ").Append(StatusCode).AppendLine();
            builder.Append("ErrorCode : ").Append(ErrorCode).AppendLine();
            builder.Append("Message : ").Append(Message).AppendLine();
            if (!string.IsNullOrEmpty(ReturnValue))
            {
                builder.Append("ReturnValue : ").Append(ReturnValue).AppendLine();
            }
            return builder.ToString();
        }
    }
}
