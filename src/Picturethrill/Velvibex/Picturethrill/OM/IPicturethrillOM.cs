/*
 * WCF service contract that lists provider names, selects an image provider by name and sets the
 * wallpaper, each as a separate operation.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;

namespace Velvibex.Picturethrill.OM
{
	[ServiceContract]
	public interface IPicturethrillOM
	{
		[OperationContract]
		void DoWork();
		[OperationContract]
		void SelectProvider(string providerName);
		[OperationContract]
		void SetWallpaper();
		[OperationContract]
		IList<String> GetAvailableProviderNames();
	}
}
