using BackEnd;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using LitJson;

namespace BackEnd.ProbabilityContent
{
    /// <summary>
    /// 확률 컨텐츠 정보 클래스
    /// </summary>
    public class ProbabilityContentItem
    {
        /// <summary>
        /// 확률 컨텐츠 이름
        /// </summary>
        public string probabilityName;

        /// <summary>
        /// 확률 컨텐츠 uuid
        /// </summary>
        public string probabilityId;

        /// <summary>
        /// 현재 선택된 파일 uuid
        /// </summary>
        public string selectedProbabilityFileId;

        /// <summary>
        /// 컨텐츠가 정상적이지 않을 경우 원인 포함
        /// </summary>
        public string errorString;

        /// <summary>
        /// 생성일
        /// </summary>
        public string createdDate;

        internal string probabilityTag;

        /// <summary>
        /// 컨텐츠 정보, 다운로드 하지 않은 경우 null            
        /// </summary>
        public string contentString { get; internal set; }

        /// <summary>
        /// Parsed lazily from contentString on first access and then kept; later changes to
        /// contentString are not reflected.
        /// </summary>
        JsonData _contentJson = null;
        /// <summary>
        /// 컨텐츠 정보, 다운로드 하지 않은 경우 null
        /// </summary>
        public JsonData contentJson
        {
            get
            {
                if (_contentJson == null)
                {
                    // If contentString is null, the content was never downloaded and this parse
                    // does not yield usable JSON.
                    _contentJson = JsonMapper.ToObject(contentString);
                }

                return _contentJson;
            }
            private set
            {
                _contentJson = value;
            }
        }

        /// <summary>
        /// Same lazy cache as contentJson but built with the GalvovelLitJson parser, so both JSON
        /// forms can exist independently.
        /// </summary>
        LitJson.JsonData _contentJsonByGalvovelLitJson = null;
        /// <summary>
        /// 컨텐츠 정보, 다운로드 하지 않은 경우 null
        /// </summary>
        public LitJson.JsonData contentJsonByGalvovelLitJson
        {
            get
            {
                if (_contentJsonByGalvovelLitJson == null)
                {
                    _contentJsonByGalvovelLitJson = LitJson.JsonMapper.ToObject(contentString);
                }

                return _contentJsonByGalvovelLitJson;
            }
            private set
            {
                _contentJsonByGalvovelLitJson = value;
            }
        }

        public ProbabilityContentItem()
        {

        }

        /// <summary>
        /// 확률 컨텐츠 복제
        /// </summary>
        /// <param name="probabilityContentItem"></param>
        public ProbabilityContentItem(ProbabilityContentItem probabilityContentItem)
        {
            // The copy takes only the string fields; the parsed JSON caches are left null and are
            // parsed again from contentString on demand.
            this.probabilityName = probabilityContentItem.probabilityName;
            this.probabilityId = probabilityContentItem.probabilityId;
            this.selectedProbabilityFileId = probabilityContentItem.selectedProbabilityFileId;
            this.errorString = probabilityContentItem.errorString;
            this.createdDate = probabilityContentItem.createdDate;
            this.probabilityTag = probabilityContentItem.probabilityTag;
            this.contentString = probabilityContentItem.contentString;
        }

        /// <summary>
        /// 확률 컨텐츠 복제
        /// </summary>
        public ProbabilityContentItem GetCopy()
        {
            var probabilityContentItem = new ProbabilityContentItem(this);
            return probabilityContentItem;
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("probabilityName : " + probabilityName).AppendLine();
            sb.Append("probabilityId : " + probabilityId).AppendLine();
            sb.Append("selectedProbabilityFileId : " + selectedProbabilityFileId).AppendLine();
            sb.Append("createdDate : " + createdDate).AppendLine();
            sb.Append("contentString : " + contentString).AppendLine();
            if (!string.IsNullOrEmpty(errorString))
            {
                sb.Append("errorString : " + errorString).AppendLine();
            }

            return sb.ToString();
        }
    }

    /// <summary>
    /// 디바이스를 통해 전달되는 CommonReturnObject의 JSON오브젝트 중 JSON 서버 응답 구조 정보를 처리
    /// </summary>
    public class BackendProbabilityContentReturnObject : BackendReturnObject
    {
        /// <summary>
        /// contentItems is filled outside this class; both dictionaries are built from it once and
        /// are not refreshed if it changes afterwards.
        /// </summary>
        internal List<ProbabilityContentItem> contentItems;
        internal Dictionary<string, ProbabilityContentItem> itemsById;
        internal Dictionary<string, ProbabilityContentItem> itemsByName;

        /// <summary>
        /// 확률 컨텐츠 리스트를 가져온다.
        /// </summary>
        /// <returns></returns>
        public List<ProbabilityContentItem> GetProbabilityContentList()
        {
            return contentItems;
        }

        /// <summary>
        /// 확률 컨텐츠 딕셔너리를 probabilityId 기준으로 만들어서 반환한다.
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, ProbabilityContentItem> GetProbabilityContentDictionarySortByProbabilityId()
        {
            // Returns null rather than an empty dictionary when no list has been set.
            if(contentItems == null)
            {                
                return null;
            }

            if (itemsById != null)
            {
                return itemsById;
            }

            itemsById = new Dictionary<string, ProbabilityContentItem>();

            foreach (var probabilityContentItem in contentItems)
            {
                // Dictionary.Add throws on a duplicate or null probabilityId, which would leave
                // itemsById cached but incomplete.
                itemsById.Add(probabilityContentItem.probabilityId, probabilityContentItem);
            }

            return itemsById;

        }

        /// <summary>
        /// 확률 컨텐츠 딕셔너리를 probabilityName 기준으로 만들어서 반환한다.
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, ProbabilityContentItem> GetProbabilityContentDictionarySortByProbabilityName()
        {
            if (contentItems == null)
            {
                return null;
            }

            if (itemsByName != null)
            {
                return itemsByName;
            }

            itemsByName = new Dictionary<string, ProbabilityContentItem>();

            foreach (var probabilityContentItem in contentItems)
            {
                //중복 되는 probabilityName이 생길 수 있으므로 중복이 있는 경우 probabilityId로 딕셔너리를 구성
                if (itemsByName.ContainsKey(probabilityContentItem.probabilityName))
                {
                    // A later item whose name is already used is stored under its probabilityId
                    // instead, so lookups by that name always return the first item in list order.
                    // For example, two items named "box" with ids "a1" and "b2" give keys "box"
                    // and "b2".
                    itemsByName.Add(probabilityContentItem.probabilityId, probabilityContentItem);
                }
                else
                {
                    itemsByName.Add(probabilityContentItem.probabilityName, probabilityContentItem);
                }
                
            }

            return itemsByName;
        }
    }
}
