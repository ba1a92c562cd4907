/*
 * Abstract base for question types: each type keeps its QuestionControl in qc and supplies
 * loading, enabling, answer access, validation and storage, which QuestionControl forwards to the
 * single instance chosen in SetQuestion.
 */
namespace belmerix.Data.Form
{
    public abstract class QuestionType
    {
        /// <summary>
        /// Back reference to control.
        /// </summary>
        protected QuestionControl qc;

        public QuestionType(QuestionControl _questionControl)
        {
            qc = _questionControl;
        }

        /// <summary>
        /// Implements Page_Load of the control.
        /// </summary>
        public abstract void Page_Load();

        public abstract bool Enabled { set; }

        public abstract void Crystalise();

        public abstract string GetAnswer();

        public abstract void SetAnswer(string answer);

        public abstract void Validate(bool DoingSubmitValidate, ref bool Validates, ref string CompleteErrorList, ref string ControlToGetFocusId, ref bool DoNotStore);

        public abstract void Store(QuestionControl.ReportValue reporter, int StoreUserId, string StoreUserName);
        
    }
}
