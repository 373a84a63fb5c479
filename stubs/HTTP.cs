// Replacement for the HTTP library the program was written against: the members it calls, on
// System.Net's HttpWebRequest and HttpWebResponse.
using System.IO;
using System.Text;
namespace HTTP {
public class WebRequest {
	private System.Net.WebRequest request;
	public WebRequest(string url) {
		request = System.Net.WebRequest.Create(url);
	}
	// In milliseconds.
	public int TimeOut {
		get { return request.Timeout; }
		set { request.Timeout = value; }
	}
	// A failed request throws.
	public System.Net.WebResponse GetResponse() {
		return request.GetResponse();
	}
}
public class WebResponse {
	public System.Net.WebResponse Value;
	// The body as UTF-8 text.
	public string GetString() {
		using (StreamReader reader = new StreamReader(Value.GetResponseStream(), Encoding.UTF8)) {
			return reader.ReadToEnd();
		}
	}
	public void Close() {
		Value.Close();
	}
}
}
