/*
 * Builds one shared T with new T() on first GetInstance read, then returns that instance.
 */
namespace BackEnd.Utils
{
    using System;

    public class Singleton<T> where T : class, new()
    {
        private static readonly Lazy<T> instance = new Lazy<T>(() => new T());
        public static T GetInstance
        {
            get
            {
                return instance.Value;
            }
        }
    }
}
