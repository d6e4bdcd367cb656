using System;
using System.IO;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;


namespace MOwc5CUZOGT353QUwBn
{
    /// <summary>
    /// Keeps string pairs in memory and writes them to a single encrypted file. Load must run
    /// before Save, because Load is the only place adapter is assigned and Save needs it.
    /// </summary>
    internal class SWCRJaUtcov66oiveLC : BackEnd.Util.Singleton<SWCRJaUtcov66oiveLC>
    {
        /// <summary>
        /// 파일 경로입니다.
        /// persistenetDataPath + fileName
        /// </summary>
        private readonly string filePath;
        /// <summary>
        /// 최대한 간단한 키, 밸류 저장 방식으로 구현하기 위해 딕셔너리를 사용합니다.
        /// </summary>
        private Dictionary<string, string> keyValues;
        /// <summary>
        /// 암호화를 도와주는 어댑터 클래스입니다.
        /// </summary>
        private CipherKeyProvider adapter;

        public SWCRJaUtcov66oiveLC()
        {
            filePath = string.Empty;
            keyValues = new Dictionary<string, string>();

            filePath = string.Format("{0}/{1}", Application.persistentDataPath, "backend.dat");
        }

        /// <summary>
        /// key,value 쌍을 저장하거나 변경합니다.
        /// </summary>
        /// <param name="key">데이터를 조회하는 기준이 되는 문자열</param>
        /// <param name="value">저장할 데이터</param>
        internal void SetValue(string key, string value)
        {
            if (keyValues == null)
            {
                keyValues = new Dictionary<string, string>();
            }
            // Indexer assignment adds a new key or overwrites an existing one, and nothing is
            // written to disk until Save runs.
            keyValues[key] = value;
        }

        /// <summary>
        /// 딕셔너리에서 키, 밸류를 쌍으로 저장된 데이터를 삭제합니다.
        /// </summary>
        /// <param name="key">데이터를 조회하는 기준이 되는 문자열</param>
        internal void RemoveValue(string key)
        {
            if (keyValues == null)
            {
                throw new Exception("backend.dat not initialize");
            }

            // A missing key only logs a warning and returns instead of throwing.
            if (!keyValues.ContainsKey(key))
            {
                Debug.LogWarning(key + " is not exist");
                return;
            }

            if (!keyValues.Remove(key))
            {
                Debug.LogWarning(key + " is not exist");
                return;
            }
        }
        
        /// <summary>
        /// keyValue를 파일에 저장합니다.
        /// </summary>
        internal void Save()
        {
            if (keyValues == null)
            {
                return;
            }

            // FileMode.Create truncates any earlier file, so every save rewrites the whole
            // dictionary.
            using (var fileStream = new FileStream(filePath, FileMode.Create, FileAccess.Write))
            {
                // The nested usings dispose innermost first. The writer flushes into cryptoStream,
                // then the cryptoStream's disposal writes its final block before the file closes.
                // The writer leaves its stream open so that closing it stays with the outer using.
                using (var cryptoStream = new CryptoStream(fileStream, adapter.DuO1n7kLm2(), CryptoStreamMode.Write))
                {
                    using (var writer = new BinaryWriter(cryptoStream, Encoding.UTF8, true))
                    {
                        // The layout is an Int32 count, then for each entry the length-prefixed
                        // UTF-8 key, a bool flag, and the value only when the flag is true. For
                        // example, {"a":"x","b":null} is written as 2, "a", true, "x", "b", false.
                        writer.Write(keyValues.Count);
                        foreach (var pair in keyValues)
                        {
                            writer.Write(pair.Key);
                            writer.Write(pair.Value != null);
                            if (pair.Value != null)
                            {
                                writer.Write(pair.Value);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 파일로부터 keyValue를 로드합니다.
        /// </summary>
        /// <param name="cipherKey">암호화에 사용할 키</param>
        internal void Load(string cipherKey)
        {
            // adapter is replaced on every call, so the key passed here is also the one later Save
            // calls use.
            adapter = new CipherKeyProvider(cipherKey);
            if (!File.Exists(filePath))
            {
                // When no file exists, the current entries are left as they are.
                return;
            }

            using (var fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
            {
                using (var cryptoStream = new CryptoStream(fileStream, adapter.EWZ1yEBBGT(), CryptoStreamMode.Read))
                {
                    using (var reader = new BinaryReader(cryptoStream, Encoding.UTF8, true))
                    {
                        try
                        {
                            // Entries are read into a fresh dictionary that replaces keyValues
                            // only after all of them are read, so a failure partway keeps the
                            // previous contents.
                            var count = reader.ReadInt32();
                            var loaded = new Dictionary<string, string>();
                            for (var i = 0; i < count; i++)
                            {
                                var key = reader.ReadString();
                                // The reads must follow Save's order exactly: key, then flag, then
                                // the value only if the flag was true.
                                loaded[key] = reader.ReadBoolean() ? reader.ReadString() : null;
                            }
                            keyValues = loaded;
                        }
                        catch (Exception e)
                        {
                            // Failures are only logged, so callers get no signal that the load did
                            // not take effect.
                            Debug.Log("fail to load backend.dat\n" + e.Message);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 문자열로 데이터를 조회합니다.
        /// </summary>
        /// <param name="key">데이터를 조회하는 기준이 되는 문자열</param>
        /// <returns>찾은 경우 데이터, 없는 경우 string.empty</returns>
        internal string GetValue(string key)
        {
            if (keyValues == null)
            {
                return string.Empty;
            }

            // A missing key and a key stored with an empty string both return string.Empty, while
            // a key stored as null returns null.
            if (!keyValues.ContainsKey(key))
            {
                return string.Empty;
            }

            return keyValues[key];
        }
    }
}
