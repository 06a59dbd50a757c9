using System;

namespace Talnezo.Xeneth
{
	/// <summary>
	/// Flags enum: Invert combines with a mode, e.g. Mode16 | Invert equals 257.
	/// </summary>
	[Flags]
    public enum ColourMode : int
    {
        /// <summary> No processing is applied to the frame. </summary>
		Mode8 = 0,
        /// <summary> Frame is normalised to 16 bits gray. </summary>
		Mode16 = 1,
        /// <summary> Frame is passed through the colour profile provided. </summary>
		Profile = 2,
		/// <summary> Frame is inverted. </summary>
		Invert = 256
    }
}
