/*
 * Wraps cloud-save operations on a named collection: upload, download, delete and listing
 * collection names. Each public pair has a blocking form that returns a BackendReturnObject and a
 * callback form that hands the same object to the callback and returns nothing. Invalid input is
 * not thrown; the validation error is stored in a SignedRequest's LastResult, and that request
 * goes through the same request sender as a valid one. A download takes two steps: an authorized
 * request yields a "result" value, which is then passed to the file downloader to fetch the saved
 * content. Uploads check the collection name first, then the JSON text, and send the parsed object
 * under the body key "contents".
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using LitJson;
using BackEnd.Utils;
using Api;
using ApiRequests;
using BackendRequests;
using DebugLogging;
using RequestBuilders;

namespace BackEnd.Functions
{
    public sealed class CloudSave : Singleton<CloudSave>
    {
        /// <summary>
        /// Builds a 400 reply with ErrorCode "ValidationException" and the same text in Message and
        /// ErrorMessage; used for bad caller input found before any request is built.
        /// </summary>
        private BackendReturnObject MakeValidationExceptionResponse(string message)
        {
            return new BackendReturnObject()
            {
                StatusCode = 400,
                ErrorCode = "ValidationException",
                Message = message,
                ErrorMessage = message
            };
        }

        /// <summary>
        /// Same shape as the validation reply but with ErrorCode "Exception"; used when a server
        /// reply lacks the expected key and when the file download fails.
        /// </summary>
        private BackendReturnObject MakeExceptionResponse(string message)
        {
            return new BackendReturnObject()
            {
                StatusCode = 400,
                ErrorCode = "Exception",
                Message = message,
                ErrorMessage = message
            };
        }

        /// <summary>
        /// Null means the name is usable; a non-null value is the error to report. Callers test for
        /// null, not IsSuccess.
        /// </summary>
        private BackendReturnObject CheckCollectionName(string collectionName)
        {
            if (string.IsNullOrEmpty(collectionName))
            {
                return MakeValidationExceptionResponse("The collection name is empty");
            }

            return null;
        }

        /// <summary>
        /// Always runs synchronously, even for the callback form of Download, so that form still
        /// blocks on this first request. It returns null on success with result set to the reply's
        /// "result" value as a string; otherwise it returns the failing reply and leaves result
        /// empty.
        /// </summary>
        private BackendReturnObject LoadByCollection(ApiRequest protocol, string collectionName, out string result)
        {
            // Set before any check so that every failure path leaves result with a defined value.
            result = string.Empty;
            SignedRequest packet = null;

            BackendReturnObject statusCode = CheckCollectionName(collectionName);
            if (statusCode == null)
            {
                packet = RequestFactory.CreateAuthorizedRequest(protocol, new object[] { collectionName });
            }
            else
            {
                // An invalid name still produces a request carrying the validation error, so it
                // goes through the sender just like a real request.
                packet = new SignedRequest(protocol, null)
                {
                    LastResult = statusCode
                };
            }

            BackendReturnObject BRO = Backend.GetRequestSender().SendRequest<BackendReturnObject>(packet, true);
            if (!BRO.IsSuccess())
            {
                return BRO;
            }
            
            JsonData json = BRO.GetJson();
            // A successful reply without "result" is logged with status 400 and turned into an
            // Exception reply, because there is nothing to hand to the downloader.
            if (!json.ContainsKey("result"))
            {
                BackendReturnObject BromExeption = MakeExceptionResponse("Key does not exist in response json. keyname:result");
                Backend.GetRequestLogger().SendLogRequest(packet, DateTime.Now, 400, BromExeption.Message);
                return BromExeption;
            }
            
            // This string is the address that LoadByIndateFile passes to the file downloader.
            result = json["result"].ToString();

            // Null signals success, matching the convention of CheckCollectionName.
            return null;
        }

        /// <summary>
        /// CloudSave Remove rows with specific collection
        /// </summary>
        /// <returns>Returns BackendReturnObject</returns>
        public BackendReturnObject Delete(string collectionName)
        {
            // A null callback makes RemoveByIndateFile send synchronously and return the sender's
            // reply.
            return RemoveByIndateFile(collectionName, null);
        }

        /// <summary>
        /// CloudSave Remove rows with specific collection
        /// </summary>
        /// <returns>Asynchronously, Returns BackendReturnObject</returns>
        public void Delete(string collectionName, Backend.BackendCallback cbResult)
        {
            RemoveByIndateFile(collectionName, cbResult);
        }

        /// <summary>
        /// A missing name yields a request holding the validation error rather than an authorized
        /// request, so the caller still gets a reply through the normal send path.
        /// </summary>
        private SignedRequest MakeRequestForRemoveByIndateFile(string collectionName)
        {
            ApiRequest protocol = EndpointRegistry.DeleteCloudSave;

            BackendReturnObject validationExceptionBRO = CheckCollectionName(collectionName);
            if (validationExceptionBRO != null)
            {
                return new SignedRequest(protocol, null)
                {
                    LastResult = validationExceptionBRO
                };
            }

            return RequestFactory.CreateAuthorizedRequest(protocol, new object[] { collectionName });
        }
        
        /// <summary>
        /// A null callback chooses the blocking send and returns its reply; otherwise the send is
        /// asynchronous and null is returned. The lambda adapts the generic sender callback to
        /// Backend.BackendCallback.
        /// </summary>
        private BackendReturnObject RemoveByIndateFile(string collectionName, Backend.BackendCallback cbResult)
        {
            SignedRequest packet = MakeRequestForRemoveByIndateFile(collectionName);

            if (cbResult == null)
            {
                return Backend.GetRequestSender().SendRequest<BackendReturnObject>(packet, true);                
            }

            Backend.GetRequestSender().SendRequestAsync<BackendReturnObject>(packet, (BackendReturnObject responseObj) => cbResult(responseObj), true);
            return null;
        }
        
        /// <summary>
        /// CloudSave with indate collection 
        /// </summary>
        /// <returns>Returns BackendReturnObject</returns>
        public BackendReturnObject Download(string collectionName)
        {
            return LoadByIndateFile(collectionName, null);
        }

        /// <summary>
        /// CloudSave with specific collection 
        /// </summary>
        /// <returns>Asynchronously, Returns BackendReturnObject</returns>
        public void Download(string collectionName, Backend.BackendCallback cbResult)
        {
            LoadByIndateFile(collectionName, cbResult);
        }

        /// <summary>
        /// First asks the server for the download address through LoadByCollection, then fetches
        /// the content with the file downloader, using the blocking or the callback form depending
        /// on cbResult.
        /// </summary>
        private BackendReturnObject LoadByIndateFile(string collectionName, Backend.BackendCallback cbResult)
        {
            BackendReturnObject statusCode;
            string content;
            statusCode = LoadByCollection(EndpointRegistry.DownloadCloudSave, collectionName, out content);
            // A non-null status from LoadByCollection means the first step failed; in callback
            // mode that failure goes straight to the callback and the download is not attempted.
            if (statusCode != null && !statusCode.IsSuccess())
            {
                if (cbResult == null)
                {
                    return statusCode;
                }
                cbResult?.Invoke(statusCode);
                return null;
            }

            if (cbResult == null)
            {
                Exception exception = null;
                // Get reports failure by filling exception through ref, and BuildDownloadResult
                // gives that precedence over the returned text.
                string response = Backend.GetFileDownloader().Get(content, ref exception);
                return BuildDownloadResult(response, exception);
            }

            // Both the success and the failure of the asynchronous fetch are routed through
            // BuildDownloadResult, so the callback sees the same reply shapes as the blocking
            // form.
            Backend.GetFileDownloader().GetAsync(
                content,
                (Exception exception, string contentString) => cbResult?.Invoke(BuildDownloadResult(contentString, exception)));
            return null;
        }

        /// <summary>
        /// Any exception wins over the content: it is logged against a new DownloadCloudSave
        /// request, because the original packet is not in scope here, and it becomes an Exception
        /// reply. Otherwise the downloaded text is returned as ReturnValue with status 200.
        /// </summary>
        private BackendReturnObject BuildDownloadResult(string contentString, Exception exception)
        {
            if (exception != null)
            {
                Backend.GetRequestLogger().SendLogRequest(new SignedRequest(EndpointRegistry.DownloadCloudSave, null), DateTime.Now, 400, exception.Message);
                return MakeExceptionResponse(exception.Message);
            }

            return new BackendReturnObject()
            {
                StatusCode = 200,
                Message = "Success",
                ReturnValue = contentString
            };
        }

        /// <summary>
        /// Gets the collection names for setting.
        /// </summary>
        /// <returns>The collection names.</returns>
        public BackendCloudSaveCollectionReturnObject GetCollectionNames()
        {
            return GetCollectionNamesForSetting(null);
        }
        
        /// <summary>
        /// Gets the collection names for setting.
        /// </summary>
        /// <returns>Asynchronously returns the collection names.</returns>
        public void GetCollectionNames(Action<BackendCloudSaveCollectionReturnObject> cbResult)
        {
            GetCollectionNamesForSetting(cbResult);
        }

        /// <summary>
        /// Takes no input, so there is no validation step; a null callback selects the blocking
        /// send.
        /// </summary>
        private BackendCloudSaveCollectionReturnObject GetCollectionNamesForSetting(Action<BackendCloudSaveCollectionReturnObject> cbResult)
        {
            SignedRequest packet = RequestFactory.CreateAuthorizedRequest(EndpointRegistry.GetCloudSaveCollectionNames, null);

            if (cbResult == null)
            {
                return Backend.GetRequestSender().SendRequest<BackendCloudSaveCollectionReturnObject>(packet, true);
            }
            
            Backend.GetRequestSender().SendRequestAsync<BackendCloudSaveCollectionReturnObject>(packet, (BackendCloudSaveCollectionReturnObject responseObj) => cbResult(responseObj), true);
            return null;
        }

        /// <summary>
        /// Checks, in order, that the text is non-empty, that it parses to a JSON object with at
        /// least one member, and that its compact re-serialization fits in 1,048,576 UTF-8 bytes.
        /// For example, "{}" parses but has no values and is rejected; "[1]" makes JObject.Parse
        /// throw and is reported as a parse failure.
        /// </summary>
        private BackendReturnObject CheckJsonObjectValidity(string jsonString, out JObject jsonObject)
        {
            jsonObject = null;
            if (string.IsNullOrEmpty(jsonString))
            {
                return MakeValidationExceptionResponse("The string is empty");
            }

            try
            {
                jsonObject = JObject.Parse(jsonString);
                if (jsonObject == null || !jsonObject.HasValues)
                {
                    return MakeValidationExceptionResponse("The parsed JsonObject is null or Not has values.");
                }

                // The size is measured on the re-serialized object without indentation, so
                // whitespace in the input does not count, while non-ASCII characters count as
                // several bytes each; exactly 1,048,576 bytes is still accepted.
                string jsonSrc = JsonConvert.SerializeObject(jsonObject);
                int srcBytes = Encoding.UTF8.GetByteCount(jsonSrc);
                if (1048576 < srcBytes)
                {
                    return MakeValidationExceptionResponse("The string's byte size is too large.");
                }
            }
            catch
            {
                return MakeValidationExceptionResponse("Failed to parse the string into JSON.");
            }

            return null;
        }

        /// <summary>
        /// The name check runs before the JSON check, and the first failure decides the error. A
        /// valid input becomes the body {"contents": parsedObject}, so the parsed object is sent,
        /// not the caller's original string.
        /// </summary>
        private SignedRequest MakeRequestForUpload(string collectionName, string jsonString)
        {            
            ApiRequest protocol = EndpointRegistry.UploadCloudSave;

            BackendReturnObject statusCode = CheckCollectionName(collectionName);
            if (statusCode != null)
            {
                return new SignedRequest(protocol, null)
                {
                    LastResult = statusCode
                };
            }

            JObject jsonObject = null;
            statusCode = CheckJsonObjectValidity(jsonString, out jsonObject);
            if (statusCode != null)
            {
                return new SignedRequest(protocol, null)
                {
                    LastResult = statusCode
                };
            }

            try
            {
                Param body = new Param();
                body.Add("contents", jsonObject);

                return RequestFactory.CreateAuthorizedBodyRequest<SortedList>(protocol, body.GetValue(), new object[] { collectionName });
            }
            catch (Exception e)
            {
                // An exception while building the body is turned into an exception request instead
                // of escaping to the caller.
                return RequestFactory.CreateExceptionRequest(protocol, e);
            }            
        }

        /// <summary>
        /// Shared by the valid and the error packets, so a callback is invoked even when validation
        /// failed.
        /// </summary>
        private BackendReturnObject SendMakePacketForUpload(SignedRequest packet, Backend.BackendCallback cbResult)
        {
            if (cbResult == null)
            {
                return Backend.GetRequestSender().SendRequest<BackendReturnObject>(packet, true);
            }

            Backend.GetRequestSender().SendRequestAsync<BackendReturnObject>(packet, (BackendReturnObject responseObj) => cbResult(responseObj), true);
            return null;
        }

        private BackendReturnObject UploadByUserId(string collectionName, string jsonString, Backend.BackendCallback cbResult)
        {
            SignedRequest packet = MakeRequestForUpload(collectionName, jsonString);

            return SendMakePacketForUpload(packet, cbResult);
        }

        /// <summary>
        /// CloudSave with dynamic type 
        /// </summary>
        /// <returns>Returns BackendReturnObject</returns>
        /// <param name="jsonString">Json string.</param>
        public BackendReturnObject Upload(string collectionName, string jsonString)
        {
            return UploadByUserId(collectionName, jsonString, null);
        }

        /// <summary>
        /// CloudSave with dynamic type 
        /// </summary>
        /// <returns>Asynchronously Returns BackendReturnObject</returns>
        /// <param name="jsonString">Json string.</param>
        public void Upload(string collectionName, string jsonString, Backend.BackendCallback cbResult)
        {
            UploadByUserId(collectionName, jsonString, cbResult);
        }

        /// <summary>
        /// Turns the Param into a JSON string and then performs the upload through UploadByUserId,
        /// so the string passes the same name and JSON checks as the string overload.
        /// </summary>
        private BackendReturnObject CheckJsonParamValidity(string collectionName, Param param, Backend.BackendCallback cbResult)
        {
            string jsonString = string.Empty;
            BackendReturnObject statusCode = null;
            if (param == null)
            {
                statusCode = MakeValidationExceptionResponse("Param is null");
            }
            else
            {
                try
                {
                    jsonString = param.GetJson();
                }
                catch
                {
                    statusCode = MakeValidationExceptionResponse("Failed to parse a Param into JSON string.");
                }
            }

            // When the Param step fails, the collection name is not checked; the Param error is
            // the one that is reported.
            if (statusCode == null)
            {
                return UploadByUserId(collectionName, jsonString, cbResult);
            }

            // The Param error travels in LastResult and goes through SendMakePacketForUpload so
            // that both overloads still get a reply.
            SignedRequest packet = new SignedRequest(EndpointRegistry.UploadCloudSave, null)
            {
                LastResult = statusCode
            };

            return SendMakePacketForUpload(packet, cbResult);
        }

        /// <summary>
        /// CloudSave with dynamic type 
        /// </summary>
        /// <returns>Returns BackendReturnObject</returns>
        /// <param name="param">Param.</param>
        public BackendReturnObject Upload(string collectionName, Param param)
        {
            return CheckJsonParamValidity(collectionName, param, null);
        }

        /// <summary>
        /// CloudSave with dynamic type 
        /// </summary>
        /// <returns>Asynchronously Returns BackendReturnObject</returns>
        /// <param name="param">Param.</param>
        public void Upload(string collectionName, Param param, Backend.BackendCallback cbResult)
        {
            CheckJsonParamValidity(collectionName, param, cbResult);
        }
    }

    /// <summary>
    /// CloudSave 컬렉션 명 리스트를 반환하는 Return Object 클래스
    /// </summary>
    public sealed class BackendCloudSaveCollectionReturnObject : BackendReturnObject
    {
        /// <summary>
        /// Cache filled by the first successful parse; later calls return this same list instance,
        /// so changes made by a caller are seen on later calls.
        /// </summary>
        List<string> collectionNamelist;

        /// <summary>
        /// BackendReturnObject에 담겨있는 CloudSave Collection 명 리스트를 문자열 리스트 타입으로 반환.
        /// </summary>
        /// <returns>문자열 리스트를 반환.</returns>
        public List<string> GetCollectionNameList()
        {
            // A failed response gives null, not an empty list.
            if (!IsSuccess())
            {
                return null;
            }

            if (collectionNamelist != null)
            {
                return collectionNamelist;
            }

            try
            {
                // ReturnValue is expected to be an object whose "result" is an array of objects.
                // For example, {"result":[{"name":"a"},{"x":1},5]} yields ["a"]: the element
                // without "name" and the non-object element are skipped.
                JObject jsonObj = JObject.Parse (ReturnValue);

                JToken jsonRows;
                if (null == jsonObj || !jsonObj.TryGetValue ("result", out jsonRows))
                {
                    Logger.LogErrorMessage("GetCollectionNameList(). JsonObject is invalid");
                    return null;
                }

                // A missing or non-array "result" is logged and gives null without filling the
                // cache, so a later call parses again.
                if (null == jsonRows || jsonRows.Type != JTokenType.Array)
                {
                    Logger.LogErrorMessage("GetCollectionNameList(). JsonList is invalid");
                    return null;
                }

                JArray jsonArray = jsonRows as JArray;
                collectionNamelist = new List<string>();
                foreach (JToken jobject in jsonArray)
                {
                    if (jobject.Type != JTokenType.Object)
                    {
                        continue;
                    }

                    JObject each = jobject as JObject;

                    JToken colName;
                    if (!each.TryGetValue ("name", out colName))
                    {
                        continue;
                    }

                    collectionNamelist.Add (colName.ToString ());
                }

                return collectionNamelist;
            }
            catch (Exception e)
            {
                Logger.LogErrorMessage("GetCollectionNameList(). Json string converting Exception. Message:" + e.Message);
                return null;
            }
        }
    }
}
