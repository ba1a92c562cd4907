/*
 * Four form question types, each overriding the same QuestionType members: Page_Load builds child
 * controls and fills them from the default value or the last stored result, Crystalise captures
 * posted input, Validate passes any error text to ValidateDependenciesAndReport, and Store hands
 * the answer to a reporter delegate. Question_File carries upload state in fields from Crystalise
 * to Store, so Crystalise must run first for a new upload to be checked and saved. Store then
 * resizes the image, makes a thumbnail, stamps a comment into it and writes the files beneath the
 * portal home directory. Question_Captcha keeps its challenge in session state between requests.
 * Question_Button passes its click to IQuestionCallback controls in the page, and
 * Question_HiddenField strips HTML from its value.
 */
using System;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging; 
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using DotNetNuke;
using DotNetNuke.Common.Utilities;

using com.belmerix.findinsite;
using belmerix.Data;

namespace belmerix.Data.Form
{
    /*----------------------------------------------------------------------------------------------------------*/

    public class Question_File : QuestionType
    {
        /// <summary>
        /// Inserted before the extension for thumbnail files on disk and in URLs, so "q_1.png" has
        /// its thumbnail at "q_1_Thumbnail.png"; MakeThumbnailURL and GetFilenames must both follow
        /// this rule.
        /// </summary>
        public const string ThumbnailPostfix = "_Thumbnail";
        /// <summary>
        /// Appended to the base file name when the unresized upload is kept beside the processed
        /// image; Store adds the extension that OriginalImageExtension returns.
        /// </summary>
        public const string OriginalPostfix = "_Original";

        /// <summary>
        /// UTF-16 encoder used both to read and to write the image comment property, so the text
        /// round-trips in one encoding.
        /// </summary>
        static System.Text.Encoding UnicodeEncoding = new System.Text.UnicodeEncoding();

        /// <summary>
        /// Decoded upload, set in Crystalise only for image extensions or when JPEG conversion is
        /// on. When Store finds it non-null it takes the image path, replaces it with the resized
        /// copy and disposes it.
        /// </summary>
        private System.Drawing.Image imgPhoto = null;
        /// <summary>
        /// Whether AddCommentToImage succeeded on the decoded upload; when it is false, Store
        /// retries the comment on the saved JPEG after a conversion.
        /// </summary>
        private bool CommentAdded;
        /// <summary>
        /// Set when the uploaded name has no dot or its extension is not in the question's
        /// FileExtensions list; a successful image decode clears it again.
        /// </summary>
        private bool FileExtensionDoesNotMatch;
        /// <summary>
        /// Set when a file that should be an image fails to decode; Validate then reports the
        /// bad-image message ahead of any extension message.
        /// </summary>
        private bool FileIsBadImage;

        /// <summary>
        /// Text is the stored URL of the current file, taken from the default value or the last
        /// result; GetAnswer and Store treat non-empty text as an existing file to keep.
        /// </summary>
        private Label lblExistingName = new Label();
        private FileUpload fileUp = new FileUpload();
        /// <summary>
        /// Two separate breaks: the first follows the name label and is hidden when an image
        /// preview replaces the name; the second comes before the image link and is added only for
        /// the "vert" display style.
        /// </summary>
        private LiteralControl imgBr1 = new LiteralControl("<br />");
        private LiteralControl imgBr2 = new LiteralControl("<br />");
        private HyperLink aImgExisting = new HyperLink();
        private System.Web.UI.WebControls.Image imgExisting = new System.Web.UI.WebControls.Image();
        /// <summary>
        /// Offered only for optional questions that already have a file; when ticked, GetAnswer
        /// returns null and Store reports nothing.
        /// </summary>
        private CheckBox chkRemoveFile = new CheckBox();

        public Question_File(QuestionControl _questionControl) : base(_questionControl)
        {
        }

        /// <summary>
        /// The default value is used only on first load, then any last stored result overrides it,
        /// and only then is the name checked to choose between plain text and an image preview.
        /// </summary>
        public override void Page_Load()
        {
            if (!qc.Page.IsPostBack)
            {
                lblExistingName.Text = qc.GetDefaultValue();
            }

            bool AnyLastValues;
            string s = qc.form.GetLastResult(qc.question, null, out AnyLastValues);
            if (AnyLastValues)
            {
                lblExistingName.Text = s;
            }

            bool ShouldBeImage = false;
            if (lblExistingName.Text.Length > 0)
            {
                qc.addQuestionControl(lblExistingName);
                qc.addQuestionControl(imgBr1);

                int di = lblExistingName.Text.LastIndexOf('.');
                // A stored name with no dot ends the load here, so the upload box, preview, remove
                // box and previous-answer display are not added.
                if (di == -1) return;

                string Extension = lblExistingName.Text.Substring(di + 1).ToLower().Trim();
                ShouldBeImage = ExtensionMatches(Extension, QuestionInfo.ImageFileExtensions);
            }

            // Built from the form and question ids, e.g. form 3, question 12 gives
            // "form_3_file_12"; the preview image reuses it with an "_img" suffix.
            string qid = "form_" + qc.form.FormId + "_file_" + qc.question.QuestionId;

            fileUp.ID = qid;
            fileUp.EnableViewState = false;
            qc.FocusControl = fileUp;
            qc.addQuestionControl(fileUp);

            // Preview parts start hidden; they are shown below when the existing name has an image
            // extension, or by Store after a new image is saved.
            imgBr2.Visible = false;
            aImgExisting.Visible = false;
            aImgExisting.EnableViewState = false;
            if (qc.question.DisplayStyle == "vert")
            {
                qc.addQuestionControl(imgBr2);
            }

            aImgExisting.Target = "_blank";
            aImgExisting.Controls.Add(imgExisting);
            qc.addQuestionControl(aImgExisting);

            imgExisting.EnableViewState = false;
            imgExisting.Width = Unit.Pixel(150);
            imgExisting.BorderWidth = Unit.Pixel(1);
            imgExisting.ImageAlign = ImageAlign.Top;

            // In preview mode the link opens the full file and the image shows the thumbnail URL
            // when thumbnails are generated; the plain name and its break are hidden.
            if (ShouldBeImage)
            {
                lblExistingName.Visible = false;
                imgBr1.Visible = false;
                imgBr2.Visible = true;
                aImgExisting.Visible = true;
                aImgExisting.NavigateUrl = lblExistingName.Text;
                imgExisting.Visible = true;
                string ImageURL = lblExistingName.Text;
                if (qc.question.ImageGenerateThumbnail)
                {
                    ImageURL = MakeThumbnailURL(ImageURL);
                }
                imgExisting.ImageUrl = ImageURL;
                imgExisting.ID = qid + "_img";
            }

            // Required questions get no remove box: removing would make GetAnswer return null, and
            // Validate would report the required-answer error.
            if (!(qc.question.Required) 
            && (lblExistingName.Text.Length > 0))
            {
                chkRemoveFile.ID = "form_" + qc.form.FormId + "_removefile_" + qc.question.QuestionId;
                chkRemoveFile.Text = "Remove file";
                chkRemoveFile.EnableViewState = false;

                qc.addQuestionControl(chkRemoveFile);
            }

            // A question-level CSS class, when set, replaces all five default classes with that
            // one class.
            if (qc.question.CssClass != null)
            {
                lblExistingName.CssClass = qc.question.CssClass;
                fileUp.CssClass = qc.question.CssClass;
                aImgExisting.CssClass = qc.question.CssClass;
                imgExisting.CssClass = qc.question.CssClass;
                chkRemoveFile.CssClass = qc.question.CssClass;
            }
            else
            {
                lblExistingName.CssClass = "belmerix_Form_Question_File_Existing";
                fileUp.CssClass = "belmerix_Form_Question_File_Upload";
                aImgExisting.CssClass = "belmerix_Form_Question_File_ImageLink";
                imgExisting.CssClass = "belmerix_Form_Question_File_Image";
                chkRemoveFile.CssClass = "belmerix_Form_Question_File_Remove";
            }

            // Shown only when GetLastResultAuthorised returns a value. Equal to the current name
            // gives maroon PreviousSame text; otherwise the previous value shows in red.
            // PreviousEmpty is appended for an empty previous answer, and the text is
            // HTML-encoded.
            string lastRawAnswer = qc.form.GetLastResultAuthorised(qc.question, null);
            if (lastRawAnswer != null)
            {
                qc.addQuestionControl(new LiteralControl("<br />Previously: "));
                Label lbl = new Label();
                bool isEmpty = (lastRawAnswer.Length == 0); 
                lbl.ForeColor = Color.Maroon;
                if (lastRawAnswer == lblExistingName.Text)
                {
                    lastRawAnswer = QuestionControl.PreviousSame;
                }
                else
                {
                    lbl.ForeColor = Color.Red;
                }
                if (isEmpty)
                {
                    lastRawAnswer = lastRawAnswer + QuestionControl.PreviousEmpty;
                }
                lbl.Text = HttpUtility.HtmlEncode(lastRawAnswer);
                qc.addQuestionControl(lbl);
            }
        }

        /// <summary>
        /// Inserts the thumbnail postfix before the last dot, e.g. "/p/q_1.jpg" gives
        /// "/p/q_1_Thumbnail.jpg"; a name with no dot is returned unchanged.
        /// </summary>
        private string MakeThumbnailURL(string OriginalURL)
        {
            int di = OriginalURL.LastIndexOf('.');
            if (di == -1) return OriginalURL;
            return OriginalURL.Substring(0, di) + ThumbnailPostfix + OriginalURL.Substring(di);
        }

        /// <summary>
        /// Setting Enabled has no effect on this question type.
        /// </summary>
        public override bool Enabled
        {
            set
            {
            }
        }

        /// <summary>
        /// Does nothing when no file was posted. Otherwise it sets the extension and image flags
        /// and decodes the upload once for Store to reuse.
        /// </summary>
        public override void Crystalise()
        {
            if (!fileUp.HasFile) return;
            bool ShouldBeImage = false;

            int di = fileUp.FileName.LastIndexOf('.');
            if (di == -1) FileExtensionDoesNotMatch = true;
            else
            {
                string Extension = fileUp.FileName.Substring(di + 1).ToLower().Trim();
                if (!ExtensionMatches(Extension, qc.question.FileExtensions)) FileExtensionDoesNotMatch = true;
                ShouldBeImage = ExtensionMatches(Extension, QuestionInfo.ImageFileExtensions);
            }

            // Catch imagery here - process them outside of the duff file name restriction
            imgPhoto = null;
            if (ShouldBeImage || qc.question.ConvertToJPEG)
            {
                try
                {
                    // Decodes from the posted stream; any exception, such as a non-image body,
                    // sets FileIsBadImage and leaves imgPhoto null.
                    imgPhoto = System.Drawing.Image.FromStream(fileUp.FileContent);
                    CommentAdded = AddCommentToImage();
                    FileExtensionDoesNotMatch = false;
                }
                catch(Exception)
                {
                    FileIsBadImage = true;
                }
            }
        }

        /// <summary>
        /// Appends a line to the image comment property (id 0x9C9C) and writes it back, returning
        /// true on success. The first property item found is reused as the carrier for the new
        /// value, so an image with no property items gets no comment and returns false. An earlier
        /// comment is kept, with its trailing NUL removed and CRLF before the new line. Any
        /// exception gives false.
        /// </summary>
        private bool AddCommentToImage()
        {
            try
            {
                PropertyItem existing = null;
                string newComment = null;
                foreach (PropertyItem pi in imgPhoto.PropertyItems)
                {
                    if (existing == null) existing = pi;
                    if (pi.Id == 0x9C9C && pi.Type == 1)
                    {
                        newComment = TidyImagePropertyString(UnicodeEncoding.GetString(pi.Value));
                    }
                }
                if (existing != null)
                {
                    if (newComment == null) newComment = "";
                    else newComment = newComment + "\r\n";
                    // The new line holds the portal name, the upload time in RFC 1123 form, the
                    // user name when a user is present, and a fixed suffix.
                    newComment = newComment + this.qc.form.moduleControl.PortalSettings.PortalName + ": uploaded on " + DateTime.Now.ToString("R");
                    if (qc.form.moduleControl.UserInfo != null) newComment = newComment + " by " + qc.form.moduleControl.UserInfo.Username;
                    newComment = newComment + " using belmerix.Data";
                    try
                    {
                        existing.Id = 0x9C9C;
                        existing.Type = 1;
                        existing.Value = UnicodeEncoding.GetBytes(newComment);
                        existing.Len = existing.Value.Length;
                        imgPhoto.SetPropertyItem(existing);
                        return true;
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            catch(Exception)
            {
            }
            return false;
        }

        /// <summary>
        /// Removes one trailing NUL character from the decoded property text, so the appended line
        /// does not come after it; null and empty strings pass through.
        /// </summary>
        private string TidyImagePropertyString(string propString)
        {
            if (propString == null) return null;
            if (propString.Length > 0)
            {
                if (propString[propString.Length - 1] == 0)
                {
                    propString = propString.Substring(0, propString.Length - 1);
                }
            }
            return propString;
        }

        /// <summary>
        /// Case-insensitive test of an extension without its dot against a list split on commas and
        /// spaces; empty entries from doubled separators are skipped, e.g. "jpg" matches "JPG,
        /// png".
        /// </summary>
        private bool ExtensionMatches(string TestExtension, string ExtensionList)
        {
            TestExtension = TestExtension.ToLower();
            string el = ExtensionList.ToLower();
            string[] Candidates = el.Split(new char[] {',',' '});
            foreach(string Candidate in Candidates)
            {
                if (Candidate.Length == 0) continue;
                if (TestExtension == Candidate)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The answer is the question's id name, not the URL: it only signals that a file is
        /// present, either just uploaded or already stored, unless removal is ticked. Store reports
        /// the actual URL.
        /// </summary>
        public override string GetAnswer()
        {
            if (chkRemoveFile.Checked) return null;
            if (fileUp.HasFile) return qc.question.QuestionIdName;
            if (lblExistingName.Text.Length > 0) return qc.question.QuestionIdName;
            return null;
        }

        public override void SetAnswer(string answer)
        {
            // File answers cannot be set from code; every call throws.
            throw new Exception("Question_File.SetAnswer() not supported");
        }

        /// <summary>
        /// Upload errors are checked only when an answer exists; with no answer, a required
        /// question gets the required message instead.
        /// </summary>
        public override void Validate(bool DoingSubmitValidate, 
                                             ref bool Validates, 
                                             ref string CompleteErrorList, 
                                       ref string ControlToGetFocusId, 
                                       ref bool DoNotStore)
        {
            string TheAnswer = GetAnswer();
            bool QuestionValid = !string.IsNullOrEmpty(TheAnswer);
            string ErrorMessage = null;

            if (qc.question.Required && !QuestionValid)
            {
                ErrorMessage = qc.form.siAnswerRequired.Text;
            }
            else if (QuestionValid)
            {
                if (FileIsBadImage)
                {
                   StringInfo si = qc.form.GetStringInfo(StringInfo.idAnswerBadImage, StringInfo.idAnswerBadImageText, null);
                    ErrorMessage = si.Text;
                }
                else if (FileExtensionDoesNotMatch)
                {
                    StringInfo si = qc.form.GetStringInfo(StringInfo.idAnswerBadFileExtension, StringInfo.idAnswerBadFileExtensionText, null);
                    ErrorMessage = si.Text;
                }
            }

            qc.ValidateDependenciesAndReport(QuestionValid, ErrorMessage,
                ref Validates, ref CompleteErrorList, ref ControlToGetFocusId);
        }

        /// <summary>
        /// Builds parallel paths: qFile is the public URL under the portal home directory,
        /// saveFilename the matching disk path, and baseSaveFilename the disk path without
        /// extension. The layout is belmerix.Data/, then the user id for profile forms, then the
        /// form id name, and each directory is created when missing. Any exception sets qFile to
        /// null.
        /// </summary>
        private void GetFilenames(int StoreUserId, 
                                 ref string qFile,
                                 ref string saveFilename,
                                 ref string saveThumbnailFilename,
                                 ref string baseSaveFilename,
                                 ref string Extension
                                 )
        {
            try
            {
                string HomeDir = qc.form.moduleControl.PortalSettings.HomeDirectory;
                string HomeDirMapped = qc.form.moduleControl.PortalSettings.HomeDirectoryMapPath;
                // Includes the leading dot and is lower-cased, e.g. ".png"; it is empty when the
                // upload name has no extension.
                Extension = Path.GetExtension(fileUp.FileName).ToLower();

                qFile = HomeDir + "belmerix.Data/";
                saveFilename = HomeDirMapped + "belmerix.Data/";
                if (!Directory.Exists(saveFilename))
                {
                    Directory.CreateDirectory(saveFilename);
                }
                if (qc.form.FormTypeIsProfile())
                {
                    saveFilename += StoreUserId.ToString() + "/";
                    qFile += StoreUserId.ToString() + "/";
                    if (!Directory.Exists(saveFilename))
                    {
                        Directory.CreateDirectory(saveFilename);
                    }
                }
                saveFilename += qc.form.FormIdName + "/";
                qFile += qc.form.FormIdName + "/";
                if (!Directory.Exists(saveFilename))
                {
                    Directory.CreateDirectory(saveFilename);
                }
                // Profile forms use one more than the highest existing version, e.g. q_1.jpg and
                // q_3.png present gives q_4. Other forms add a new GUID, so each upload gets its
                // own name.
                if (qc.form.FormTypeIsProfile())
                {
                    string fn = qc.question.QuestionIdName;
                    int v = 1 + MaximumVersionNumber(saveFilename + fn);
                    fn += "_" + v;
                    saveFilename += fn;
                    qFile += fn;
                }
                else
                {
                    Guid gid = Guid.NewGuid();
                    string fn = qc.question.QuestionIdName + "_" + gid.ToString();
                    saveFilename += fn;
                    qFile += fn;
                }
                baseSaveFilename = saveFilename;
                // Images keep the upload extension unless JPEG conversion forces ".jpg", and the
                // thumbnail path makes the same choice; non-images keep the upload extension.
                if (imgPhoto != null)
                {
                    saveThumbnailFilename = saveFilename + ThumbnailPostfix;
                    if (qc.question.ConvertToJPEG)
                    {
                        saveFilename += ".jpg";
                        qFile += ".jpg";
                        saveThumbnailFilename = saveThumbnailFilename + ".jpg";
                    }
                    else
                    {
                        saveFilename += Extension;
                        qFile += Extension;
                        saveThumbnailFilename = saveThumbnailFilename + Extension;
                    }
                }
                else
                {
                    saveFilename += Extension;
                    qFile += Extension;
                }
            }
            catch (Exception)
            {
                qFile = null;
            }
        }

        /// <summary>
        /// Reports the existing URL when nothing new was uploaded, the new URL after a successful
        /// save, or nothing. It relies on imgPhoto and the flags that Crystalise set for this
        /// request.
        /// </summary>
        public override void Store(QuestionControl.ReportValue reporter, int StoreUserId, string StoreUserName)
        {
            // Removal only changes the display and reports nothing; no file is deleted here.
            if (chkRemoveFile.Checked)
            {
                lblExistingName.Text = "File removed";
                lblExistingName.Visible = true;
                imgBr1.Visible = true;
                imgBr2.Visible = false;
                aImgExisting.Visible = false;
                imgExisting.Visible = false;
                return;
            }
            string qFile = null;
            if (lblExistingName.Text.Length > 0)
            {
                qFile = lblExistingName.Text.Trim();
            }
            // An extension mismatch drops both the upload and the existing URL, so nothing is
            // reported.
            if (FileExtensionDoesNotMatch) qFile = null;
            else if (fileUp.HasFile)
            {
                try
                {
                    string saveFilename = null;
                    string saveThumbnailFilename = null;
                    string baseSaveFilename = null;
                    string Extension = null;
                    GetFilenames(StoreUserId, ref qFile, ref saveFilename, ref saveThumbnailFilename, ref baseSaveFilename, ref Extension);
                    if (imgPhoto != null)
                    {
                        // Read before resizing, because the resized copy is a new Bitmap; it
                        // decides whether the quality-controlled JPEG encoder is used.
                        bool WasJPEG = imgPhoto.RawFormat.Equals(ImageFormat.Jpeg);

                        // Store the original image
                        if (qc.question.ImageStoreOriginal)
                        {
                            // Writes the untouched posted bytes, with an extension that
                            // OriginalImageExtension makes sure is an image one.
                            fileUp.SaveAs(baseSaveFilename + OriginalPostfix + OriginalImageExtension(Extension));
                        }

                        // Generate and store the thumbnail
                        System.Drawing.Image tn = null;
                        if (qc.question.ImageGenerateThumbnail)
                        {
                            // The thumbnail is scaled from the full upload before the main image
                            // is resized, with both limits applied; ResizeImage returns its input
                            // unchanged when the image already fits.
                            tn = this.ResizeImage(imgPhoto, true, qc.question.ImageThumbnailMaxWidth,
                                                             true, qc.question.ImageThumbnailMaxHeight,
                                                             qc.question.ImageUseAspectRatio);
                        }

                        // Resize the ordinary image
                        System.Drawing.Image imgUploaded = imgPhoto;
                        imgPhoto = this.ResizeImage(imgPhoto, qc.question.GotImageMaxWidth, qc.question.ImageMaxWidth,
                                                              qc.question.GotImageMaxHeight, qc.question.ImageMaxHeight, 
                                                              qc.question.ImageUseAspectRatio);
                        // The decoded upload is disposed only when neither the resized image nor
                        // the thumbnail is that same object; otherwise it is still in use.
                        if (imgUploaded != imgPhoto && imgUploaded != tn) imgUploaded.Dispose();

                        // Save the image(s)
                        if (qc.question.ConvertToJPEG || WasJPEG)
                        {
                            // Quality comes from the question setting and applies to both the main
                            // image and the thumbnail; if an encoder save throws, the raw posted
                            // bytes are written to that path instead.
                            ImageCodecInfo iinfo = this.GetEncoderInfo("image/jpeg");
                            EncoderParameters e = new EncoderParameters(1);
                            int Quality = qc.question.ImageJPEGQuality;
                            e.Param[0] = new EncoderParameter(Encoder.Quality, Quality);

                            try
                            {
                                imgPhoto.Save(saveFilename, iinfo, e);
                            }
                            catch (Exception)
                            {
                                fileUp.SaveAs(saveFilename);
                            }
                            if (tn != null)
                            {
                                try
                                {
                                    tn.Save(saveThumbnailFilename, iinfo, e);
                                }
                                catch (Exception)
                                {
                                    fileUp.SaveAs(saveThumbnailFilename);
                                }
                            }

                            // We were not JPEG, but someone asked us to convert to JPEG and the safety
                            // precations failed to leave a comment in the image - shame.
                            if (qc.question.ConvertToJPEG && !WasJPEG && !CommentAdded)
                            {
                                try
                                {
                                    imgPhoto.Dispose();
                                    imgPhoto = null;
                                    byte[] imageData = System.IO.File.ReadAllBytes(saveFilename);
                                    // Avoid any file-locking issues (caught as an exception):
                                    using (MemoryStream ms = new MemoryStream(imageData))
                                    {
                                        // AddCommentToImage works on imgPhoto, so the reloaded
                                        // JPEG is assigned to that field, and the using block
                                        // disposes it afterwards.
                                        using (imgPhoto = System.Drawing.Image.FromStream(ms))
                                        {
                                            if (AddCommentToImage())
                                            {
                                                // Save over the original
                                                imgPhoto.Save(saveFilename);
                                            }
                                        }
                                    }
                                }
                                catch (Exception)
                                {
                                }
                            }
                        }
                        else
                        {
                            // Non-JPEG output uses the single-argument Save, with no quality
                            // parameter.
                            imgPhoto.Save(saveFilename);
                            if (tn != null) tn.Save(saveThumbnailFilename);
                        }
                        if (tn != null) tn.Dispose();
                        if (imgPhoto != null) imgPhoto.Dispose();
                        // After saving, the preview is switched on and pointed at the new URL, or
                        // at its thumbnail URL when thumbnails are generated, so this response
                        // shows the upload.
                        imgBr2.Visible = true;
                        aImgExisting.Visible = true;
                        imgExisting.Visible = true;
                        aImgExisting.NavigateUrl = qFile;
                        string ImageURL = qFile;
                        if (qc.question.ImageGenerateThumbnail)
                        {
                            ImageURL = MakeThumbnailURL(ImageURL);
                        }
                        imgExisting.ImageUrl = ImageURL;
                    }
                    else if (qc.question.ConvertToJPEG)
                    {
                        // With JPEG conversion on, an upload that did not decode is not saved and
                        // nothing is reported.
                        qFile = null;
                    }
                    else
                    {
                        fileUp.SaveAs(saveFilename);
                    }
                }
                catch (Exception)
                {
                    // Any failure while saving drops the report entirely, including the existing
                    // URL.
                    qFile = null;
                }
            }
            // The answer text is empty; the URL goes in the last reporter argument.
            if (qFile != null) reporter(qc.group, qc.question, "", qFile);
        }

        /// <summary>
        /// Returns the upload extension, dot included, when it is an image extension. Otherwise it
        /// takes the first extension listed by the decoder for the image's raw format, e.g.
        /// "*.TIF;*.TIFF" gives ".tif", and falls back to ".jpg".
        /// </summary>
        private string OriginalImageExtension(string Extension)
        {
            if (Extension != null && Extension.Length > 1
            && ExtensionMatches(Extension.Substring(1), QuestionInfo.ImageFileExtensions))
            {
                return Extension;
            }
            foreach (ImageCodecInfo codec in ImageCodecInfo.GetImageDecoders())
            {
                if (codec.FormatID == imgPhoto.RawFormat.Guid && !string.IsNullOrEmpty(codec.FilenameExtension))
                {
                    return codec.FilenameExtension.Split(';')[0].TrimStart('*').ToLower();
                }
            }
            return ".jpg";
        }

        /// <summary>
        /// Linear search of the installed encoders by MIME type; returns null when none matches.
        /// </summary>
        private System.Drawing.Imaging.ImageCodecInfo GetEncoderInfo(string mimeType)
        {
            int j;
            System.Drawing.Imaging.ImageCodecInfo[] encoders = System.Drawing.Imaging.ImageCodecInfo.GetImageEncoders();
            for(j = 0; j < encoders.Length; j++)
            {
                if(encoders[j].MimeType == mimeType)
                    return encoders[j];
            }
            return null;
        }

        // Given the dimensions of a bounding box, calcualte the
        // remaining dimension, maintaining the aspect ratio,
        // and with order of preference given to width

        private System.Drawing.Image ResizeImage(System.Drawing.Image imgSrc, 
                                  bool GotMaxWidth, int MaxWidth, 
                                  bool GotMaxHeight, int MaxHeight,
                                  bool UseAspectRatio)
        {
            if (imgSrc == null) return null;
            int NewWidth = 0;
            int NewHeight = 0;

            if (GotMaxWidth && (imgSrc.Width > MaxWidth))
            {
                NewWidth = MaxWidth;
            }
            if (GotMaxHeight && (imgSrc.Height > MaxHeight))
            {
                NewHeight = MaxHeight;
            }

            // Each limit applies only when its flag is set and the source is larger than it; if
            // neither applies, the source object itself is returned, not a copy.
            if ((NewWidth == 0) && (NewHeight == 0)) return (imgSrc); // No change

            int origWidth = imgSrc.Width;
            int origHeight = imgSrc.Height;
            float ar = (float)origWidth / (float)origHeight;
            // With one limit exceeded, the other side is scaled from it, e.g. 4000x2000 with max
            // width 800 gives 800x400. With both exceeded, width is tried first: into 800x300, the
            // height would be 400 > 300, so the height becomes 300 and the width (int)(300*2)=600.
            if (UseAspectRatio)
            {
                if ((NewWidth > 0) && (NewHeight == 0))
                {
                    NewHeight = (int)((float)NewWidth / ar);
                }
                else if ((NewWidth == 0) && (NewHeight > 0))
                {
                    NewWidth = (int)((float)NewHeight * ar);
                }
                else
                {
                    int acHeight = (int)((float)NewWidth / ar);
                    if (acHeight > NewHeight)
                    {
                        NewWidth = (int)((float)NewHeight * ar);
                    }
                    else
                    {
                        NewHeight = acHeight;
                    }
                }
            }
            else
            {
                // Without aspect ratio only the exceeded side changes, e.g. 4000x2000 with max
                // width 800 becomes 800x2000.
                if (NewWidth == 0) NewWidth = origWidth;
                if (NewHeight == 0) NewHeight = origHeight;
            }

            // The copy is drawn at the new size and receives every property item of the source, so
            // the comment added in Crystalise carries over to resized images and thumbnails.
            System.Drawing.Image imgOut = new Bitmap(NewWidth, NewHeight);

            using (Graphics g = System.Drawing.Graphics.FromImage(imgOut))
                g.DrawImage(imgSrc, 0, 0, NewWidth, NewHeight);

            foreach (PropertyItem propertyItem in imgSrc.PropertyItems)
            {
                imgOut.SetPropertyItem(propertyItem);
            }

            return imgOut;
        }

        /// <summary>
        /// Lists files matching base + "_*" and returns the largest integer after the last
        /// underscore of each name without its extension, or 0 when there is none; names ending in
        /// "_Thumbnail" or "_Original" fail to parse and are skipped.
        /// </summary>
        private int MaximumVersionNumber(string baseSaveFilename)
        {
            string dir = Path.GetDirectoryName(baseSaveFilename);
            string[] files = Directory.GetFiles(dir, Path.GetFileName(baseSaveFilename) + "_*");
            int VersionNumber = 0;
            foreach (string s in files)
            {
                string sn = Path.GetFileNameWithoutExtension(s);
                int di = sn.LastIndexOf("_");
                if (di != -1)
                {
                    int v = 0;
                    if (Int32.TryParse(sn.Substring(di + 1), out v))
                    {
                        if (v > VersionNumber) VersionNumber = v;
                    }
                }
            }
            return VersionNumber;
        }        
    }

    /*----------------------------------------------------------------------------------------------------------*/

    public class Question_Captcha : QuestionType
    {
        /// <summary>
        /// Format template: {0} is the hidden input name, {1} the label's client id and {2} the
        /// challenge number; the script writes the input and shows the number in quotes inside the
        /// label.
        /// </summary>
        private const string CaptchaJSbase = "<script type='text/javascript'> var cfm = {2}; document.write(\"<INPUT NAME='{0}' value='\"+cfm+\"' TYPE='hidden'>\"); var lbl = document.getElementById('{1}'); if( lbl) lbl.innerHTML = '\\\"'+cfm+'\\\"'; </script>\r\n";

        /// <summary>
        /// Used both as the session key and as the hidden input name; it is derived from the form
        /// and question ids.
        /// </summary>
        string jsCaptcha_ID;
        // The challenge shown by the page before, kept in the session.
        string Challenge;

        TextBox txtCaptcha = new TextBox();
        Label lblCaptcha = new Label();

        public Question_Captcha(QuestionControl _questionControl) : base(_questionControl)
        {
        }

        public override void Page_Load()
        {

            string cid = "form_" + qc.form.FormId + "_captcha_" + qc.question.QuestionId;
            jsCaptcha_ID = cid + "_js";

            lblCaptcha.EnableViewState = false;
            lblCaptcha.ID = cid + "_lbl";
            if (qc.question.CssClass != null)
            {
                lblCaptcha.CssClass = qc.question.CssClass;
            }
            else
            {
                lblCaptcha.CssClass = "belmerix_Form_Question_Captcha_Label";
            }

            qc.addQuestionControl(lblCaptcha);

            // A new challenge is made for each showing of the page and kept in the session, so that
            // the answer is checked against a number the browser did not send.
            Challenge = qc.Page.Session[jsCaptcha_ID] as string;
            // Next(1000, 10000) gives a four-digit number from 1000 to 9999, which fits the
            // default four-column text box.
            string NewChallenge = new Random().Next(1000, 10000).ToString();
            qc.Page.Session[jsCaptcha_ID] = NewChallenge;
            // The number sits only in the script, so the label shows it only when the browser runs
            // that script.
            string JS = string.Format(CaptchaJSbase, jsCaptcha_ID, lblCaptcha.ClientID, NewChallenge);
            qc.addQuestionControl(new LiteralControl(JS));

            txtCaptcha.ID = cid;
            txtCaptcha.EnableViewState = false;
            qc.FocusControl = txtCaptcha;

            if (qc.question.CssClass != null)
            {
                txtCaptcha.CssClass = qc.question.CssClass;
            }
            else
            {
                txtCaptcha.CssClass = "belmerix_Form_Question_Captcha_Text";
            }

            qc.addQuestionControl(txtCaptcha);
            txtCaptcha.Columns = 4;
            if (qc.question.GotColumns) txtCaptcha.Columns = qc.question.Cols;
        }

        /// <summary>
        /// Signed-in users never see the captcha, whatever value is set; for anonymous users
        /// visibility follows the value.
        /// </summary>
        public override bool Enabled
        {
            set
            {
                if (this.qc.form.moduleControl.Request.IsAuthenticated)
                {
                    txtCaptcha.Visible = false;
                    lblCaptcha.Visible = false;
                }
                else
                {
                    txtCaptcha.Visible = value;
                    lblCaptcha.Visible = value;
                }
            }
        }

        public override void Crystalise()
        {
        }

        public override string GetAnswer()
        {
            return null;
        }

        public override void SetAnswer(string answer)
        {
            throw new Exception("Question_Captcha.SetAnswer() not supported");
        }

        public override void Validate(bool DoingSubmitValidate, 
                                                ref bool Validates, 
                                                ref string CompleteErrorList, 
                                       ref string ControlToGetFocusId, 
                                       ref bool DoNotStore)
        {
            string ErrorMessage = null;
            bool QuestionValid = true;

            // Checked only on submit and only for anonymous requests; a missing session challenge
            // also fails. Failure sets DoNotStore and reports an error message while QuestionValid
            // stays true.
            if (DoingSubmitValidate && !this.qc.form.moduleControl.Request.IsAuthenticated)
            {
                if (string.IsNullOrEmpty(Challenge) 
                || (Challenge != this.txtCaptcha.Text))
                {
                    StringInfo si = this.qc.form.GetStringInfo(StringInfo.idAnswerCaptchaFail, StringInfo.idAnswerCaptchaFailText, null);
                    ErrorMessage = si.Text;
                    DoNotStore = true;
                }
                this.txtCaptcha.Text = null; // Always clear the value on a submit
            }

            this.qc.ValidateDependenciesAndReport(QuestionValid, ErrorMessage, ref Validates, ref CompleteErrorList, ref ControlToGetFocusId);
        }

        public override void Store(QuestionControl.ReportValue reporter, int StoreUserId, string StoreUserName)
        {
            // Answer is not stored in the DB
        }
    }

    /*----------------------------------------------------------------------------------------------------------*/

    public class Question_Button : QuestionType
    {
        /// <summary>
        /// True when an authorised previous answer is shown; GetAnswer then reads the check box
        /// instead of the button.
        /// </summary>
        bool Moderating;

        Label lblLastButton = new Label();
        Button btnButton = new Button();
        CheckBox chkButton = new CheckBox();
        Label lblchkButton = new Label();

        public Question_Button(QuestionControl _questionControl) : base(_questionControl)
        {
        }

        /// <summary>
        /// Two display modes. With an authorised previous answer, the page shows a check box
        /// labelled with the default value, plus the previous value. Otherwise it shows the button,
        /// preceded by a YES/NO label when last results exist.
        /// </summary>
        public override void Page_Load()
        {
            bool AnyLastValues;
            string s = qc.form.GetLastResult(qc.question, null, out AnyLastValues);
            if (AnyLastValues)
            {
                // A stored null means not pressed; any other stored value counts as pressed and
                // ticks the check box.
                lblLastButton.Text = "NO";
                if (s != null)
                {
                    lblLastButton.Text = "YES";
                    chkButton.Checked = true;
                }
            }

            string defValue = qc.GetDefaultValue();
            if (String.IsNullOrEmpty(defValue))
            {
                // Without a default value, the button shows a placeholder naming the question, so
                // it is never blank.
                defValue = qc.question.QuestionIdName + " default value not specified";
            }
            btnButton.Text = defValue;
            lblchkButton.Text = defValue;
            // From ASP/Server, a single c# function can cover mulpiple click events:
            // http://www.4guysfromrolla.com/webtech/082103-4.shtml
            btnButton.Click += new EventHandler(Button_Clicked);

            btnButton.ID = "form_" + qc.form.FormId + "_button_" + qc.question.QuestionId;
            btnButton.EnableViewState = false;
            qc.FocusControl = btnButton;
            if (qc.question.CssClass != null)
            {
                btnButton.CssClass = qc.question.CssClass;
                lblLastButton.CssClass = qc.question.CssClass;
                chkButton.CssClass = qc.question.CssClass;
                lblchkButton.CssClass = qc.question.CssClass;
            }
            else
            {
                btnButton.CssClass = "belmerix_Form_Question_Button";
                lblLastButton.CssClass = "belmerix_Form_Question_Button";
                chkButton.CssClass = "belmerix_Form_Question_Button";
                lblchkButton.CssClass = "belmerix_Form_Question_Button";
            }
            chkButton.ID = "form_" + qc.form.FormId + "_chkButton_" + qc.question.QuestionId;

            string lastRawAnswer = qc.form.GetLastResultAuthorised(qc.question, null);
            if (lastRawAnswer != null)
            {
                qc.addQuestionControl(chkButton);
                qc.addQuestionControl(lblchkButton);
                Moderating = true;
                // A missing last result compares as empty, so an empty previous answer shows as
                // the same.
                if (s == null) s = "";
                qc.addQuestionControl(new LiteralControl("<br />Previously: "));
                Label lbl = new Label();
                bool isEmpty = (lastRawAnswer.Length == 0);
                lbl.ForeColor = Color.Maroon;
                if (lastRawAnswer == s)
                {
                    lastRawAnswer = QuestionControl.PreviousSame;
                }
                else
                {
                    lbl.ForeColor = Color.Red;
                }
                if (isEmpty)
                {
                    lastRawAnswer = lastRawAnswer + QuestionControl.PreviousEmpty;
                }
                lbl.Text = HttpUtility.HtmlEncode(lastRawAnswer);
                qc.addQuestionControl(lbl);
            }
            else
            {
                if (AnyLastValues)
                {
                    qc.addQuestionControl(lblLastButton);
                }
                qc.addQuestionControl(btnButton);
            }
        }

        public override bool Enabled
        {
            set
            {
            }
        }

        public override void Crystalise()
        {
            // Refreshes the YES/NO label from the answer posted in this request.
            lblLastButton.Text = (GetAnswer() != null) ? "YES" : "NO";
        }

        public override string GetAnswer()
        {
            if (Moderating)
            {
                if (!chkButton.Checked) return null;
                return "True";
            }
            if (btnButton == null) return null;
            // Outside moderation the button counts as pressed when its UniqueID is among the
            // posted form values; browsers post a submit button's name only for the button that
            // was clicked.
            if (qc.Page.Request.Form[btnButton.UniqueID] != null)
            {
                return "True";
            }
            return null;
        }

        public override void SetAnswer(string answer)
        {
            throw new Exception("Question_Button.SetAnswer() not supported");
        }

        public override void Validate(bool DoingSubmitValidate, 
                                     ref bool Validates, 
                                     ref string CompleteErrorList, 
                                       ref string ControlToGetFocusId, 
                                       ref bool DoNotStore)
        {
            String theAnswer = GetAnswer();
            bool QuestionValid = (theAnswer != null) && (theAnswer.Length > 0);
            string ErrorMessage = null;

            if (qc.question.Required && !QuestionValid)
            {
                ErrorMessage = qc.form.siAnswerRequired.Text;
            }

            qc.ValidateDependenciesAndReport(QuestionValid, ErrorMessage,
                ref Validates, ref CompleteErrorList, ref ControlToGetFocusId);
        }

        public override void Store(QuestionControl.ReportValue reporter, int StoreUserId, string StoreUserName)
        {
            string theAnswer = GetAnswer();
            // A null answer is passed on as is when the button was not pressed.
            reporter(qc.group, qc.question, "", theAnswer);
        }

        /// <summary>
        /// Every IQuestionCallback control in the page receives the click as a submit, and the
        /// button is then disabled in the response.
        /// </summary>
        private void Button_Clicked(object sender, EventArgs e)
        {
            FindViewForm(qc.question.control.Page.Controls, sender, e);

            Button btn = (Button)sender;
            btn.Enabled = false;
        }

        /// <summary>
        /// Depth-first over the whole control tree; a matching control's own children are searched
        /// as well.
        /// </summary>
        private void FindViewForm(ControlCollection Controls, object sender, EventArgs e)
        {
            foreach (Control c in Controls)
            {
                if (c is IQuestionCallback)
                {
                    ((IQuestionCallback)c).CallSubmit(sender, e);
                }
                FindViewForm(c.Controls, sender, e);
            }
        }

    }

    /*----------------------------------------------------------------------------------------------------------*/

    public class Question_HiddenField : QuestionType
    {
        HiddenField fldHidden = new HiddenField();

        public Question_HiddenField(QuestionControl _questionControl) : base(_questionControl)
        {
        }

        /// <summary>
        /// Same order as the file question: the default value on first load, then any last stored
        /// result overrides it.
        /// </summary>
        public override void Page_Load()
        {
            if (!qc.Page.IsPostBack)
            {
                fldHidden.Value = qc.GetDefaultValue();
            }

            bool AnyLastValues;
            string s = qc.form.GetLastResult(qc.question, null, out AnyLastValues);
            if (AnyLastValues)
            {
                fldHidden.Value = s;
            }

            fldHidden.ID = "form_" + qc.form.FormId + "_text_" + qc.question.QuestionId;
            fldHidden.EnableViewState = false;
            qc.addQuestionControl(fldHidden);

            string lastRawAnswer = qc.form.GetLastResultAuthorised(qc.question, null);
            if (lastRawAnswer != null)
            {
                qc.addQuestionControl(new LiteralControl("<br />Previously: "));
                Label lbl = new Label();
                bool isEmpty = (lastRawAnswer.Length == 0);
                lbl.ForeColor = Color.Maroon;
                if (lastRawAnswer == fldHidden.Value)
                {
                    lastRawAnswer = QuestionControl.PreviousSame;
                }
                else
                {
                    lbl.ForeColor = Color.Red;
                }
                if (isEmpty)
                {
                    lastRawAnswer = lastRawAnswer + QuestionControl.PreviousEmpty;
                }
                lbl.Text = HttpUtility.HtmlEncode(lastRawAnswer);
                qc.addQuestionControl(lbl);
            }
        }

        public override bool Enabled
        {
            set
            {
                // NOT APPLICABLE
            }
        }

        public override void Crystalise()
        {
        }

        public override string GetAnswer()
        {
            if (fldHidden == null) return null;
            return fldHidden.Value;
        }

        public override void SetAnswer(string answer)
        {
            fldHidden.Value = answer;
        }

        public override void Validate(bool DoingSubmitValidate, 
                                                ref bool Validates, 
                                                ref string CompleteErrorList, 
                                ref string ControlToGetFocusId, 
                                ref bool DoNotStore)
        {
            if (fldHidden == null) return;

            string TheAnswer = fldHidden.Value;
            bool QuestionValid = (TheAnswer.Length > 0);
            string ErrorMessage = null;

            // When HTML is not allowed, a value that HTML_Clean changes is replaced by the cleaned
            // text and reported as an error; unchanged values make HTML_Clean return null.
            if (QuestionValid && !qc.question.HTML_OK)
            {
                string NakedAnswer = HTML_Clean(TheAnswer);
                if (NakedAnswer != null)
                {
                    StringInfo si = qc.form.GetStringInfo(StringInfo.idAnswerHTMLFail, StringInfo.idAnswerHTMLFailText,null);
                    ErrorMessage = si.Text;
                    fldHidden.Value = NakedAnswer;
                }
            }

            qc.ValidateDependenciesAndReport(QuestionValid, ErrorMessage,
                ref Validates, ref CompleteErrorList, ref ControlToGetFocusId);
        }

        public override void Store(QuestionControl.ReportValue reporter, int StoreUserId, string StoreUserName)
        {
            if (fldHidden == null) return;
            reporter(qc.group, qc.question, "", fldHidden.Value);
        }

        /// <summary>
        /// Returns null when nothing was removed, the text without tags when tags were removed, and
        /// "" when the remaining text fails the cross-site scripting check. Tags run from the first
        /// '&lt;' to the next '&gt;', e.g. "a&lt;b&gt;c&lt;/b&gt;" gives "ac"; a '&lt;' with no
        /// closing '&gt;' stops the stripping.
        /// </summary>
        public static string HTML_Clean(string src)
        {
            bool SomethingRemoved = false;

            for(;;)
            {
                // Strip any HTML tags:
                int tStart = src.IndexOf('<');
                if (tStart == -1) break;
                int tEnd = src.IndexOf('>', tStart);
                if (tEnd == -1) break;
                src = src.Substring(0, tStart) + src.Substring(tEnd+1);
                SomethingRemoved = true;
            }

            // Use the more sophisticated text-mode XS check to ensure someone
            // doesn't find some other way to execute script code or anything
            // else they shouldn't be able to.
            // NB: the client path shoudl have removed the important chars anyway!!
            int atStringIndex = -1;
            // A failed check empties the answer even when no tag was removed.
            if(CrossSiteScriptingValidation.IsDangerousString(src, out atStringIndex))
            {
                return "";
            }
            
            if (!SomethingRemoved) return null;
            return src;
        }

        /// <summary>
        /// Returns the cleaned text when HTML_Clean changed anything, otherwise the input
        /// unchanged.
        /// </summary>
        public static string HTML_Stripped(string src)
        {
            string Cleaned = Question_HiddenField.HTML_Clean(src);
            if (Cleaned != null) return Cleaned;
            return src;
        }
    }
}
