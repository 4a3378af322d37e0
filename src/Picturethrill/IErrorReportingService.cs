using System;
using System.ServiceModel;
using System.Threading.Tasks;

[System.CodeDom.Compiler.GeneratedCode("System.ServiceModel", "4.0.0.0")]
[ServiceContract(ConfigurationName = "IErrorReportingService")]
public interface IErrorReportingService
{
	[OperationContract(Action = "http://tempuri.org/IErrorReportingService/ReportError", ReplyAction = "http://tempuri.org/IErrorReportingService/ReportErrorResponse")]
	void ReportError(string errorMessage, string appName, Version appVersion);

	[OperationContract(Action = "http://tempuri.org/IErrorReportingService/ReportError", ReplyAction = "http://tempuri.org/IErrorReportingService/ReportErrorResponse")]
	Task ReportErrorAsync(string errorMessage, string appName, Version appVersion);
}
