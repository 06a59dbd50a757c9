namespace Talnezo.Xeneth
{
	// This API supports direct queries of various Xeneth locations.
	public enum XDirectories
	{
		/// <summary> 
		///    Installation location XSetPath.
		/// </summary>
		FilterData = 0,
		/// <summary> 
		///    Location of all script files used to drive the camera behaviour.
		/// </summary>
		ScriptRoot,
		/// <summary> 
		///    Location of any calibrations loaded by the caller.
		/// </summary>
		Calibrations,
		/// <summary> 
		///    Location of executables.
		/// </summary>
		InstallDir,
		/// <summary> 
		///    Location of all plugin DLL's load by XSetPath.
		/// </summary>
		Plugins,
		/// <summary>
		///    Location of the cache.
		/// </summary>
		CachePath,
		/// <summary> 
		///    Location of SDK resources, like color maps.
		/// </summary>
		SdkResources,
		/// <summary> 
		///    Location of the currently set current working directory used to set the camera.
		/// </summary>
		Xeneth
	}
}
