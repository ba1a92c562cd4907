/*
 * Represents one localised text entry: an IDName, a lower-cased language code, the text and an
 * optional help text. The static SpecialStrings table holds English defaults for the built-in ids.
 * Each default pairs an id constant with its Text constant; the amend and required entries also
 * get a Help constant. The other entries get an empty help string from the four-argument
 * constructor. The range and length Text constants are also composite format strings with
 * placeholders.
 */
using System;

namespace belmerix.Data.Form
{
	public class StringInfo
	{
        /// <summary>
        /// Leaves every field null, so LangCode stays null until it is set.
        /// </summary>
        public StringInfo()
        {
        }

        public StringInfo(string _IDName, string _LangCode, string _Text, string _Help)
        {
            // Assigning through the properties means LangCode is lower-cased here too, so "EN" is
            // stored as "en".
            IDName = _IDName;
            LangCode = _LangCode;
            Text = _Text;
            Help = _Help;
            // Turns a missing help text into an empty one, so every SpecialStrings entry built
            // with a null Help ends up with "" rather than null. The Help property setter has no
            // such rule.
            if (Help == null) Help = "";
        }

        /// <summary>
        /// The static initialiser can use constants declared further down because consts are
        /// compile-time values, not fields set in order. The array holds 25 entries, and every user
        /// of the class shares it.
        /// </summary>
        public static StringInfo[] SpecialStrings = { new StringInfo(idLocale, "en", idLocaleText, null),
            new StringInfo(idDefaultBoxColumns, "en", idDefaultBoxColumnsText, null),
            new StringInfo(idDefaultBoxRows, "en", idDefaultBoxRowsText, null),
			new StringInfo(idAmend, "en", idAmendText, idAmendHelp),
			new StringInfo(idRequired, "en", idRequiredText, idRequiredHelp),
            new StringInfo(idNotValidated, "en", idNotValidatedText, null),
            new StringInfo(idThankYou, "en", idThankYouText, null),
            new StringInfo(idSubmit, "en", idSubmitText, null),
            new StringInfo(idFormNotLoggedIn, "en", idFormNotLoggedInText, null),
            new StringInfo(idForceRegistration, "en", idForceRegistrationText, null),
            new StringInfo(idRegisterEmailExists, "en", idRegisterEmailExistsText, null),
            new StringInfo(idFormSendEmailError, "en", idFormSendEmailErrorText, null),
            new StringInfo(idRegisterSendEmailError, "en", idRegisterSendEmailErrorText, null),
            new StringInfo(idCountryNotSpecified, "en", idCountryNotSpecifiedText, null),
			// validation strings
			new StringInfo(idAnswerRequired, "en", idAnswerRequiredText, null ),
			new StringInfo(idAnswerOutOfRange, "en", idAnswerOutOfRangeText, null),
			new StringInfo(idAnswerBadLength, "en", idAnswerBadLengthText, null),
			new StringInfo(idAnswerNotAnInteger, "en", idAnswerNotAnIntegerText, null),
			new StringInfo(idAnswerBadEmail, "en", idAnswerBadEmailText, null),
			new StringInfo(idAnswerBadUsername, "en", idAnswerBadUsernameText, null),
			new StringInfo(idAnswerCurrencyNotValid, "en", idAnswerCurrencyNotValidText, null),
			new StringInfo(idAnswerCaptchaFail, "en", idAnswerCaptchaFailText, null),
			new StringInfo(idAnswerHTMLFail, "en", idAnswerHTMLFailText, null),
			new StringInfo(idAnswerBadFileExtension, "en", idAnswerBadFileExtensionText, null),
			new StringInfo(idAnswerBadImage, "en", idAnswerBadImageText, null),
							};

		//this name partially reserved to the system to cast as an int
		public const string idLocale = "idLocale" ;
		public const string idLocaleText = "English" ;
		
		//this name partially reserved to the system to cast as string
		public const string idDefaultBoxColumns = "idDefaultBoxColumns" ;
		/// <summary>
		/// Kept as a string, so any numeric use has to parse it, turning "35" into 35.
		/// </summary>
		public const string idDefaultBoxColumnsText = "35" ;
		
		//this name partially reserved to the system to cast as string
		public const string idDefaultBoxRows = "idDefaultBoxRows" ;
		public const string idDefaultBoxRowsText = "5" ;

		public const string idAmend = "idAmend" ;
		/// <summary>
		/// One of the two SpecialStrings entries given a Help value; the other is idRequired.
		/// </summary>
		public const string idAmendText = "Amend Form" ;
		public const string idAmendHelp = "You have already filled in this form.";

		public const string idRequired = "idRequired" ;
        /// <summary>
        /// The text is a single asterisk, and the full sentence is kept in the help.
        /// </summary>
        public const string idRequiredText = "*";
		public const string idRequiredHelp = "You must answer this question";

		//this name partially reserved to the system as the text is used if form validation fails
		public const string idNotValidated = "idNotValidated" ;
		public const string idNotValidatedText = "Sorry, please fill in and check the fields below" ;

		//this name reserved to the system for the Thankyou message after form completion
		public const string idThankYou = "idThankYou" ;
		public const string idThankYouText = "Thank you.  We will get back to you shortly.";

		//this name reserved to the system for the text of the submit button
		public const string idSubmit = "idSubmit" ;
		public const string idSubmitText = "Submit";

		//this name reserved to the system if form errors need notification
		public const string idFormNotLoggedIn = "idFormNotLoggedIn" ;
		public const string idFormNotLoggedInText = "Not logged in" ;

		public const string idForceRegistration = "idForceRegistration" ;
		/// <summary>
		/// Contains an HTML line break tag, which only shows as a break if the text is written out
		/// unencoded.
		/// </summary>
		public const string idForceRegistrationText = "<br />This form will register you at this site.  If you are already registered, please login instead." ;

		public const string idRegisterEmailExists = "idRegisterEmailExists" ;
		public const string idRegisterEmailExistsText = "There is already a user with this email.  Either login or use a different email address." ;

		public const string idFormSendEmailError = "idFormSendEmailError" ;
		public const string idFormSendEmailErrorText = "Sorry, there was an error sending an email with your form answers - if need be, please contact the site administrator." ;
		
		public const string idRegisterSendEmailError = "idRegisterSendEmailError" ;
		public const string idRegisterSendEmailErrorText = "Sorry, there was an error sending your registration email - please contact the site administrator." ;

		public const string idCountryNotSpecified = "idCountryNotSpecified" ;
		public const string idCountryNotSpecifiedText = "Not specified" ;

		public const string idAnswerRequired = "idAnswerRequired" ;
		public const string idAnswerRequiredText = "required" ;

		public const string idAnswerOutOfRange = "idAnswerOutOfRange" ;
		/// <summary>
		/// A composite format string with two integer slots: String.Format with 1 and 10 gives
		/// "Answer not in range 1 to 10". The "d" format throws FormatException for a non-integer
		/// argument such as a double.
		/// </summary>
		public const string idAnswerOutOfRangeText = "Answer not in range {0:d} to {1:d}";

		public const string idAnswerBadLength = "idAnswerBadLength" ;
		/// <summary>
		/// The same two integer slots, so 3 and 20 give "Answer should have length between 3 and
		/// 20".
		/// </summary>
		public const string idAnswerBadLengthText = "Answer should have length between {0:d} and {1:d}";

		public const string idAnswerNotAnInteger = "idAnswerNotAnInteger" ;
		public const string idAnswerNotAnIntegerText = "Answer not a number or number too big";
		
		public const string idAnswerBadEmail = "idAnswerBadEmail" ;
		public const string idAnswerBadEmailText = "Answer is not an email";
		
		public const string idAnswerBadUsername = "idAnswerBadUsername" ;
		public const string idAnswerBadUsernameText = "Answer is not a valid Username: use alphanumeric, underscore and hyphen characters.";

		public const string idAnswerCurrencyNotValid = "idAnswerCurrencyNotValid" ;
		public const string idAnswerCurrencyNotValidText = "Answer not a valid currency value";

		public const string idAnswerCaptchaFail = "idAnswerCaptchaFail" ;
		public const string idAnswerCaptchaFailText = "Answer did not match the challenge value";

		public const string idAnswerHTMLFail = "idAnswerHTMLFail" ;
		public const string idAnswerHTMLFailText = "Answer cannot contain any HTML or script code";

		public const string idAnswerBadFileExtension = "idAnswerBadFileExtension" ;
		public const string idAnswerBadFileExtensionText = "File type is not accepted: bad file extension";
		
		public const string idAnswerBadImage = "idAnswerBadImage" ;
		public const string idAnswerBadImageText = "Uploaded file is not recognised as an image";

		/// <summary>
		/// Backing fields, with no validation beyond the lower-casing of LangCode.
		/// </summary>
		private string _IDName;
		private string _LangCode;
		private string _Text;
		private string _Help;

		public string IDName
		{
			get {return _IDName;}
			set {_IDName = value;}
		}
		public string LangCode
		{
			get {return _LangCode;}
            // Lower-cases with the current culture, so "EN-GB" is stored as "en-gb". A null value
            // throws NullReferenceException here.
            set { _LangCode = value.ToLower(); }
        }
		public string Text
		{
			get {return _Text;}
			set {_Text = value;}
		}
		public string Help
		{
			get {return _Help;}
			set {_Help = value;}
		}
	}
}
