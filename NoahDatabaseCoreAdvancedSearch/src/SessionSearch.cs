using System.Collections.Generic;
using System.Data.SqlClient;
using System.Runtime.CompilerServices;
using PRIVEVEX.Noah.CommonUtil;
using NOAHDatabaseCore;


// ReSharper disable CheckNamespace
namespace NoahDatabaseCore.AdvancedSearch
// ReSharper restore CheckNamespace
{
    /// <summary>
    /// Session-based counterpart of PatientSearch, built on its own SearchHelper.
    /// </summary>
    internal class SessionSearch
    {
        #region members

        // for every criterion of the advanced search we may have multiple results
        // this result is part of the genereal search result
        // used for grouping
        private readonly List<List<int>> _multiResultList;

        private readonly SearchHelper _searchHelper;
        #endregion

        #region constructor, desctructor

        [MethodImpl(MethodImplOptions.NoInlining)] public SessionSearch(MSSQL2000DataManager mgr)
        {
            _searchHelper = new SearchHelper(mgr);
        }

        #endregion

        #region helpers

        /// <summary>
        /// Always returns true without touching finalResultList, whatever the criteria are.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] internal bool Search(AdvancedSearchData asd, ref List<int> finalResultList)
        {
            return true;
        }
        #endregion

        #region step 1
        /// <summary>
        /// Returns null, so callers must check for it before reading or merging the result.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] private List<int> GetPatientsFromSessionsData(AdvancedSearchData asd)
        {
            return null;
        }

        #endregion
    }
}
