/*
 * Holds one submitted result set: its portal, form, owner, submission time, answers, and
 * validation and authorisation flags. It is the unit that ResultSets keeps in its static cache and
 * returns to callers.
 */
using System;
using System.Collections.Generic;

namespace belmerix.Data.List
{
    public class ResultSetInfo
    {
        /// <summary>
        /// -1 marks ids that have not been filled from data.
        /// </summary>
        private int _ResultSetId = -1;
        public int ResultSetId
        {
            get { return _ResultSetId; }
            set { _ResultSetId = value; }
        }
        private int _PortalId = -1;
        public int PortalId
        {
            get { return _PortalId; }
            set { _PortalId = value; }
        }
        private string _FormIdName;
        public string FormIdName
        {
            get { return _FormIdName; }
            set { _FormIdName = value; }
        }
        private int _UserId = -1;
        public int UserId
        {
            get { return _UserId; }
            set { _UserId = value; }
        }
        private string _UserName;
        public string UserName
        {
            get { return _UserName; }
            set { _UserName = value; }
        }
        private DateTime _ResultTime;
        public DateTime ResultTime
        {
            get { return _ResultTime; }
            set { _ResultTime = value; }
        }
        /// <summary>
        /// Left null here. ResultSets assigns it from GetResultsForResultSetId before caching a set
        /// found by search.
        /// </summary>
        public List<ResultInfo> Results;
        private bool _Validates;
        public bool Validates
        {
            get { return _Validates; }
            set { _Validates = value; }
        }
        private bool _Authorised;
        public bool Authorised
        {
            get { return _Authorised; }
            set { _Authorised = value; }
        }
        /// <summary>
        /// Records which object last took this set from the cache. LoadOrGetRSI by user returns a
        /// cached set only to that same object.
        /// </summary>
        internal object Caller;
    }
}
