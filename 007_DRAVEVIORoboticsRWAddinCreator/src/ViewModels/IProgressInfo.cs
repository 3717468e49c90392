using System.Runtime.CompilerServices;

namespace DRAVEVIO.Robotics.RWAddinCreator.ViewModels
{
    /// <summary>
    /// Defines whether the progress is in a preparing or progressing state.
    /// </summary>
    public enum ProgressState
    {
        /// <summary>
        /// Indicates the progress is in a preparing state.
        /// </summary>
        Preparing = 0x0,
        /// <summary>
        /// Indicates the progress is in a progressing state.
        /// </summary>
        Progressing = 0x1,
    }

    /// <summary>
    /// Progress state that a progress view binds to while work runs.
    /// </summary>
    interface IProgressInfo
    {
        /// <summary>
        /// The range of the value depends on the progress view that binds to it.
        /// </summary>
        double ProgressValue { get; set; }
        string ProgressText { get; set; }
        /// <summary>
        /// Preparing comes before Progressing and can mark the stage before a meaningful value
        /// exists.
        /// </summary>
        ProgressState ProgressState { get; set; }
    }
}
