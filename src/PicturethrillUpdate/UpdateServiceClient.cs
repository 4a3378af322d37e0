/*
 * WCF client of IUpdateService, in the form of Picturethrill's ErrorReportingServiceClient, with the
 * members PicturethrillUpdateWindow calls. The default constructor reads the IUpdateService endpoint
 * from the exe's config.
 */
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
[System.Diagnostics.DebuggerStepThroughAttribute()]
public class UpdateServiceClient : System.ServiceModel.ClientBase<IUpdateService>
{
	
	public UpdateServiceClient()
	{
	}
	
	public System.Version GetLatestVersion()
	{
		return base.Channel.GetLatestVersion();
	}
	
	public string GetSetupUrl(System.Version version)
	{
		return base.Channel.GetSetupUrl(version);
	}
}
