namespace telnevo.Modules.oauthclientsso.Components
{
	/// <summary>
	/// Feature controller for ModuleBuilder
	/// </summary>
	public class FeatureController
	{
		 
	}
}
