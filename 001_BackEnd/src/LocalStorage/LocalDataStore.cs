/*
 * Keeps string key/value pairs in memory and writes them to one encrypted file in the app's
 * persistent data folder. Load or LoadAsync must run first, because it builds the cipher from the
 * given key that Save and Flush use. If the file exists, it then decrypts and deserializes the
 * file in place of the in-memory dictionary. SetValue, Remove and GetValue only touch the
 * dictionary, and nothing reaches disk until Save or Flush rewrites the whole file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading.Tasks;
using BackEnd.Utils;
using UnityEngine;

namespace LocalStorage
{
    internal class LocalDataStore : Singleton<LocalDataStore>
    {
        /// <summary>
        /// Built in the constructor from Application.persistentDataPath, so every load and save
        /// uses this same single file.
        /// </summary>
        private readonly string filePath;

        /// <summary>
        /// Becomes null if the decoded file holds an object other than a Dictionary&lt;string,
        /// string&gt;, because Load assigns it through an as cast. SetValue then recreates it,
        /// while Remove throws.
        /// </summary>
        private Dictionary<string, string> data;
        /// <summary>
        /// Null until Load or LoadAsync runs, and Save and Flush use it without a null check.
        /// </summary>
        private Encryption.AesCipher cipher;

        public LocalDataStore()
        {
            filePath = string.Empty;
            data = new Dictionary<string, string>();

            filePath = $"{Application.persistentDataPath}/{"backend.dat"}";
        }

        internal void LogLoadSuccess()
        {
            DebugLogging.Logger.LogMessage($"{"backend.dat"} load success");
        }

        internal void SetValue(string key, string value)
        {
            if (this.data == null)
            {
                this.data = new Dictionary<string, string>();
            }
            // The indexer adds a new key or overwrites an existing one, so a repeated key keeps
            // its last value.
            data[key] = value;
        }

        internal void Remove(string key)
        {
            if (this.data == null)
            {
                throw new Exception("backend.dat not initialize");
            }
            // A missing key is only logged and is not treated as an error.
            if (!this.data.ContainsKey(key))
            {
                DebugLogging.Logger.LogMessage($"{key} is not exist");
            }
            else if (!this.data.Remove(key))
            {
                DebugLogging.Logger.LogMessage($"{key} is not exist");
            }
        }

        internal void Save()
        {
            if (data == null)
                return;

            // FileMode.Create truncates any existing file, so each call writes the full
            // dictionary. The serializer writes into the CryptoStream, which encrypts into the
            // file, and disposing it first writes the final block.
            using (FileStream fileStream = new FileStream(filePath, FileMode.Create, FileAccess.Write))
            using (CryptoStream cryptoStream = new CryptoStream(fileStream, cipher.CreateEncryptor(), CryptoStreamMode.Write))
            {
                BinaryFormatter binaryFormatter = new BinaryFormatter();
                binaryFormatter.Serialize(cryptoStream, data);
            };
        }

        internal void Flush()
        {
            if (data == null)
                return;

            using (FileStream fileStream = new FileStream(filePath, FileMode.Create, FileAccess.Write))
            using (CryptoStream cryptoStream = new CryptoStream(fileStream, cipher.CreateEncryptor(), CryptoStreamMode.Write))
            {
                BinaryFormatter binaryFormatter = new BinaryFormatter();
                binaryFormatter.Serialize(cryptoStream, data);
            };
        }

        internal void Load(string signatureKey)
        {
            // The cipher is set before the existence check, so with no file Save still works and
            // data keeps what it already held.
            this.cipher = new Encryption.AesCipher(signatureKey);
            if (!File.Exists(filePath))
                return;

            using (FileStream fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
            using (CryptoStream cryptoStream = new CryptoStream(fileStream, cipher.CreateDecryptor(), CryptoStreamMode.Read))
            {
                try
                {
                    BinaryFormatter binaryFormatter = new BinaryFormatter();
                    // The binder restricts which types the formatter may create while reading the
                    // file (see IsAllowed).
                    binaryFormatter.Binder = new StringDictionaryBinder();
                    data = binaryFormatter.Deserialize(cryptoStream) as Dictionary<string, string>;
                }
                catch
                {
                }
            }
        }

        internal async Task LoadAsync(string signatureKey)
        {
            // Does the same steps as Load but on a thread-pool thread, and assigns cipher and data
            // from there. Unlike Load, it logs the failure message.
            await Task.Run(() =>
            {
                this.cipher = new Encryption.AesCipher(signatureKey);
                if (!File.Exists(filePath))
                    return;

                using (FileStream fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                using (CryptoStream cryptoStream = new CryptoStream(fileStream, cipher.CreateDecryptor(), CryptoStreamMode.Read))
                {
                    try
                    {
                        BinaryFormatter binaryFormatter = new BinaryFormatter();
                        binaryFormatter.Binder = new StringDictionaryBinder();
                        data = binaryFormatter.Deserialize(cryptoStream) as Dictionary<string, string>;
                    }
                    catch (Exception e)
                    {
                        DebugLogging.Logger.LogMessage($"fail to load {"backend.dat"}\n{e.Message}");
                    }
                }
            });
        }

        internal string GetValue(string key)
        {
            if (data == null)
                return string.Empty;

            // A missing key and a null dictionary both return string.Empty, so callers can't tell
            // either from a stored empty string.
            if (!data.ContainsKey(key))
                return string.Empty;

            return data[key];
        }

        private sealed class StringDictionaryBinder : SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                // Type.GetType returns null for a name it can't resolve, and that case is rejected
                // the same way as a disallowed type.
                Type type = Type.GetType($"{typeName}, {assemblyName}");
                if (type == null || !IsAllowed(type))
                    throw new SerializationException($"{typeName} is not allowed");
                return type;
            }

            /// <summary>
            /// Checks arrays by their element type and accepts string, then accepts only
            /// System.Collections.Generic types whose generic arguments all pass. Example:
            /// Dictionary&lt;string,string&gt; passes because both arguments are string, string[]
            /// passes by its element type, and Int32 fails because its namespace is System.
            /// </summary>
            private static bool IsAllowed(Type type)
            {
                if (type.IsArray)
                    return IsAllowed(type.GetElementType());
                if (type == typeof(string))
                    return true;
                if (type.Namespace != "System.Collections.Generic")
                    return false;
                foreach (Type argument in type.GetGenericArguments())
                {
                    if (!IsAllowed(argument))
                        return false;
                }
                return true;
            }
        }
    }
}
