using System;

namespace DRAVEVIO.Robotics.RWAddinCreator
{
	/// <summary>
	/// This class provides a global notification to know if there's any unSaved changes made on an addin project dynamically
    /// The ProductManifest Instance calls the IsDirty method to know if any changes are made. When a dirty event arrives,
    /// it updates the menu items and toolbar items to show the addin project has unsaved changes
	/// </summary>
	public sealed class IsDirtyTracker
	{
		#region SingleTon Instance of IsDirtyTracker and Event IsDirtyChanged announcement

		/// <summary>
		/// static and readonly to allow only one instance ot IsDirtyTracker to be instantiated
		/// </summary>
		private static readonly IsDirtyTracker instance = new IsDirtyTracker();

		/// <summary>
		/// to raise the isDirtyChanged event
		/// </summary>
		public event EventHandler IsDirtyChanged;

		/// <summary>
		/// private constructor to avoid creating a new instance every time on the class
		/// </summary>
		private IsDirtyTracker() { }

		/// <summary>
		/// Public static Instance method that returns the Instance of IsDirtyTracker to the 
		/// caller in the application
		/// Singleton Design Pattern 
		/// </summary>
		public static IsDirtyTracker Instance
		{
			// The instance is created once by the static initializer, so every caller shares the
			// same dirty state and event.
			get { return instance; }
		}

		#endregion

		#region IsDirty Code and OnIdDirtyChanged method

		/// <summary>
		/// making isDirty to false as we need to initialize isDirty to false when the IsDirtyTracker is 
		/// initialized
		/// </summary>
		private bool isDirty = false;

		/// <summary>
		/// Public Boolean parameter to expose isDirty to other classes
		/// </summary>
		public bool IsDirty
		{
			get { return isDirty; }
			set
			{
                //Set the property only if the value changes
				if (value !=isDirty)
				{
					isDirty = value;
                    //Once the property is changed, raise the event for IsDirtyChange
					OnIsDirtyChanged();
				}
			}
		}

		/// <summary>
		/// To remove redundancy of code of isDirtyProperty = true; and raising the event of
		/// IsDirtyChange
		/// For readability purpose this will be more clarified when we are setting when there is
		/// a change made in addin
		/// </summary>
		public void SetIsDirty()
		{
			// Use after any project edit. Subscribers are notified only on the clean-to-dirty
			// transition.
			IsDirty = true;
		}

		/// <summary>
		/// To remove redundancy of code of isDirtyProperty = false; and raising the event of
		/// IsDirtyChange
		/// For readability purpose this will be more clarified when we are resetting the IsDirty.
        /// Which means when there is NO change made in addin
		/// </summary>
		public void ResetIsDirty()
		{
			// Use after a save or load. It raises the event only if the project was dirty.
			IsDirty = false;
		}

        /// <summary>
        /// Method to raise the event that whenever IsDirty property is getting changed raise the IsDirtyChanged event
        /// </summary>
        private void OnIsDirtyChanged()
        {
            // The null-conditional call skips raising when there are no subscribers. Handlers run
            // on the thread that changed IsDirty.
            IsDirtyChanged?.Invoke(this, new EventArgs());
        }

		#endregion
	}
}
