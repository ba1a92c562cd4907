/*
 * Plain data holders that CBO fills from provider readers by matching column names to property
 * names. ResultSetInfo is a result-set header plus its answer list. FormInfo describes a form and
 * decodes its FormType bit field, and FormDefinitionInfo is one question row of a form definition.
 * ViewController also uses FormInfo.isUserDeleted to hide deleted users.
 */
using System;
using System.Collections.Generic;

namespace belmerix.Data.View
{
    public class ResultSetInfo
    {

        /// <summary>
        /// Null until ViewController loads the answers, which it does only for a valid ResultSetId.
        /// </summary>
        public List<ResultInfo> Results;

        /// <summary>
        /// The -1 defaults for ResultSetId, PortalId and UserId mean "not set": a column missing
        /// from the reader leaves them at -1, and ViewController tests ResultSetId against -1.
        /// </summary>
        private int _ResultSetId = -1;
        public int ResultSetId
        {
            get
            {
                return this._ResultSetId;
            }
            set
            {
                this._ResultSetId = value;
            }
        }

        private int _PortalId = -1;
        public int PortalId
        {
            get
            {
                return this._PortalId;
            }
            set
            {
                this._PortalId = value;
            }
        }

        private string _FormIdName;
        public string FormIdName
        {
            get
            {
                return this._FormIdName;
            }
            set
            {
                this._FormIdName = value;
            }
        }

        private int _UserId = -1;
        public int UserId
        {
            get
            {
                return this._UserId;
            }
            set
            {
                this._UserId = value;
            }
        }

        /// <summary>
        /// UserName and ResultTime are copied through to TemplateBase's matching properties.
        /// </summary>
        private string _UserName;
        public string UserName
        {
            get
            {
                return this._UserName;
            }
            set
            {
                this._UserName = value;
            }
        }

        private DateTime  _ResultTime;
        public DateTime ResultTime
        {
            get
            {
                return this._ResultTime;
            }
            set
            {
                this._ResultTime = value;
            }
        }

        /// <summary>
        /// Authorised and Validates default to false; GetRecordsetResultSet returns null unless
        /// both were read as true.
        /// </summary>
        private bool  _Authorised;
        public bool Authorised
        {
            get
            {
                return this._Authorised;
            }
            set
            {
                this._Authorised = value;
            }
        }

        private bool  _Validates;
        public bool Validates
        {
            get
            {
                return this._Validates;
            }
            set
            {
                this._Validates = value;
            }
        }

    }

    public class FormInfo
    {
        private int _FormId;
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

        private string _FormIdName;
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
        private int _FormType;
        public int FormType
        {
            get
            {
                return _FormType;
            }
            set
            {
                _FormType = value;
            }
        }
        /// <summary>
        /// The low four bits (Mask 15) hold the form kind as a number, e.g. Profile 1 or Database
        /// 2; the higher values are independent flags combined with it.
        /// </summary>
        public enum FormTypes : int
        {
            Profile         = 1,
            Database        = 2,
            Mask            = 15,
            Register        = 16,
            AuthReqd        = 32,
            LoggedOn        = 64,
            Email           = 128
        }

        public bool FormTypeIsProfile()
        {
            // Compares the masked kind for equality, e.g. FormType 49 (1+16+32): 49 & 15 = 1, so
            // it is a profile form, while 18 gives 2 and is not.
            return ((FormType & (int)FormTypes.Mask) == (int)FormTypes.Profile);
        }

        public bool FormTypeForceRegistration()
        {
            // Register counts only on profile forms: 49 has bit 16 and kind 1, so true; 18 has bit
            // 16 but kind 2, so false.
            return ( this.FormTypeIsProfile() && ((FormType & (int)FormTypes.Register) != 0) );
        }

        public bool FormTypeRequiresAuthorisation()
        {
            // Independent of the kind: 49 & 32 = 32, so true.
            return ( (FormType & (int)FormTypes.AuthReqd) != 0 );
        }

        public bool FormTypeRequiresLoggedOn()
        {
            // Profile forms always need a logged-on user; others need bit 64, e.g. 66 (2+64) gives
            // true and 2 gives false.
            return ( this.FormTypeIsProfile() || ( (FormType & (int)FormTypes.LoggedOn) != 0 ) );
        }

        private string _DefaultLangCode;
        public string DefaultLangCode
        {
            get
            {
                return _DefaultLangCode;
            }
            set
            {
                _DefaultLangCode = value;
            }
        }
        private int _TabID;
        public int TabID
        {
            get
            {
                return _TabID;
            }
            set
            {
                _TabID = value;
            }
        }

        public FormInfo() { }

        /// <summary>
        /// Treats a null user as deleted. Otherwise it reads IsDeleted by reflection, so a UserInfo
        /// type without that property, or a failing read, counts as not deleted.
        /// </summary>
        static public bool isUserDeleted(DotNetNuke.Entities.Users.UserInfo ui)
        {

            if (ui == null)
            {
                return true;
            }
            else
            {

                try
                {

                    Type t = ui.GetType();
                    System.Reflection.PropertyInfo prop = t.GetProperty("IsDeleted");

                    if (prop != null)
                    {
                        return (bool)prop.GetValue(ui, null);
                    }

                }
                catch (Exception)
                {

                }

                return false;

            }
        }

    }

    /// <summary>
    /// One question of a form definition: its group, question name, type name and number, as
    /// returned by GetFormDefinition.
    /// </summary>
    public class FormDefinitionInfo
    {
        private string _FormIdName;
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
        private string _GroupIdName;
        public string GroupIdName
        {
            get
            {
                return _GroupIdName;
            }
            set
            {
                _GroupIdName = value;
            }
        }
        private string _QuestionIDName;
        public string QuestionIDName
        {
            get
            {
                return _QuestionIDName;
            }
            set
            {
                _QuestionIDName = value;
            }
        }
        private string _QuestionTypeName;
        public string QuestionTypeName
        {

            get
            {
                return _QuestionTypeName;
            }
            set
            {
                _QuestionTypeName = value;
            }
        }
        private int _QuestionNo;
        public int QuestionNo
        {
            get
            {
                return _QuestionNo;
            }
            set
            {
                _QuestionNo = value;
            }
        }

        public FormDefinitionInfo() { }

    }

}
