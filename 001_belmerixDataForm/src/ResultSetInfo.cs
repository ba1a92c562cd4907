/*
 * Holds one stored submission: its header fields and its answers in Results. Form looks up an
 * answer by question IdName, ignoring case. It either joins every non-empty value of that question
 * with commas or returns the first value for a named option.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace belmerix.Data.Form
{
    /// <summary>
    /// This is the class that maps into a DataRow for the Form Results
    /// </summary>
	public class ResultSetInfo
	{
        private int _ResultsetId;
        private DateTime _ResultTime;
        private int _FormId;
        private string _FormIdName;
        private int _UserId;
        private string _UserName;
        private string _LangCode;
        /// <summary>
        /// Plain stored flags; nothing here computes them.
        /// </summary>
        private bool _Validates;
        private bool _Authorised;
        private string _IPaddress;
        private string _Action;
        private bool _RegisterAsUserFailed;

        /// <summary>
        /// Must be assigned before Form is called, since Form walks it directly.
        /// </summary>
        public List<ResultInfo> Results;

        public ResultSetInfo()
		{
		}

#region Public Properties
        public int ResultsetId
        {
            get
            {
                return _ResultsetId;
            }
            set
            {
                _ResultsetId = value;
            }
        }

        public DateTime ResultTime
        {
            get
            {
                return _ResultTime;
            }
            set
            {
                _ResultTime = value;
            }
        }

        public int FormId
        {
            get
            {
                return _FormId;
            }
            set
            {
                _FormId = value;
            }
        }

        public string FormIdName
        {
            get
            {
                return _FormIdName;
            }
            set
            {
                _FormIdName = value;
            }
        }

        public int UserId
        {
            get
            {
                return _UserId;
            }
            set
            {
                _UserId = value;
            }
        }

        public string UserName
        {
            get
            {
                return _UserName;
            }
            set
            {
                _UserName = value;
            }
        }

        public string LangCode
        {
            get
            {
                return _LangCode;
            }
            set
            {
                _LangCode = value;
            }
        }

        public bool Validates
        {
            get
            {
                return _Validates;
            }
            set
            {
                _Validates = value;
            }
        }

        public bool Authorised
        {
            get
            {
                return _Authorised;
            }
            set
            {
                _Authorised = value;
            }
        }

        public string IPaddress
        {
            get
            {
                return _IPaddress;
            }
            set
            {
                _IPaddress = value;
            }
        }

        public string Action
        {
            get
            {
                return _Action;
            }
            set
            {
                _Action = value;
            }
        }

        public bool RegisterAsUserFailed
        {
            get
            {
                return _RegisterAsUserFailed;
            }
            set
            {
                _RegisterAsUserFailed = value;
            }
        }

#endregion Public Properties

        /// <summary>
        /// Same as Form with no option, so all of the question's values are joined.
        /// </summary>
        public string Form(string QuestionIdName)
        {
            return Form(QuestionIdName, null);
        }

        // When QuestionOptionIdName is null that is treated as no search for particular option.
        // Results consisting of a join of all ResultValues BOTH of multiple question options appearing in the results
        // (a query returning concatenated ResultValues would be *very* complex in T-SQL ...)
        public string Form(string QuestionIdName, string QuestionOptionIdName)
        {
            // A null or empty IdName finds nothing.
            if (String.IsNullOrEmpty(QuestionIdName))
            {
                return null;
            }

            // Both sides are lower-cased, so "Email" and "email" match.
            QuestionIdName = QuestionIdName.ToLower();

            bool GotQuestionOptionIdName = false;

            // An empty option name counts as no option, just like null.
            if (!String.IsNullOrEmpty(QuestionOptionIdName))
            {
                QuestionOptionIdName = QuestionOptionIdName.ToLower();
                GotQuestionOptionIdName = true;
            }

            string JoinedResultValue = null;
            
            foreach (ResultInfo result in Results)
            {
                // Empty values are skipped entirely, so they add no blank entries to the join and
                // never match an option.
                if (result.QuestionIdName.ToLower() == QuestionIdName && !String.IsNullOrEmpty(result.ResultValue))
                {
                    if (!GotQuestionOptionIdName)
                    {
                        if (JoinedResultValue == null)
                        {
                            JoinedResultValue = result.ResultValue;
                        }
                        else
                        {
                            // Example: values "red", "" and "blue" for the question give
                            // "red,blue", in list order.
                            JoinedResultValue = JoinedResultValue + "," + result.ResultValue;
                        }
                    }
                    else if (result.QuestionOptionIdName.ToLower() == QuestionOptionIdName)
                    {
                        // The first matching option wins, and any later duplicates are never
                        // reached.
                        return result.ResultValue;
                    }
                }   
            }

            // If looked for just QuestionIdName and found it
            if (JoinedResultValue != null)
            {
                // Returns null rather than an empty string when nothing matched, and also when an
                // option search found no such option.
                return JoinedResultValue;
            }

            // Otherwise not found
            return null;
        }

    }
}
