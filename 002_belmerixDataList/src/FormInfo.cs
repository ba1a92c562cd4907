/*
 * Describes one form, chiefly its FormType bit field, and decodes that field into yes/no answers.
 * A static helper also reports whether a DotNetNuke user counts as deleted.
 */
using System;
using System.Reflection;
using DotNetNuke.Entities.Users;

namespace belmerix.Data.List
{
    public class FormInfo
    {
        /// <summary>
        /// Mask covers bits 0 to 3, so Profile and Database are kinds compared after masking, while
        /// Register, AuthReqd, LoggedOn and Email are independent bits. For example, 49 (1+16+32)
        /// is a profile form that forces registration and needs authorisation.
        /// </summary>
        public enum FormTypes :int {
            Profile = 1,
            Database = 2,
            Mask = 15,
            Register = 16,
            AuthReqd = 32,
            LoggedOn = 64,
            Email = 128,
        }
        private int _FormId;
        public int FormId
        {
            get { return _FormId; }
            set { _FormId = value; }
        }
        private string _FormIdName;
        public string FormIdName
        {
            get { return _FormIdName; }
            set { _FormIdName = value; }
        }
        private int _FormType;
        public int FormType
        {
            get { return _FormType; }
            set { _FormType = value; }
        }

        public bool FormTypeIsProfile() {
            return (FormType & (int)FormTypes.Mask) == (int)FormTypes.Profile;
        }
        public bool FormTypeForceRegistration() {
            return FormTypeIsProfile() && ((FormType & (int)FormTypes.Register) != 0);
        }
        public bool FormTypeRequiresAuthorisation() {
            return ((FormType & (int)FormTypes.AuthReqd) != 0);
        }
        /// <summary>
        /// A profile form always needs a logged-on user, even without the LoggedOn bit. 66 (2+64)
        /// is a database form that needs one through the bit alone.
        /// </summary>
        public bool FormTypeRequiresLoggedOn() {
            return FormTypeIsProfile() || ((FormType & (int)FormTypes.LoggedOn) != 0);
        }

        private string _DefaultLangCode;
        public string DefaultLangCode
        {
            get { return _DefaultLangCode; }
            set { _DefaultLangCode = value; }
        }

        private int _TabID;
        public int TabID
        {
            set {
                _TabID = value;
            }
            get {
                return _TabID;
            }
        }
        /// <summary>
        /// A null user counts as deleted. IsDeleted is read by reflection, so a UserInfo type
        /// without that property, or a read that throws, gives false.
        /// </summary>
        public static bool isUserDeleted(UserInfo ui) {
            if (ui == null)
                return true;
            try {
                Type ut = ui.GetType();
                PropertyInfo pi = ut.GetProperty("IsDeleted");
                if (pi != null) {
                    return (bool)pi.GetValue(ui, null);
                }
            }
            catch (Exception) { }
            return false;
        }
    }
}
