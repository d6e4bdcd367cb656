/*
 * Provides chart lookups through a singleton whose methods all forward to
 * Backend.NewFunctions.DataTable, adjusting arguments only slightly. Most operations come in
 * pairs: one returns a BackendReturnObject directly, and the other takes a Backend.BackendCallback
 * and passes the result on through a relaying lambda. Integer folder ids become strings before
 * they are forwarded, and an omitted chart name becomes an empty string. The class holds no state,
 * so calls can come in any order. Every member is marked Obsolete with its error flag set to true,
 * so any call site fails to compile, and EditorBrowsable Never hides the members from editor
 * completion.
 */
using System.ComponentModel;
using BackEnd.Utils;
using static BackEnd.Functions.DataTableFunction;

namespace BackEnd.Functions
{
    /// <summary>
    /// Derives from Singleton&lt;BChart&gt; and declares no fields, so the shared instance carries
    /// no chart data between calls; all data stays behind Backend.NewFunctions.DataTable.
    /// </summary>
    public class BChart : Singleton<BChart>
    {
        /// <summary>
        /// Attribute order differs from member to member and has no effect. The true argument to
        /// Obsolete turns each use into a compile error rather than a warning, so changing that
        /// flag changes which callers still build.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        [System.Obsolete("This method is deprecated. Please refer to the Chart service documentation: https://docs.galvovel.com/sdk-docs/backend/base/chart/chart-table/", true)]
        public BackendReturnObject GetChartList()
        {
            // Lists tables through the _OLD variant. GetChartListV2 further down calls
            // GetAllTableList instead, so the unnumbered and V2 names reach different DataTable
            // methods.
            return Backend.NewFunctions.DataTable.GetAllTableList_OLD();
        }

        [System.Obsolete("This method is deprecated. Please refer to the Chart service documentation: https://docs.galvovel.com/sdk-docs/backend/base/chart/chart-table/", true)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void GetChartList(Backend.BackendCallback callback)
        {
            // The lambda only relays its argument to callback. The callback is read when the
            // lambda runs rather than here, so a null callback throws a NullReferenceException at
            // that later point.
            Backend.NewFunctions.DataTable.GetAllTableList_OLD((afterCallback) => callback(afterCallback));
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        [System.Obsolete("This method is deprecated. Please refer to the Chart service documentation: https://docs.galvovel.com/sdk-docs/backend/base/chart/chart-table/", true)]
        public BackendReturnObject GetChartListByFolder(int folderId)
        {
            // Folder ids are typed int here, but the DataTable method takes a string, so 7 is sent
            // as "7". No range check is made, and a negative id is forwarded in its string form.
            return Backend.NewFunctions.DataTable.GetTableListByFolder_OLD(folderId.ToString());
        }

        [System.Obsolete("This method is deprecated. Please refer to the Chart service documentation: https://docs.galvovel.com/sdk-docs/backend/base/chart/chart-table/", true)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void GetChartListByFolder(int folderId, Backend.BackendCallback callback)
        {
            // Performs the same int-to-string conversion as the synchronous form, then relays the
            // result to callback.
            Backend.NewFunctions.DataTable.GetTableListByFolder_OLD(folderId.ToString(), (afterCallback) => callback(afterCallback));
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        [System.Obsolete("This method is deprecated. Please refer to the Chart service documentation: https://docs.galvovel.com/sdk-docs/backend/base/chart/chart-table/", true)]
        public BackendReturnObject GetChartContents(string chartFileId)
        {
            // Contents have no _OLD or V2 split. Both overloads reach GetTableContent, and the
            // chart file id is forwarded exactly as given.
            return Backend.NewFunctions.DataTable.GetTableContent(chartFileId);
        }

        [System.Obsolete("This method is deprecated. Please refer to the Chart service documentation: https://docs.galvovel.com/sdk-docs/backend/base/chart/chart-table/", true)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void GetChartContents(string chartFileId, Backend.BackendCallback callback)
        {
            // Behaves like the synchronous form, except that the result reaches the caller only
            // through callback.
            Backend.NewFunctions.DataTable.GetTableContent(chartFileId, (afterCallback) => callback(afterCallback));
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        [System.Obsolete("This method is deprecated. Please refer to the Chart service documentation: https://docs.galvovel.com/sdk-docs/backend/base/chart/chart-table/", true)]
        public BackendReturnObject GetOneChartAndSave(string chartFileId, string chartName = "")
        {
            // The optional chartName defaults to an empty string, which is the same value the
            // one-argument overload below passes explicitly.
            return Backend.NewFunctions.DataTable.GetTableContentAndLocalSave(chartFileId, chartName);
        }

        [System.Obsolete("This method is deprecated. Please refer to the Chart service documentation: https://docs.galvovel.com/sdk-docs/backend/base/chart/chart-table/", true)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public BackendReturnObject GetOneChartAndSave(string chartFileId)
        {
            // A call with a single string binds here, because C# prefers the candidate that needs
            // no default arguments. For example, GetOneChartAndSave("abc") lands in this overload,
            // and either path sends "abc" together with "".
            return Backend.NewFunctions.DataTable.GetTableContentAndLocalSave(chartFileId, "");
        }

        [System.Obsolete("This method is deprecated. Please refer to the Chart service documentation: https://docs.galvovel.com/sdk-docs/backend/base/chart/chart-table/", true)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void GetOneChartAndSave(string chartFileId, Backend.BackendCallback callback)
        {
            // With no chart name, this calls the two-argument callback form of
            // GetTableContentAndLocalSave instead of passing "". Its outcome therefore depends on
            // that overload rather than on the empty name used by the synchronous forms.
            Backend.NewFunctions.DataTable.GetTableContentAndLocalSave(chartFileId, (afterCallback) => callback(afterCallback));
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        [System.Obsolete("This method is deprecated. Please refer to the Chart service documentation: https://docs.galvovel.com/sdk-docs/backend/base/chart/chart-table/", true)]
        public void GetOneChartAndSave(string chartFileId, string chartName, Backend.BackendCallback callback)
        {
            // The chartName is forwarded unchanged, including an empty or null value.
            Backend.NewFunctions.DataTable.GetTableContentAndLocalSave(chartFileId, chartName, (afterCallback) => callback(afterCallback));
        }

        [System.Obsolete("This method is deprecated. Please refer to the Chart service documentation: https://docs.galvovel.com/sdk-docs/backend/base/chart/chart-table/", true)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public BackendReturnObject GetAllChartAndSave(bool isChartKeyIsName)
        {
            // isChartKeyIsName goes straight through to the _OLD bulk save, and this class never
            // inspects it.
            return Backend.NewFunctions.DataTable.GetAllTableListAndLocalSave_OLD(isChartKeyIsName);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        [System.Obsolete("This method is deprecated. Please refer to the Chart service documentation: https://docs.galvovel.com/sdk-docs/backend/base/chart/chart-table/", true)]
        public void GetAllChartAndSave(bool isChartKeyIsName, Backend.BackendCallback callback)
        {
            // Behaves like the synchronous _OLD bulk save, with the result relayed through
            // callback.
            Backend.NewFunctions.DataTable.GetAllTableListAndLocalSave_OLD(isChartKeyIsName, (afterCallback) => callback(afterCallback));
        }

        [System.Obsolete("This method is deprecated. Please refer to the Chart service documentation: https://docs.galvovel.com/sdk-docs/backend/base/chart/chart-table/", true)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public BackendReturnObject GetChartByFolderAndSave(int folderId, bool isChartKeyIsName)
        {
            // Combines the folder-id string conversion with the key flag. The _OLD target here
            // differs from the one used by GetChartByFolderAndSaveV2.
            return Backend.NewFunctions.DataTable.GetTableListByFolderAndLocalSave_OLD(folderId.ToString(), isChartKeyIsName);
        }

        [System.Obsolete("This method is deprecated. Please refer to the Chart service documentation: https://docs.galvovel.com/sdk-docs/backend/base/chart/chart-table/", true)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void GetChartByFolderAndSave(int folderId, bool isChartKeyIsName, Backend.BackendCallback callback)
        {
            Backend.NewFunctions.DataTable.GetTableListByFolderAndLocalSave_OLD(folderId.ToString(), isChartKeyIsName, (afterCallback) => callback(afterCallback));
        }

        [System.Obsolete("This method is deprecated. Please refer to the Chart service documentation: https://docs.galvovel.com/sdk-docs/backend/base/chart/chart-table/", true)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public string GetLocalChartData(string chartKey)
        {
            // Returns the locally stored table for chartKey as a string. There is no callback
            // overload, so the value comes back directly from GetLocalDataTable.
            return Backend.NewFunctions.DataTable.GetLocalDataTable(chartKey);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        [System.Obsolete("This method is deprecated. Please refer to the Chart service documentation: https://docs.galvovel.com/sdk-docs/backend/base/chart/chart-table/", true)]
        public void DeleteLocalChartData(string chartKey)
        {
            // Removes the local copy for chartKey. It returns nothing, so a caller cannot tell
            // from here whether anything existed to delete.
            Backend.NewFunctions.DataTable.DeleteLocalDataTable(chartKey);
        }

        [System.Obsolete("This method is deprecated. Please refer to the Chart service documentation: https://docs.galvovel.com/sdk-docs/backend/base/chart/chart-table/", true)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public BackendReturnObject GetChartListV2()
        {
            // The V2 listing calls GetAllTableList, the non-_OLD method, so its results come from
            // a different DataTable path than GetChartList.
            return Backend.NewFunctions.DataTable.GetAllTableList();
        }

        [System.Obsolete("This method is deprecated. Please refer to the Chart service documentation: https://docs.galvovel.com/sdk-docs/backend/base/chart/chart-table/", true)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void GetChartListV2(Backend.BackendCallback callback)
        {
            Backend.NewFunctions.DataTable.GetAllTableList((afterCallback) => callback(afterCallback));
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        [System.Obsolete("This method is deprecated. Please refer to the Chart service documentation: https://docs.galvovel.com/sdk-docs/backend/base/chart/chart-table/", true)]
        public BackendReturnObject GetChartListByFolderV2(int folderId)
        {
            // Uses the same int-to-string folder conversion as GetChartListByFolder but targets
            // GetTableListByFolder rather than its _OLD variant.
            return Backend.NewFunctions.DataTable.GetTableListByFolder(folderId.ToString());
        }

        [System.Obsolete("This method is deprecated. Please refer to the Chart service documentation: https://docs.galvovel.com/sdk-docs/backend/base/chart/chart-table/", true)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void GetChartListByFolderV2(int folderId, Backend.BackendCallback callback)
        {
            Backend.NewFunctions.DataTable.GetTableListByFolder(folderId.ToString(), (afterCallback) => callback(afterCallback));
        }

        [System.Obsolete("This method is deprecated. Please refer to the Chart Local service documentation: https://docs.galvovel.com/sdk-docs/backend/base/chart/Local/save/", true)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public BackendReturnObject GetOneChartAndSaveV2(string chartFileId, string chartName = "")
        {
            // The V2 single-chart overloads call the same DataTable methods with the same
            // arguments as their unnumbered counterparts, so each pair behaves identically; only
            // the list and bulk-save methods differ between the two sets.
            return Backend.NewFunctions.DataTable.GetTableContentAndLocalSave(chartFileId, chartName);
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        [System.Obsolete("This method is deprecated. Please refer to the Chart Local service documentation: https://docs.galvovel.com/sdk-docs/backend/base/chart/Local/save/", true)]
        public BackendReturnObject GetOneChartAndSaveV2(string chartFileId)
        {
            // Gets the same single-argument overload preference as GetOneChartAndSave, so a call
            // with one string binds here and sends "" as the name.
            return Backend.NewFunctions.DataTable.GetTableContentAndLocalSave(chartFileId, "");
        }

        [System.Obsolete("This method is deprecated. Please refer to the Chart Local service documentation: https://docs.galvovel.com/sdk-docs/backend/base/chart/Local/save/", true)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void GetOneChartAndSaveV2(string chartFileId, Backend.BackendCallback callback)
        {
            // Like its unnumbered twin, this relies on the two-argument callback form rather than
            // passing an empty name.
            Backend.NewFunctions.DataTable.GetTableContentAndLocalSave(chartFileId, (afterCallback) => callback(afterCallback));
        }

        [System.Obsolete("This method is deprecated. Please refer to the Chart Local service documentation: https://docs.galvovel.com/sdk-docs/backend/base/chart/Local/save/", true)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void GetOneChartAndSaveV2(string chartFileId, string chartName, Backend.BackendCallback callback)
        {
            Backend.NewFunctions.DataTable.GetTableContentAndLocalSave(chartFileId, chartName, (afterCallback) => callback(afterCallback));
        }

        [System.Obsolete("This method is deprecated. Please refer to the Chart Local service documentation: https://docs.galvovel.com/sdk-docs/backend/base/chart/Local/save/", true)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public BackendReturnObject GetAllChartAndSaveV2(bool isChartKeyIsName)
        {
            // Bulk-saves through GetAllTableListAndLocalSave, the non-_OLD method, passing the key
            // flag through unchanged.
            return Backend.NewFunctions.DataTable.GetAllTableListAndLocalSave(isChartKeyIsName);
        }

        [System.Obsolete("This method is deprecated. Please refer to the Chart Local service documentation: https://docs.galvovel.com/sdk-docs/backend/base/chart/Local/save/", true)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void GetAllChartAndSaveV2(bool isChartKeyIsName, Backend.BackendCallback callback)
        {
            Backend.NewFunctions.DataTable.GetAllTableListAndLocalSave(isChartKeyIsName, (afterCallback) => callback(afterCallback));
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        [System.Obsolete("This method is deprecated. Please refer to the Chart Local service documentation: https://docs.galvovel.com/sdk-docs/backend/base/chart/Local/save/", true)]
        public BackendReturnObject GetChartByFolderAndSaveV2(int folderId, bool isChartKeyIsName)
        {
            // The folder id becomes a string exactly as in the other folder methods, here paired
            // with the non-_OLD folder save.
            return Backend.NewFunctions.DataTable.GetTableListByFolderAndLocalSave(folderId.ToString(), isChartKeyIsName);
        }

        [System.Obsolete("This method is deprecated. Please refer to the Chart Local service documentation: https://docs.galvovel.com/sdk-docs/backend/base/chart/Local/save/", true)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void GetChartByFolderAndSaveV2(int folderId, bool isChartKeyIsName, Backend.BackendCallback callback)
        {
            // Behaves like the synchronous V2 folder save, with the result relayed through
            // callback.
            Backend.NewFunctions.DataTable.GetTableListByFolderAndLocalSave(folderId.ToString(), isChartKeyIsName, (afterCallback) => callback(afterCallback));
        }
    }
}
