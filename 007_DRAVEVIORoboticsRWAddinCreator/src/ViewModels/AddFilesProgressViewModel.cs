using System;

namespace DRAVEVIO.Robotics.RWAddinCreator.ViewModels
{
    /// <summary>
    /// View model for add files progress
    /// </summary>
    public class AddFilesProgressViewModel : ObservableObject, IProgressInfo
    {
        #region Private Fields
        /// <summary>
        /// percentage
        /// </summary>
        private double progressValue;

        /// <summary>
        /// processstate
        /// </summary>
        private ProgressState progressState;

        /// <summary>
        /// message
        /// </summary>
        private string progressText;
        #endregion

        #region Constructor
        /// <summary>
        /// Initializes a new instance of the AddFilesProgressViewModel class.
        /// </summary>
        public AddFilesProgressViewModel()
        {
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// Progress Completed Event Handler
        /// </summary>
        public event EventHandler ProgressCompleted;

        /// <summary>
        /// Gets or sets progress value
        /// </summary>
        public double ProgressValue
        {
            get { return this.progressValue; }
            set
            {
                // Changes of 0.5 or less are dropped to limit UI updates. For example, going from
                // 10 to 10.4 keeps 10, while a later 10.6 is applied. The last step to 100 is
                // always applied.
                if (Math.Abs(value - this.progressValue) > 0.5 || (value == 100 && this.progressValue != 100))
                {
                    this.progressValue = value;
                    this.RaisePropertyChanged("ProgressValue");
                }
            }
        }

        /// <summary>
        /// Gets or sets progress state
        /// </summary>
        public ProgressState ProgressState
        {
            get { return this.progressState; }
            set
            {
                if (value != this.progressState)
                {
                    this.progressState = value;
                    this.RaisePropertyChanged("ProgressState");
                }
            }
        }

        /// <summary>
        /// Gets or sets progress text
        /// </summary>
        public string ProgressText
        {
            get { return this.progressText; }
            set
            {
                if (value != this.progressText)
                {
                    this.progressText = value;
                    this.RaisePropertyChanged("ProgressText");
                }
            }
        }

        #endregion

        /// <summary>
        /// method to raise the progress completed event
        /// </summary>
        public void OnProgressCompleted()
        {
            // Nothing is raised when there are no subscribers. The event is raised on the calling
            // thread.
            if (this.ProgressCompleted != null)
            {
                this.ProgressCompleted(this, new EventArgs());
            }
        }
    }
}
