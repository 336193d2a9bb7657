using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Runtime.CompilerServices;
using PRIVEVEX.Noah.CommonUtil;
using NOAHDatabaseCore;

// ReSharper disable CheckNamespace
namespace NoahDatabaseCore.AdvancedSearch
// ReSharper restore CheckNamespace
{
    /// <summary>
    /// Holds the state for one patient search: the command being built, whether a WHERE clause is
    /// already open, and the per-criterion result groups.
    /// </summary>
    internal class PatientSearch
    {
        #region members

        // to aid the building of the sql statment we keep track if we already used a where clause
        private bool _whereClauseInUse;

        /// <summary>
        /// Says how a condition joins the ones before it. None is for the first condition, which
        /// has nothing to join.
        /// </summary>
        private enum LogicalOperator
        {
            None,
            And,
            Or,
        }

        private SqlCommand _command;

        // for every criterion of the advanced search we may have multiple results
        // this result is part of the genereal search result
        // used for grouping
        private readonly List<List<int>> _multiResultList;

        private readonly SearchHelper _searchHelper;
        #endregion

        #region constructor, desctructor

        [MethodImpl(MethodImplOptions.NoInlining)] public PatientSearch(MSSQL2000DataManager mgr)
        {
            _searchHelper = new SearchHelper(mgr);
        }

        #endregion

        #region helpers

        /// <summary>
        /// Returns null for every input. The parameter values are not read and the command is not
        /// changed.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] private string AddWhere<T>(LogicalOperator logicalOperator, string condition, string parameterName, SqlDbType parameterType, T dataValue, bool overridingWhereClause = false)
        {
            return null;
        }

        /// <summary>
        /// Returns null. groupCount is passed by ref but is never written, so the caller's count
        /// stays the same.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] private string AddToGroup<T>(LogicalOperator logicalOperator, string condition, string parameterName, SqlDbType parameterType, T dataValue, ref int groupCount)
        {
            return null;
        }

        /// <summary>
        /// Always returns true and leaves finalResultList as the caller passed it, so a caller
        /// cannot tell a match from no match.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] internal bool Search(AdvancedSearchData asd, ref List<int> finalResultList)
        {
            return true;
        }
        #endregion

        #region step 1
        /// <summary>
        /// Returns null, not an empty list, so callers must check for null before using the result.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] private List<int> GetPatientsFromDemographicData(AdvancedSearchData asd)
        {
            return null;
        }

        #endregion
    }
}
