/*
 * Models the table of probability entries returned by the backend. ProbabilityTableItem is filled
 * from one JSON row, and BackendProbabilityTableReturnObject converts each unmarshalled row of a
 * successful response into an item, returning an empty list when the response failed.
 */
using System;
using System.Collections.Generic;
using System.Text;
using DebugLogging;
using LitJson;


namespace BackEnd.ProbabilityContent {
    public class ProbabilityTableItem {
        public string probabilityName;
        public string probabilityId;
        public string probabilityExplain;
        public string selectedProbabilityFileId;
        public string createdDate;
        public override string ToString() {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("probabilityName: " + probabilityName);
            sb.AppendLine("probabilityId: " + probabilityId);
            sb.AppendLine("probabilityExplain: " + probabilityExplain);
            sb.AppendLine("selectedProbabilityFileId: " + selectedProbabilityFileId);
            sb.AppendLine("createdDate: " + createdDate);
            return sb.ToString();
        }

        /// <summary>
        /// Reads four keys directly, so each must be present in the row; only
        /// selectedProbabilityFileId is optional and becomes "" when absent.
        /// </summary>
        public ProbabilityTableItem(JsonData jsonData) {
            probabilityName = jsonData["probabilityName"].ToString();
            probabilityId = jsonData["probabilityId"].ToString();
            probabilityExplain = jsonData["probabilityExplain"].ToString();
            selectedProbabilityFileId = jsonData.ContainsKey("selectedProbabilityFileId") ? jsonData["selectedProbabilityFileId"].ToString() : "";
            createdDate = jsonData["createdDate"].ToString();
        }

    }

    public class BackendProbabilityTableReturnObject : BackendReturnObject {
        public List<ProbabilityTableItem> GetProbabilityTableItemList() { 
            List<ProbabilityTableItem> contentTableItemList = new List<ProbabilityTableItem>();
            try {
                if (IsSuccess() == false) {
                    return contentTableItemList;
                }

                if (contentTableItemList.Count > 0) {
                    return contentTableItemList;
                }

                // A new list is built on each call. If a row throws, the message is logged and
                // only the items converted before that row are returned.
                foreach (JsonData jsonData in GetUnmarshalledJsonRows()) {
                    contentTableItemList.Add(new ProbabilityTableItem(jsonData));
                }
            } catch (Exception e) {
                Logger.LogMessage("GetReturnValueByContentTableList : " + e.Message);
            }

            return contentTableItemList;
        } 

    }
}
