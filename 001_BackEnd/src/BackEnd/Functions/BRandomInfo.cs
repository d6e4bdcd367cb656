/*
 * Wraps Backend.NewFunctions.RandomLookup in instance methods that list lookup tables and set,
 * delete or read entries by RandomType and uuid. Each operation has two forms. One returns the
 * library's BackendReturnObject directly; the other returns nothing and passes the result to a
 * callback the caller supplies. No method keeps state, checks arguments or changes results, and
 * every argument is forwarded unchanged except the type, which is cast from RandomType to
 * RandomLookupType.
 */
namespace BackEnd.Functions
{ 
    /// <summary>
    /// Derives from Utils.Singleton with its own type as the type argument, and declares no fields,
    /// so every call depends only on its arguments.
    /// </summary>
    public class BRandomInfo : Utils.Singleton<BRandomInfo>
    {
        public BackendReturnObject GetRandomDataTableList()
        {
            return Backend.NewFunctions.RandomLookup.GetRandomLookupList();
        }
        /// <summary>
        /// The lambda wraps the caller's callback and hands the result straight through. A null
        /// callback is not rejected here; the wrapper throws NullReferenceException only when it is
        /// invoked. Every callback overload in this class wraps the same way.
        /// </summary>
        public void GetRandomDataTableList(Backend.BackendCallback callback)
        {
            Backend.NewFunctions.RandomLookup.GetRandomLookupList(afterCallback => callback(afterCallback));
        }

        /// <summary>
        /// The enum cast converts by underlying numeric value, not by member name, so RandomType
        /// and RandomLookupType must keep matching values. A RandomType value with no
        /// RandomLookupType counterpart still passes through without an exception.
        /// </summary>
        public BackendReturnObject SetRandomData(RandomType randomType, string uuid, int value)
        {
            return Backend.NewFunctions.RandomLookup.ChangeMyRandomLookup((RandomLookupType)randomType, uuid, value);
        }

        public void SetRandomData(RandomType randomType, string uuid, int value , Backend.BackendCallback callback)
        {
            Backend.NewFunctions.RandomLookup.ChangeMyRandomLookup((RandomLookupType)randomType, uuid, value, afterCallback => callback(afterCallback));
        }

        /// <summary>
        /// Overload choice follows the static type of value: SetRandomData(t, id, 5) binds to the
        /// int form, while 5L binds to long, 5f to float and 5.0 to double, so a literal's suffix
        /// decides which library overload receives it.
        /// </summary>
        public BackendReturnObject SetRandomData(RandomType randomType, string uuid, long value)
        {
            return Backend.NewFunctions.RandomLookup.ChangeMyRandomLookup((RandomLookupType)randomType, uuid, value);
        }

        public void SetRandomData(RandomType randomType, string uuid, long value, Backend.BackendCallback callback)
        {
            Backend.NewFunctions.RandomLookup.ChangeMyRandomLookup((RandomLookupType)randomType, uuid, value, afterCallback => callback(afterCallback));
        }

        public BackendReturnObject SetRandomData(RandomType randomType, string uuid, float value)
        {
            return Backend.NewFunctions.RandomLookup.ChangeMyRandomLookup((RandomLookupType)randomType, uuid, value);
        }

        public void SetRandomData(RandomType randomType, string uuid, float value, Backend.BackendCallback callback)
        {
            Backend.NewFunctions.RandomLookup.ChangeMyRandomLookup((RandomLookupType)randomType, uuid, value, afterCallback => callback(afterCallback));
        }

        public BackendReturnObject SetRandomData(RandomType randomType, string uuid, double value)
        {
            return Backend.NewFunctions.RandomLookup.ChangeMyRandomLookup((RandomLookupType)randomType, uuid, value);
        }

        public void SetRandomData(RandomType randomType, string uuid, double value, Backend.BackendCallback callback)
        {
            Backend.NewFunctions.RandomLookup.ChangeMyRandomLookup((RandomLookupType)randomType, uuid, value, afterCallback => callback(afterCallback));
        }

        public BackendReturnObject DeleteRandomData(RandomType randomType, string uuid)
        {
            return Backend.NewFunctions.RandomLookup.DeleteMyRandomLookup((RandomLookupType)randomType, uuid);
        }

        public void DeleteRandomData(RandomType randomType, string uuid, Backend.BackendCallback callback)
        {
            Backend.NewFunctions.RandomLookup.DeleteMyRandomLookup((RandomLookupType)randomType, uuid, afterCallback => callback(afterCallback));
        }

        /// <summary>
        /// pivot takes its type from the overload, while gap and count are int in every form. All
        /// three are passed on with no range check, so zero or negative values reach the library as
        /// given.
        /// </summary>
        public BackendReturnObject GetRandomData(RandomType randomType, string uuid, int pivot, int gap, int count)
        {
            return Backend.NewFunctions.RandomLookup.GetRandomLookup((RandomLookupType)randomType, uuid, pivot, gap, count);
        }

        public void GetRandomData(RandomType randomType, string uuid, int pivot, int gap, int count, Backend.BackendCallback callback)
        {
            Backend.NewFunctions.RandomLookup.GetRandomLookup((RandomLookupType)randomType, uuid, pivot, gap, count, afterCallback => callback(afterCallback));
        }


        public BackendReturnObject GetRandomData(RandomType randomType, string uuid, long pivot, int gap, int count)
        {
            return Backend.NewFunctions.RandomLookup.GetRandomLookup((RandomLookupType)randomType, uuid, pivot, gap, count);
        }

        public void GetRandomData(RandomType randomType, string uuid, long pivot, int gap, int count, Backend.BackendCallback callback)
        {
            Backend.NewFunctions.RandomLookup.GetRandomLookup((RandomLookupType)randomType, uuid, pivot, gap, count, afterCallback => callback(afterCallback));
        }


        /// <summary>
        /// A float pivot such as 1.5f binds here, and a double such as 1.5 binds to the double form
        /// below, so the declared type of the argument sets the precision that reaches the library.
        /// </summary>
        public BackendReturnObject GetRandomData(RandomType randomType, string uuid, float pivot, int gap, int count)
        {
            return Backend.NewFunctions.RandomLookup.GetRandomLookup((RandomLookupType)randomType, uuid, pivot, gap, count);
        }

        public void GetRandomData(RandomType randomType, string uuid, float pivot, int gap, int count, Backend.BackendCallback callback)
        {
            Backend.NewFunctions.RandomLookup.GetRandomLookup((RandomLookupType)randomType, uuid, pivot, gap, count, afterCallback => callback(afterCallback));
        }

        public BackendReturnObject GetRandomData(RandomType randomType, string uuid, double pivot, int gap, int count)
        {
            return Backend.NewFunctions.RandomLookup.GetRandomLookup((RandomLookupType)randomType, uuid, pivot, gap, count);
        }

        public void GetRandomData(RandomType randomType, string uuid, double pivot, int gap, int count, Backend.BackendCallback callback)
        {
            Backend.NewFunctions.RandomLookup.GetRandomLookup((RandomLookupType)randomType, uuid, pivot, gap, count, afterCallback => callback(afterCallback));
        }
    }
}
