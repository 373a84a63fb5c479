using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;
namespace Source.Tests {
using Microsoft.Win32;
/// <summary>
/// Starts the program as Main does, against a registry store in a temporary folder and feeds served
/// from 127.0.0.1. The tests share the store, so they stay in this one class and run one at a time.
/// </summary>
public class ProgramTests {
	const string Key = @"Software\Microsoft\CHome\rp5weather";
	static RegistryKey Machine { get { return Registry.LocalMachine; } }

	static ProgramTests() {
		Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()));
		// Requests for any host but this one, such as the default feed address, go to a closed port.
		WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + FreePort() + "/", true);
	}

	static int FreePort() {
		TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
		listener.Start();
		int port = ((IPEndPoint)listener.LocalEndpoint).Port;
		listener.Stop();
		return port;
	}

	// Clears the program's key, writes the settings when a url is given, and runs the program, which
	// must end by itself: a dialog it shows would wait for ever.
	static void Run(string url, string label) {
		Machine.DeleteSubKeyTree(Key, false);
		if (url != null) {
			using (RegistryKey k = Machine.CreateSubKey(Key)) {
				k.SetValue("SkinName", "S");
				k.SetValue("PluginLabel", label);
				k.SetValue("url", url);
			}
		}
		Thread program = new Thread(() => new Dbasic.b4p(new string[0])) { IsBackground = true };
		program.Start();
		Assert.True(program.Join(60000), "The program did not end by itself.");
	}

	// Serves a feed of the given steps once and runs the program against it.
	static void RunWithFeed(string label, params string[] steps) {
		string url = "http://127.0.0.1:" + FreePort() + "/";
		HttpListener listener = new HttpListener();
		listener.Prefixes.Add(url);
		listener.Start();
		listener.GetContextAsync().ContinueWith(t => {
			byte[] body = Encoding.UTF8.GetBytes("<weather><point><point_name_trim>Москва</point_name_trim><point_date_time>2012-3-05 08:12</point_date_time>" + string.Concat(steps) + "</point></weather>");
			t.Result.Response.OutputStream.Write(body, 0, body.Length);
			t.Result.Response.Close();
		});
		try {
			Run(url + "feed", label);
		}
		finally {
			listener.Close();
		}
	}

	static string Step(string datetime, int cloud, int temperature, int falls, int drops) {
		return "<timestep><time_step>3</time_step><datetime>" + datetime + "</datetime><G>3</G><HHii>" + datetime.Split(' ')[1] + "</HHii><cloud_cover>" + cloud + "</cloud_cover><precipitation>0.5</precipitation><pressure>748</pressure><temperature>" + temperature + "</temperature><humidity>80</humidity><wind_direction>С-З</wind_direction><wind_velocity>4</wind_velocity><falls>" + falls + "</falls><drops>" + drops + "</drops></timestep>";
	}

	static object Value(string key, string name) {
		using (RegistryKey k = Machine.OpenSubKey(key)) {
			return k == null ? null : k.GetValue(name);
		}
	}

	// A page's values joined: img1|img2|temperature|datetime|falls|cloud_cover, then wind.
	static string Page(int n) {
		return string.Join("|", new[] { "img1", "img2", "temperature", "datetime", "falls", "cloud_cover", "wind" }.Select(name => Value(Key + @"\Page" + n, name)));
	}

	static void AssertPages(params string[] pages) {
		for (int n = 1; n <= 4; n++) Assert.Equal(pages[n - 1] + "|Ветер 4 м/с С-З", Page(n));
	}

	[Fact]
	public void FirstRunWritesDefaultSettings() {
		Run(null, null);
		Assert.EndsWith(@"\Default", (string)Value(Key, "SkinName"));
		Assert.Equal("%t ºC %pn", Value(Key, "PluginLabel"));
		Assert.Equal("http://rp5.ru/xml/6560/ru", Value(Key, "url"));
		Assert.Equal(0, Value(Key, "Updated"));
	}

	[Fact]
	public void UpdateWritesFourPagesLabelAndUpdated() {
		RunWithFeed("%pn %HH %cc %pc %ps %rt %t %h %wd %wv",
			Step("2012-3-05 09:00", 5, -3, 0, 0),
			Step("2012-3-06 10:00", 25, 0, 1, 2),
			Step("2012-3-07 15:00", 50, 5, 2, 5),
			Step("2012-3-08 21:00", 75, 12, 3, 6));
		AssertPages(
			@"S\1n.png|S\clear.png|-3 °C|Ночь, пн 5 марта|Без осадков|Ясно",
			@"S\2d.png|S\d1.png|0 °C|День, вт 6 марта|Дождь|Небольшая облачность",
			@"S\3d.png|S\ds2.png|+5 °C|День, ср 7 марта|Дождь со снегом|Облачно с прояснениями",
			@"S\4d.png|S\s3.png|+12 °C|День, чт 8 марта|Снег|Значительная облачность");
		Assert.Matches(@"^Москва 09:00 5 0\.5 748 \d\d:\d\d -3 80 С-З 4$", (string)Value(Key + @"\CondensedPage", "PluginLabel"));
		Assert.Equal(1, Value(Key, "Updated"));
	}

	[Fact]
	public void UnreachableFeedEndsWithoutPages() {
		Run("http://127.0.0.1:" + FreePort() + "/", "%t");
		Assert.Null(Machine.OpenSubKey(Key + @"\Page1"));
		Assert.Equal(0, Value(Key, "Updated"));
	}

	// The cloud, falls, hour and day edges, the other weekdays and months the first feed left out.
	[Fact]
	public void PagesFollowTheRemainingRules() {
		RunWithFeed("%t",
			Step("2012-3-09 03:00", 0, -10, 1, 3),
			Step("2012-3-10 12:00", 10, 1, 1, 6),
			Step("2012-3-11 18:00", 30, 2, 2, 2),
			Step("2012-1-02 06:00", 70, -1, 2, 6));
		AssertPages(
			@"S\1n.png|S\d2.png|-10 °C|Ночь, пт 9 марта|Дождь|Ясно",
			@"S\1d.png|S\d3.png|+1 °C|День, сб 10 марта|Дождь|Небольшая облачность",
			@"S\2d.png|S\ds1.png|+2 °C|День, вс 11 марта|Дождь со снегом|Переменная облачность",
			@"S\3n.png|S\ds3.png|-1 °C|Ночь, пн 2 января|Дождь со снегом|Значительная облачность");
		RunWithFeed("%t",
			Step("2012-12-25 12:00", 90, 3, 3, 2),
			Step("2012-10-10 12:00", 49, 4, 3, 5),
			Step("2012-11-20 00:00", 74, -20, 0, 0),
			Step("2012-2-29 23:00", 89, 7, 1, 5));
		AssertPages(
			@"S\4d.png|S\s1.png|+3 °C|День, вт 25 декабря|Снег|Пасмурная погода",
			@"S\2d.png|S\s2.png|+4 °C|День, ср 10 октября|Снег|Переменная облачность",
			@"S\3n.png|S\clear.png|-20 °C|Ночь, вт 20 ноября|Без осадков|Значительная облачность",
			@"S\4d.png|S\d2.png|+7 °C|День, ср 29 февраля|Дождь|Значительная облачность");
	}
}
}
