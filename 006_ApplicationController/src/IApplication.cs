using ElbeRen;

namespace ApplicationController
{
	/// <summary>
	/// Interface of an application that processes frames.
	/// </summary>
	public interface IApplication
	{

		#region methods

        /// <summary>
        /// Reset the Structure.
        /// </summary>
        void Reset();


        /// <summary>
        /// Process one frame.
        /// </summary>
		void ProcessFrame();

		#endregion
	} // interface IApplication
} // namespace ApplicationController
