// Stand-in for the web platform's TRequest, which hosts this library and is not shipped with it.
// It creates a plain HTTP request for the address.
using System.Net;

namespace Valbeto.Common.Components
{
	public static class TRequest
	{
		public static HttpWebRequest CreateRequest(string url)
		{
			return WebRequest.Create(url) as HttpWebRequest;
		}
	}
}
