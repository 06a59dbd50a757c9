using System;

namespace Talnezo.Xeneth
{
	/// <summary>
	/// Values 0 to 3 are explicit, so reordering members keeps their numbers.
	/// </summary>
	public enum TempConvT : int 
	{
		/// <summary> Convert temperature to kelvin. </summary>
		Kelvin = 0,
		/// <summary> Convert temperature to degrees Celcius. </summary>
		Celsius = 1,
		/// <summary> Convert temperature to degrees Fahrenheit. </summary>
		Fahrenheit = 2,
		/// <summary> Convert temperature to Watts per m<sup>2</sup>. </summary>
		WMM2 = 3
	}
}
