/*
 * Holds one question's settings: its stored fields such as id, type name and default value, plus
 * its options and its dependency list. LookForSpecialOptions must be called once options is
 * filled. It turns named options into typed fields for sizes, ranges, currency format, file and
 * image handling and the hosted control file, starting from the defaults declared here. Question
 * types and QuestionControl then read these fields, and QuestionControl's dependency check walks
 * depends.
 */
using System;
using System.Collections.Generic;

namespace belmerix.Data.Form
{
    /// <summary>
    /// QuestionInfo unites data for Questions in Form, with some database details added
    /// </summary>
    public class QuestionInfo
    {
        private int _QuestionId;
        private string _QuestionIdName;
        private string _DisplayStyle;
        private bool _Required;
        private string _DNNProperty;
        private string _DefaultValue;
        private string _QuestionControlName;
        private string _QuestionTypeName;
        private int _QuestionNo;

        /// <summary>
        /// Each Got flag tells whether the value after it came from an option; without an option
        /// the value stays 0 and is not applied, as in Question_Int's range check.
        /// </summary>
        public bool GotRangeMin;
        public int RangeMin;
        public bool GotRangeMax;
        public int RangeMax;
        public bool GotRows;
        public int Rows;
        public bool GotColumns;
        public int Cols;
        /// <summary>
        /// Only ever turned on, by an HTML_OK option that reads as true.
        /// </summary>
        public bool HTML_OK;
        public bool GotCssClass;
        public string CssClass;
        public bool SelectionModeMultiple;

        private const int DefaultCurrencyDigits = 2;
        private const string DefaultCurrencySymbols = "£,€,$,EUR,USD,GBP";
        private const string DefaultCurrencyPeriodChar = ".";
        private const string DefaultCurrencyThousandsChar = ",";

        /// <summary>The session value, under a question's IdName, that hides the question outside edit mode.</summary>
        public const string CommandHidden = "hidden";

        /// <summary>
        /// Comma-separated and lower-case, with no dots; also the default for FileExtensions.
        /// </summary>
        public const string ImageFileExtensions = "gif,png,jpg,jpeg,tif,tiff,bmp";
        private const string DefaultFileExtensions = ImageFileExtensions;

        /// <summary>
        /// Starts true; only a ConvertToJPEG option that reads as false turns it off.
        /// </summary>
        public bool ConvertToJPEG = true;
        public int CurrencyDigits = DefaultCurrencyDigits; // number of digits after point
        public string CurrencySymbols = DefaultCurrencySymbols; // potential currency symbols, presumably only one might be appended
        public string CurrencyPeriodChar = DefaultCurrencyPeriodChar; // user's period (decimal point) character
        public string CurrencyThousandsChar = DefaultCurrencyThousandsChar; // user's comma (thousands sep) character
        /// <summary>
        /// A FileExtensions option replaces this list as a whole rather than merging with it.
        /// </summary>
        public string FileExtensions = DefaultFileExtensions;

        public bool ImageUseAspectRatio = true; // default to preserving aspect ratio when resizing images
        public bool ImageGenerateThumbnail = true; // default to resizing image
        /// <summary>
        /// Initialised from constants declared further down; being const, their values are fixed at
        /// compile time, so the declaration order does not matter.
        /// </summary>
        public int ImageThumbnailMaxWidth = DefaultImageThumbnailMaxWidth;
        public int ImageThumbnailMaxHeight = DefaultImageThumbnailMaxHeight;

        public const int DefaultImageThumbnailMaxWidth = 150;
        public const int DefaultImageThumbnailMaxHeight = 150;

        public int ImageJPEGQuality = DefaultImageJPEGQuality;

        public const int DefaultImageJPEGQuality = 75;

        /// Default for Main image.
        public bool GotImageMaxWidth;
        /// <summary>
        /// Meaningful only while GotImageMaxWidth is true; a later invalid option clears the flag
        /// but leaves this number as it was.
        /// </summary>
        public int ImageMaxWidth;
        public bool GotImageMaxHeight;
        public int ImageMaxHeight;
        public bool ImageStoreOriginal;

        public string ControlFilename;

        /// <summary>
        /// Filled by other code before LookForSpecialOptions runs; it starts empty, so loops never
        /// meet null.
        /// </summary>
        public List<QuestionOptionInfo> options = new List<QuestionOptionInfo>();

        /// <summary>
        /// Rules checked by QuestionControl.ValidateDependenciesAndReport; with an empty list the
        /// question reports only its own error.
        /// </summary>
        public List<QuestionDependInfo> depends = new List<QuestionDependInfo>();

        public QuestionControl control;

        public QuestionInfo()
        {
        }

        /// <summary>
        /// Find Special Options used by this control
        /// </summary>
        public void LookForSpecialOptions()
        {
            // Option names are matched exactly, case included. When a name appears twice, the
            // later option wins for plain values. Flags only move one way: HTML_OK and
            // ImageStoreOriginal can only become true, while ConvertToJPEG, ImageUseAspectRatio
            // and ImageGenerateThumbnail can only become false.
            foreach (QuestionOptionInfo option in options)
            {
                if (option.QuestionOptionIdName == "rows")
                {
                    GotRows = true;
                    // QuestionOptionAsInt does the conversion; no range is checked here.
                    Rows = option.QuestionOptionAsInt;
                }

                if (option.QuestionOptionIdName == "columns")
                {
                    GotColumns = true;
                    Cols = option.QuestionOptionAsInt;
                }

                if (option.QuestionOptionIdName == "RangeMin")
                {
                    GotRangeMin = true;
                    RangeMin = option.QuestionOptionAsInt;
                }

                if (option.QuestionOptionIdName == "RangeMax")
                {
                    GotRangeMax = true;
                    RangeMax = option.QuestionOptionAsInt;
                }

                // Example: "2" gives multiple, "0" single, "Multiple" multiple, "list" single. The
                // flag is reset first, so an unrecognised value never keeps an earlier true.
                if (option.QuestionOptionIdName == "SelectionMode")
                {
                    SelectionModeMultiple = false;
                    int i;

                    if (Int32.TryParse(option.QuestionOption, out i))
                    {
                        SelectionModeMultiple = (i != 0);
                    }
                    else if (String.Compare(option.QuestionOption, "multiple", true) == 0)
                    {
                        SelectionModeMultiple = true;
                    }
                }

                // An unparsable value such as "two" falls back to 2 digits; a negative number is
                // accepted as it is.
                if (option.QuestionOptionIdName == "CurrencyDigits")
                {
                    int i;

                    if (int.TryParse(option.QuestionOption, out i))
                    {
                        CurrencyDigits = i;
                    }
                    else
                    {
                        CurrencyDigits = DefaultCurrencyDigits;
                    }
                }

                // These three currency values are copied verbatim, with no trimming or check.
                if (option.QuestionOptionIdName == "CurrencySymbols")
                {
                    CurrencySymbols = option.QuestionOption;
                }

                if (option.QuestionOptionIdName == "CurrencyPeriodChar")
                {
                    CurrencyPeriodChar = option.QuestionOption;
                }

                if (option.QuestionOptionIdName == "CurrencyThousandsChar")
                {
                    CurrencyThousandsChar = option.QuestionOption;
                }

                if (option.QuestionOptionIdName == "HTML_OK")
                {
                    if (OptionIsTrue(option.QuestionOption))
                    {
                        HTML_OK = true;
                    }
                }

                // Question_Int uses this class whenever it is non-null, even when it is an empty
                // string.
                if (option.QuestionOptionIdName == "CssClass")
                {
                    CssClass = option.QuestionOption;
                }

                if (option.QuestionOptionIdName == "FileExtensions")
                {
                    FileExtensions = option.QuestionOption;
                }

                if (option.QuestionOptionIdName == "ConvertToJPEG")
                {
                    if (OptionIsFalse(option.QuestionOption))
                    {
                        ConvertToJPEG = false;
                    }
                }

                if (option.QuestionOptionIdName == "ImageMaxWidth")
                {
                    // if option value parses into int value
                    int i;

                    // Only a positive integer counts; "0", "-5" or "wide" clear GotImageMaxWidth.
                    if (int.TryParse(option.QuestionOption, out i) && i > 0)
                    {
                        // assume i is required image width
                        ImageMaxWidth = i;
                        GotImageMaxWidth = true;
                    }
                    else
                    {
                        GotImageMaxWidth = false;
                    }
                }

                if (option.QuestionOptionIdName == "ImageMaxHeight")
                {
                    // if option value parses into int value
                    int i;

                    if (int.TryParse(option.QuestionOption, out i) && i > 0)
                    {
                        // assume i is required image height
                        ImageMaxHeight = i;
                        GotImageMaxHeight = true;
                    }
                    else
                    {
                        GotImageMaxHeight = false;
                    }
                }

                if (option.QuestionOptionIdName == "ImageUseAspectRatio")
                {
                    if (OptionIsFalse(option.QuestionOption))
                    {
                        ImageUseAspectRatio = false;
                    }
                }

                if (option.QuestionOptionIdName == "ImageGenerateThumbnail")
                {
                    // ImageGenerateThumbnail starts true, so only an explicit false value changes it.
                    if (OptionIsFalse(option.QuestionOption))
                    {
                        ImageGenerateThumbnail = false;
                    }
                }

                if (option.QuestionOptionIdName == "ImageThumbnailMaxWidth")
                {
                    // if option value parses into int value
                    int i;

                    // Example: "200" gives 200, while "0" or "big" restore the default of 150;
                    // unlike ImageMaxWidth, there is no flag here.
                    if (int.TryParse(option.QuestionOption, out i) && i > 0)
                    {
                        ImageThumbnailMaxWidth = i;
                    }
                    else
                    {
                        ImageThumbnailMaxWidth = DefaultImageThumbnailMaxWidth;
                    }
                }

                if (option.QuestionOptionIdName == "ImageThumbnailMaxHeight")
                {
                    // if option value parses into int value
                    int i;

                    if (int.TryParse(option.QuestionOption, out i) && i > 0)
                    {
                        ImageThumbnailMaxHeight = i;
                    }
                    else
                    {
                        ImageThumbnailMaxHeight = DefaultImageThumbnailMaxHeight;
                    }
                }

                if (option.QuestionOptionIdName == "ImageJPEGQuality")
                {
                    // if option value parses into int value
                    int i;

                    // Accepts 1 to 100: "80" gives 80, while "0" or "101" restore 75.
                    if (int.TryParse(option.QuestionOption, out i) && i > 0 && i <= 100)
                    {
                        ImageJPEGQuality = i;
                    }
                    else
                    {
                        ImageJPEGQuality = DefaultImageJPEGQuality;
                    }
                }

                if (option.QuestionOptionIdName == "ImageStoreOriginal")
                {
                    // A special case: user must ask for original (for backwards compatibility)

                    if (OptionIsTrue(option.QuestionOption))
                    {
                        ImageStoreOriginal = true;
                    }
                }

                // Question_Union: the path Question_UserControl passes to LoadControl.
                if (option.QuestionOptionIdName == "ControlFilename")
                {
                    ControlFilename = option.QuestionOption;
                }
            }
        }

        /// <summary>
        /// Ignores case and surrounding spaces, so " Yes " is true. A value that is neither true
        /// nor false, such as "maybe", leaves each flag at its default.
        /// </summary>
        private bool OptionIsTrue(string Option)
        {
            Option = Option.ToLower().Trim();

            return (Option == "true" || Option == "yes" || Option == "on");
        }

        private bool OptionIsFalse(string Option)
        {
            Option = Option.ToLower().Trim();

            return (Option == "false" || Option == "no" || Option == "off");
        }

        #region Public Properties
        public int QuestionId
        {
            get
            {
                return _QuestionId;
            }
            set
            {
                _QuestionId = value;
            }
        }

        /// <summary>
        /// Used as the session key, the label lookup key and the name that dependencies refer to.
        /// </summary>
        public string QuestionIdName
        {
            get
            {
                return _QuestionIdName;
            }
            set
            {
                _QuestionIdName = value;
            }
        }

        /// <summary>
        /// Read by QuestionControl.Page_Load, where "vert" or an "lf" prefix adds a line break.
        /// </summary>
        public string DisplayStyle
        {
            get
            {
                return _DisplayStyle;
            }
            set
            {
                _DisplayStyle = value;
            }
        }

        public bool Required
        {
            get
            {
                return _Required;
            }
            set
            {
                _Required = value;
            }
        }

        public string DNNProperty
        {
            get
            {
                return _DNNProperty;
            }
            set
            {
                _DNNProperty = value;
            }
        }

        /// <summary>
        /// A leading "=" marks a user keyword for QuestionControl.GetDefaultValue.
        /// </summary>
        public string DefaultValue
        {
            get
            {
                return _DefaultValue;
            }
            set
            {
                _DefaultValue = value;
            }
        }

        public string QuestionControlName
        {
            get
            {
                return _QuestionControlName;
            }
            set
            {
                _QuestionControlName = value;
            }
        }

        /// <summary>
        /// QuestionControl.SetQuestion overwrites this with its lower-cased form.
        /// </summary>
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

        #endregion Public Properties

    }
}
