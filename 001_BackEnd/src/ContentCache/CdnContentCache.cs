using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.IO;
using System.Text;
using UnityEngine;
using BackEnd.Content;
using BackEnd.Utils;
using LitJson;
using Encryption;
using DebugLogging;

namespace ContentCache
{
    /// <summary>
    /// Cdn 콘텐츠 로컬 캐시
    /// </summary>
    internal class CdnContentCache : Singleton<CdnContentCache>
    {
        [Serializable]
        public class CachedContentEntry
        {
            public string ChartName;
            public string ChartId;
            public string SelectedChartFileId;
            public string CreatedDate;
            public string ContentString;
            public string ExtraData;
        }

        private readonly string CFilePath = string.Empty;
        internal List<CachedContentEntry> entries;
        private AesCipher m_signatureKey = null;

        /// <summary>
        /// False both when the list is null and when it is empty, so callers need only this check.
        /// </summary>
        internal bool HasEntries()
        {
            return entries != null && entries.Count > 0;
        }

        /// <summary>
        /// The cache file path is fixed under Application.persistentDataPath; this constructor
        /// never touches the disk.
        /// </summary>
        public CdnContentCache()
        {
            CFilePath = string.Empty;
            entries = new List<CachedContentEntry>();

            CFilePath = string.Format("{0}/{1}", Application.persistentDataPath, "backend_cdn.dat");

        }

        /// <summary>
        /// Replaces entries with the decrypted file contents. A missing file leaves the current
        /// entries untouched, and so does a read or parse error caught below.
        /// </summary>
        internal void LoadFromDisk()
        {
            // The cipher is created lazily because the signature key comes from app config, which
            // may not be loaded when the singleton is constructed.
            if (m_signatureKey == null)
            {
                m_signatureKey = new AesCipher(BackEnd.Backend.AppConfig.Config.signatureKey);
            }

            // 파일이 없으면 불러오기 불가
            if (File.Exists(CFilePath) == false)
            {
                return;
            }

            using (FileStream fileStream = new FileStream(CFilePath, FileMode.Open, FileAccess.Read))
            {
                // The file holds UTF-8 JSON of the entry list, encrypted as a whole with the
                // signature-key cipher; SaveToDisk writes the same format.
                using (CryptoStream cryptoStream = new CryptoStream(fileStream, m_signatureKey.CreateDecryptor(),
                    CryptoStreamMode.Read))
                {
                    // Only the read and JSON parse are caught; a failure opening the file escapes
                    // to the caller.
                    try
                    {
                        using (StreamReader reader = new StreamReader(cryptoStream, Encoding.UTF8))
                        {
                            entries = JsonMapper.ToObject<List<CachedContentEntry>>(reader.ReadToEnd());
                        }
                    }
                    catch (Exception e)
                    {
                        Logger.LogErrorMessage("fail to load backend_cdn.dat" + "\n" + e.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Appends without checking for an existing ChartId, so adding the same chart twice stores
        /// two entries; RemoveEntry removes only the first match.
        /// </summary>
        internal void AddEntry(ContentItem m_cItem)
        {
            if (entries == null)
            {
                entries = new List<CachedContentEntry>();
            }

            CachedContentEntry item = new CachedContentEntry();
            item.ChartName = m_cItem.chartName;
            item.ChartId = m_cItem.chartId;
            item.SelectedChartFileId = m_cItem.selectedChartFileId;
            item.CreatedDate = m_cItem.createdDate;
            item.ContentString = m_cItem.contentString;
            // contentTag is kept under the name ExtraData and mapped back in ToContentItems.
            item.ExtraData = m_cItem.contentTag;

            entries.Add(item);
        }

        internal bool RemoveEntry(string chartId)
        {
            if (string.IsNullOrEmpty(chartId) || entries == null)
            {
                return false;
            }

            // Reading the count once is fine because the loop returns right after the single
            // RemoveAt.
            int count = entries.Count;

            for (int i = 0; i < count; ++i)
            {
                if (entries[i].ChartId == chartId)
                {
                    entries.RemoveAt(i);
                    return true;
                }
            }

            return false;
        }

        internal void DeleteFile()
        {
            if (File.Exists(CFilePath))
            {
                File.Delete(CFilePath);
            }
        }

        /// <summary>
        /// FileMode.Create truncates the old file, so a save fully replaces it. An empty list is
        /// still written; only a null list skips the save.
        /// </summary>
        internal void SaveToDisk()
        {
            if (m_signatureKey == null)
            {
                m_signatureKey = new AesCipher(BackEnd.Backend.AppConfig.Config.signatureKey);
            }

            // 저장할 목록이 없으면 중단
            if (entries == null)
            {
                return;
            }

            // The writer must be disposed before the crypto and file streams, which the nested
            // usings do, so the final cipher block is flushed.
            using (FileStream fileStream = new FileStream(CFilePath, FileMode.Create, FileAccess.Write))
            {
                using (CryptoStream cryptoStream = new CryptoStream(fileStream, m_signatureKey.CreateEncryptor(),
                    CryptoStreamMode.Write))
                {
                    using (StreamWriter writer = new StreamWriter(cryptoStream, Encoding.UTF8))
                    {
                        writer.Write(JsonMapper.ToJson(entries));
                    }
                }
            }
        }

        /// <summary>
        /// Returns null, not an empty list, when entries is null; each call builds new ContentItem
        /// objects.
        /// </summary>
        internal List<ContentItem> ToContentItems()
        {
            if (entries == null)
            {
                return null;
            }

            List<ContentItem> chartItemList = new List<ContentItem>();
            
            foreach (var item in entries)
            {
                chartItemList.Add(new ContentItem
                {
                    chartName = item.ChartName, 
                    chartId = item.ChartId,
                    selectedChartFileId = item.SelectedChartFileId, 
                    createdDate = item.CreatedDate,
                    contentString = item.ContentString, 
                    contentTag = item.ExtraData
                });
            }
            return chartItemList;
        }
    }
}
