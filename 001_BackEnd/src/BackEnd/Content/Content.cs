/*
 * Models chart content returned by the backend and the table of charts that lists them.
 * ContentItem keeps one chart's raw JSON text in contentString and parses it only when one of its
 * two JsonData properties is first read. BackendContentReturnObject holds the loaded ContentItem
 * list and builds a dictionary keyed by chartId on first request. ContentTableItem is built from
 * one JSON row. BackendContentTableReturnObject turns every unmarshalled row of a successful
 * response into a ContentTableItem.
 */
using System;
using System.Collections.Generic;
using DebugLogging;

using LitJson;

namespace BackEnd.Content {
    public class ContentItem {
        /// <summary>
        /// Internal, so only this assembly sets it; the copy constructor carries it over, but
        /// ToString leaves it out.
        /// </summary>
        internal string contentTag;
        public string chartName;
        public string chartId;
        public string createdDate;
        /// <summary>
        /// Raw JSON text that both parsed views read from. Setting it again does not clear a view
        /// that has already been parsed, so that view keeps returning the old parse.
        /// </summary>
        public string contentString { get; internal set; }
        public string selectedChartFileId;

        public string errorString;

        /// <summary>
        /// Parse caches: each stays null until its property is first read and is then reused.
        /// </summary>
        private JsonData _contentJson;
        private LitJson.JsonData _contentJsonByGalvovelLitJson;

        public ContentItem() {
            contentJson = null;
            contentJsonByGalvovelLitJson = null;
        }

        /// <summary>
        /// Copies the plain fields and the raw string but not the parse caches, so the copy parses
        /// contentString again on first access instead of sharing JsonData objects with the source.
        /// </summary>
        public ContentItem(ContentItem contentItem) {
            contentJson = null;
            contentJsonByGalvovelLitJson = null;
            chartName = contentItem.chartName;
            chartId = contentItem.chartId;
            createdDate = contentItem.createdDate;
            selectedChartFileId = contentItem.selectedChartFileId;
            errorString = contentItem.errorString;
            contentTag = contentItem.contentTag;
            contentString = contentItem.contentString;
        }

        public ContentItem GetCopy() {
            return new ContentItem(this);
        }

        public JsonData contentJson { 
            get {
                // Parses only on the first read; later reads return the same JsonData object, so
                // changes made to it are seen by every later reader of this item.
                if (_contentJson == null) {
                    _contentJson = JsonMapper.ToObject(contentString);
                }
                return _contentJson;
            }
            private set {
                _contentJson = value;
            }
        }

        public LitJson.JsonData contentJsonByGalvovelLitJson {
            get {
                // A separate cache from contentJson, so reading both properties parses
                // contentString twice and gives two independent objects.
                if (_contentJsonByGalvovelLitJson == null) {
                    _contentJsonByGalvovelLitJson = LitJson.JsonMapper.ToObject(contentString);
                }
                return _contentJsonByGalvovelLitJson;
            }
            private set {
                _contentJsonByGalvovelLitJson = value;
            }
        }


        public override string ToString() {
            var sb = new System.Text.StringBuilder();
            sb.AppendLine("chartName : " + chartName);
            sb.AppendLine("chartId : " + chartId);
            sb.AppendLine("createdDate : " + createdDate);
            sb.AppendLine("selectedChartFileId : " + selectedChartFileId);
            // The errorString line is added only when it has text, so successful items print five
            // lines.
            if (string.IsNullOrEmpty(errorString) == false) {
                sb.AppendLine("errorString : " + errorString);
            }
            sb.AppendLine("contentString : " + contentString);
            return sb.ToString();
        }
    }

    public class BackendContentReturnObject : BackendReturnObject {
        internal Dictionary<string, ContentItem> contentsByChartId;

        internal Dictionary<string, ContentItem> contentsByChartName;

        internal List<ContentItem> contentList;

        /// <summary>
        /// Returns null while contentList is unset. After the first build it returns the same
        /// cached dictionary on every call, even if contentList changes later. Values are copies,
        /// so editing them does not touch the items in contentList.
        /// </summary>
        public Dictionary<string, ContentItem> GetContentDictionarySortByChartId() {
            if (contentList == null) {
                return null;
            }

            if (contentsByChartId != null) {
                return contentsByChartId;
            }

            contentsByChartId = new Dictionary<string, ContentItem>();
            foreach (var item in contentList) {
                // Dictionary.Add throws on a repeated chartId, so chart ids in contentList must be
                // distinct.
                contentsByChartId.Add(item.chartId, item.GetCopy());
            }

            return contentsByChartId;
        }

        /// <summary>
        /// The true flag makes any call a compile error, and EditorBrowsable Never hides the method
        /// from editor suggestions.
        /// </summary>
        [System.Obsolete("This Function is Deprecated. Please use GetContentDictionarySortByChartId instead.", true)]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
        public Dictionary<string, ContentItem> GetContentDictionarySortByChartName() {
            if (contentList == null) {
                return null;
            }

            if (contentsByChartName != null) {
                return contentsByChartName;
            }

            contentsByChartName = new Dictionary<string, ContentItem>();
            foreach (var item in contentList) {
                // A repeated name falls back to the chartId as key. For example, two items named
                // "Weapon" with ids "1" and "2" give keys "Weapon" and "2".
                if (contentsByChartName.ContainsKey(item.chartName)) {
                    contentsByChartName.Add(item.chartId, item.GetCopy());
                }
                else {
                    contentsByChartName.Add(item.chartName, item.GetCopy());
                }
            }

            return contentsByChartName;
        }

        /// <summary>
        /// Returns the internal list itself, which may be null, so changes made by the caller alter
        /// this object's state.
        /// </summary>
        public List<ContentItem> GetContentList() {
            return contentList;
        }

        public BackendContentReturnObject() {
            contentsByChartId = null;
            contentsByChartName = null;
            contentList = null;
        }
    }

    public class ContentTableItem {
        public string chartName;
        public string chartId;
        public string chartExplain;
        public string selectedChartFileId;
        public string createdDate;

        public override string ToString() {
            var sb = new System.Text.StringBuilder();
            sb.AppendLine("chartName: " + chartName);
            sb.AppendLine("chartId: " + chartId);
            sb.AppendLine("chartExplain: " + chartExplain);
            sb.AppendLine("selectedChartFileId: " + selectedChartFileId);
            sb.AppendLine("createdDate: " + createdDate);
            return sb.ToString();
        }

        /// <summary>
        /// Reads chartName, chartId, chartExplain and createdDate directly from the row, so each of
        /// these must be present. Only selectedChartFileId is optional and becomes "" when absent.
        /// </summary>
        public ContentTableItem(LitJson.JsonData jsonData) {
            chartName = jsonData["chartName"].ToString();
            chartId = jsonData["chartId"].ToString();
            chartExplain = jsonData["chartExplain"].ToString();
            selectedChartFileId = jsonData.ContainsKey("selectedChartFileId") ? jsonData["selectedChartFileId"].ToString() : "";
            createdDate = jsonData["createdDate"].ToString();
        }
    }

    public class BackendContentTableReturnObject : BackendReturnObject {
        /// <summary>
        /// Builds a new list on every call with no caching. A failed response yields an empty list.
        /// </summary>
        public List<ContentTableItem> GetContentTableItemList() {
            List<ContentTableItem> contentTableItemList = new List<ContentTableItem>();
            try {
                if (IsSuccess() == false) {
                    return contentTableItemList;
                }

                if (contentTableItemList.Count > 0) {
                    return contentTableItemList;
                }

                // A row that cannot be converted throws here; the catch logs the message and the
                // method returns only the rows added before it.
                foreach (LitJson.JsonData item in GetUnmarshalledJsonRows()) {
                    contentTableItemList.Add(new ContentTableItem(item));
                }
            }
            catch (Exception e) {
                Logger.LogMessage("GetContentTableItemList : " + e.Message);
            }

            return contentTableItemList;
        }
    }
}
