/*
 * Serves result-set lists to a data-source select method and keeps two static caches shared by all
 * requests. One cache holds filter/sort controls keyed by portal and control name; the other holds
 * ResultSetInfo objects keyed by result set id. GetResultsForForm builds one table row per result
 * set, taking ids from session or from a database search and filling the cache through
 * LoadOrGetRSI. It then hands the table to an optional FilterSortBase control. Both caches are
 * guarded by locking the collection itself, and cached sets are removed only when LoadOrGetRSI by
 * user reloads a user's set.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Web;

namespace belmerix.Data.List
{

    public class ResultSets
    {
        public ResultSets() { }

        /// <summary>
        /// One cache entry, found again by matching both PortalId and ControlName.
        /// </summary>
        private class FilterSortControl
        {
            internal int PortalId;
            internal string ControlName;
            internal System.Web.UI.Control Control;
        }
        private static ListController ListController = new ListController();
        private static SortedDictionary<int, ResultSetInfo> LoadedResultSets = new SortedDictionary<int, ResultSetInfo>();
        private static List<FilterSortControl> FilterSortControls = new List<FilterSortControl>();

        /// <summary>
        /// Returns the control cached for this portal and name, loading it with the given loader.
        /// With a null loader, only an already cached control can be returned, and null otherwise.
        /// </summary>
        public static System.Web.UI.Control LoadFilterSort(System.Web.UI.TemplateControl loader, int PortalId, string FilterSortControlName)
        {
            if (string.IsNullOrEmpty(FilterSortControlName))
                return null;
            lock (FilterSortControls)
            {
                foreach (FilterSortControl fsc in FilterSortControls)
                {
                    if (fsc.PortalId == PortalId && fsc.ControlName == FilterSortControlName)
                    {
                        // A non-null loader reloads the control on every call and replaces the
                        // cached one, pointing its Caller at the new loader.
                        if (loader != null)
                        {
                            fsc.Control = loader.LoadControl(FilterSortControlName);
                            if (fsc.Control is FilterSortBase)
                                ((FilterSortBase)fsc.Control).Caller = loader;
                        }
                        return fsc.Control;
                    }
                }
                if (loader != null)
                {
                    FilterSortControl fsc = new FilterSortControl();
                    fsc.PortalId = PortalId;
                    fsc.ControlName = FilterSortControlName;
                    fsc.Control = loader.LoadControl(FilterSortControlName);
                    if (fsc.Control is FilterSortBase)
                        ((FilterSortBase)fsc.Control).Caller = loader;
                    FilterSortControls.Add(fsc);
                    return fsc.Control;
                }
            }
            return null;
        }

        [System.ComponentModel.DataObjectMethod(System.ComponentModel.DataObjectMethodType.Select)]
        public static DataView GetResultsForForm(string sPortalId, string FormIdName, 
                string QuestionIdName, string SearchAnywhere, 
                string SessionRSID,
                string SortExpression, 
                string FilterSortFile, string sIsProfile)
        {
            int PortalId = -1;
            // Parameters arrive as strings from the data source. An unparsable portal id or a
            // missing form name returns null rather than an empty view.
            if (!int.TryParse(sPortalId, out PortalId) || string.IsNullOrEmpty(FormIdName))
                return null;
            // The comparison ignores case, so "True" also selects profile mode; anything else,
            // including null, gives false.
            bool IsProfile = string.Compare(sIsProfile, "true", true) == 0;

            // Empty filters are passed on as null, so both kinds of missing value reach the search
            // the same way.
            if (string.IsNullOrEmpty(QuestionIdName))
                QuestionIdName = null;
            if (string.IsNullOrEmpty(SearchAnywhere))
                SearchAnywhere = null;
            try
            {
                // A null loader only picks up a control a page has already loaded for this portal.
                // Otherwise fs is null and the table is returned without filtering or sorting.
                FilterSortBase fs = LoadFilterSort(null,PortalId,FilterSortFile) as FilterSortBase;
                DataTable dt = new System.Data.DataTable("Form");
                dt.Columns.Add(new DataColumn("ResultSetId", Type.GetType("System.Int32")));
                dt.Columns.Add(new DataColumn("UserId", Type.GetType("System.Int32")));
                dt.Columns.Add(new DataColumn("UserName"));
                dt.Columns.Add(new DataColumn("ResultTime", Type.GetType("System.DateTime")));
                try
                {
                    // With a session key, ids come from an ArrayList stored under that key and
                    // entries that are not int are skipped. The search filters, profile mode and
                    // user checks do not apply on this path.
                    if (!string.IsNullOrEmpty(SessionRSID)) {
                        object oSessionRSID = HttpContext.Current.Session[SessionRSID];
                        if (oSessionRSID is ArrayList) {
                            foreach (object oRSID in (ArrayList)oSessionRSID)
                            {
                                if (oRSID is int) {
                                    int rsid = (int)oRSID;
                                    ResultSetInfo rsi = LoadOrGetRSI(rsid, PortalId);
                                    DataRow drnew = dt.NewRow();
                                    drnew["ResultSetId"] = rsi.ResultSetId;
                                    drnew["UserId"] = rsi.UserId;
                                    drnew["UserName"] = rsi.UserName;
                                    drnew["ResultTime"] = rsi.ResultTime;
                                    dt.Rows.Add(drnew);
                                }
                            }
                        }
                    } else {

                        List<int> uidList = new List<int>();

                        List<ResultSetInfo> rsil = ListController.GetResultSets(PortalId, FormIdName, QuestionIdName, SearchAnywhere);
                        // Search rows can repeat a result set id one after another. prevrsid keeps
                        // only the first row of each such run.
                        int prevrsid = -1;
                        foreach (ResultSetInfo rsi in rsil)
                        {
                            if (prevrsid != rsi.ResultSetId)
                            {

                                prevrsid = rsi.ResultSetId;


                                DotNetNuke.Entities.Users.UserInfo ui = DotNetNuke.Entities.Users.UserController.GetUser(PortalId, rsi.UserId,false);
                                // Superusers and deleted users are left out. A set whose user is
                                // not found (ui null) is kept unless the list is in profile mode.
                                if (ui != null && (ui.IsSuperUser || FormInfo.isUserDeleted(ui)))
                                    continue;

                                // In profile mode each user appears once, with the first set the
                                // search returns for them. uidList records users already added.
                                if (IsProfile && (ui == null || ui.UserID == DotNetNuke.Common.Utilities.Null.NullInteger || uidList.Contains(ui.UserID)))
                                    continue;

                                // On a cache miss the searched object itself is cached with its
                                // results, so later requests reuse it without another query.
                                ResultSetInfo rsi2 = LoadOrGetRSI(rsi, PortalId);
                                DataRow drnew = dt.NewRow();
                                drnew["ResultSetId"] = rsi2.ResultSetId;
                                drnew["UserId"] = rsi2.UserId;
                                drnew["UserName"] = rsi2.UserName;
                                drnew["ResultTime"] = rsi2.ResultTime;
                                dt.Rows.Add(drnew);

                                if(IsProfile)
                                    uidList.Add(rsi2.UserId);
                            }
                        }
                    }
                    // With a filter/sort control, the view it returns replaces the default one.
                    if (fs != null)
                        return fs.FilterSort(dt);
                }
                catch (Exception e) {
                    DataRow drnew = dt.NewRow();
                    drnew["ResultSetId"] = -1;
                    drnew["UserId"] = -1;
                    drnew["UserName"] = e.Message;
                    drnew["ResultTime"] = DateTime.MinValue;
                    dt.Rows.Add(drnew);
                }
                return new System.Data.DataView(dt);
            }
            catch (Exception) { }
            return null;
        }

        /// <summary>
        /// Returns the cached set without a database call, or null when it is not cached. It also
        /// records Caller as the set's latest taker.
        /// </summary>
        public static ResultSetInfo GetLoadedRSI(int ResultSetId, object Caller)
        {
            // The cache is static and shared between requests, so access is locked.
            lock (LoadedResultSets)
            {
                if (LoadedResultSets.ContainsKey(ResultSetId))
                {
                    ResultSetInfo tmpRSI = LoadedResultSets[ResultSetId];
                    tmpRSI.Caller = Caller;
                    return tmpRSI;
                }
            }
            return null;
        }

        /// <summary>
        /// On a cache miss, loads a set with its results by id. A null result is not cached, so a
        /// missing id is queried again on the next call.
        /// </summary>
        private static ResultSetInfo LoadOrGetRSI(int rsid, int PortalId)
        {
            lock (LoadedResultSets)
            {
                if (LoadedResultSets.ContainsKey(rsid))
                {
                    return LoadedResultSets[rsid];
                }
                else
                {
                    ResultSetInfo tmpRSI = ListController.GetResultSetAndResults(rsid, PortalId);
                    if (tmpRSI != null)
                    {
                        LoadedResultSets.Add(tmpRSI.ResultSetId, tmpRSI);
                    }
                    return tmpRSI;
                }
            }
        }

        /// <summary>
        /// On a hit, the cached copy is returned and FoundRSI is not used. On a miss, FoundRSI is
        /// cached only after its results are fetched.
        /// </summary>
        private static ResultSetInfo LoadOrGetRSI(ResultSetInfo FoundRSI, int PortalId)
        {
            lock (LoadedResultSets)
            {
                if (LoadedResultSets.ContainsKey(FoundRSI.ResultSetId))
                {
                    return LoadedResultSets[FoundRSI.ResultSetId];
                }
                else
                {
                    FoundRSI.Results = ListController.GetResultsForResultSetId(FoundRSI.ResultSetId);
                    LoadedResultSets.Add(FoundRSI.ResultSetId, FoundRSI);
                    return FoundRSI;
                }
            }
        }

        /// <summary>
        /// Returns the user's last authorised set for this form. A cached set is reused only when
        /// the same non-null Caller took it; otherwise every cached copy is dropped and the set is
        /// read again.
        /// </summary>
        public static ResultSetInfo LoadOrGetRSI(int PortalId, int UserId, string FormIdName, Object Caller)
        {
            // A negative portal id, a user id of zero or below, or an empty form name returns null
            // without a query.
            if (PortalId < 0 || UserId <= 0 || string.IsNullOrEmpty(FormIdName))
                return null;
            lock (LoadedResultSets)
            {
                // Every cached set of the user and form is dropped, so the reloaded set is not
                // still cached.
                List<int> LoadedResultSetIds = new List<int>();
                foreach (ResultSetInfo rsi in LoadedResultSets.Values)
                {
                    if (rsi.PortalId == PortalId && rsi.UserId == UserId && rsi.FormIdName == FormIdName)
                    {
                        // Comparison is by reference, so a new page or control object passed as
                        // Caller forces a reload.
                        if (rsi.Caller != null && rsi.Caller == Caller){
                            return rsi;
                        }
                        else
                        {
                            LoadedResultSetIds.Add(rsi.ResultSetId);
                        }
                    }
                }
                foreach (int LoadedResultSetId in LoadedResultSetIds)
                {
                    LoadedResultSets.Remove(LoadedResultSetId);
                }
                ResultSetInfo tmpRSI = ListController.GetLastAuthorisedProfileResultSet(PortalId, FormIdName, UserId);

                if (tmpRSI != null)
                {
                    // The new set is tagged with this Caller, so the next call with the same
                    // object is served from the cache.
                    tmpRSI.Caller = Caller;
                    LoadedResultSets.Add(tmpRSI.ResultSetId, tmpRSI);
                }

                return tmpRSI;
            }
        }

    }
}
