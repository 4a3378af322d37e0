[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
[System.Diagnostics.DebuggerStepThroughAttribute()]
public class ErrorReportingServiceClient : System.ServiceModel.ClientBase<IErrorReportingService>, IErrorReportingService
{
	
	public ErrorReportingServiceClient()
	{
	}
	
	public ErrorReportingServiceClient(string endpointConfigurationName) : 
			base(endpointConfigurationName)
	{
	}
	
	public ErrorReportingServiceClient(string endpointConfigurationName, string remoteAddress) : 
			base(endpointConfigurationName, remoteAddress)
	{
	}
	
	public ErrorReportingServiceClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
			base(endpointConfigurationName, remoteAddress)
	{
	}
	
	public ErrorReportingServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
			base(binding, remoteAddress)
	{
	}
	
	public void ReportError(string errorMessage, string appName, System.Version appVersion)
	{
		base.Channel.ReportError(errorMessage, appName, appVersion);
	}
	
	public System.Threading.Tasks.Task ReportErrorAsync(string errorMessage, string appName, System.Version appVersion)
	{
		return base.Channel.ReportErrorAsync(errorMessage, appName, appVersion);
	}
}
