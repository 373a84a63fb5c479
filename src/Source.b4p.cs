/*
 * Fetches a weather feed once at startup and publishes it as registry values for another program
 * to read. The constructor registers the subs and builds the shared tables in _globals. It then
 * runs __main_app_start, which calls __main_load to read or create the settings under the
 * rp5weather key, and then __main_update to download the feed from the stored url. __main_parse
 * cuts the XML text into the 4-by-13 var__main_weather table with plain IndexOf searches.
 * __main_save turns each row into the values of pages Page1 to Page4 and a condensed label, and
 * sets the Updated flag last. Each sub catches its own errors: after a set point it records state
 * in its err__ field and localVars and calls itself again to resume, and otherwise it reports
 * through ShowError.
 */
using System;
using System.IO;
using System.Collections;
using System.Threading;
using System.Windows.Forms;
using System.Reflection;
using System.Drawing;
using System.Data;
using System.Text;
using System.Globalization;
using Dbasic;
using Dbasic.EnhancedControls;
namespace Dbasic {
/// <summary>
/// Holds the runtime state that all subs share: the control table, open streams, formats, and the
/// error state used to resume a sub.
/// </summary>
public class b4p {
	/// <summary>
	/// Signatures for the subs kept in htSubs. Each takes zero to three strings and returns a
	/// string.
	/// </summary>
	public delegate string del0();
	public delegate string del1(string a);
	public delegate string del2(string a, string b);
	public delegate string del3(string a, string b, string c);
	public  const  double fixX = 1;
	public  const  double fixY = 1;
	public Dbasic.EnhancedControls.CEnhancedForm mainForm;
	public Dbasic.EnhancedControls.CEnhancedForm shownForm;
	public Dbasic.EnhancedControls.CEnhancedObject CEnhancedObject;
	public  System.Collections.CaseInsensitiveComparer caseNotCompare;
	public  System.Collections.Comparer caseCompare;
	public  CCompareNumbers numbersCompare;
	/// <summary>
	/// Set once the program starts shutting down. After that, ShowError returns true at once
	/// without asking again.
	/// </summary>
	public  bool quitFlag;
	Other Other;
	/// <summary>
	/// Maps each sub name to its delegate. initialize fills it once.
	/// </summary>
	public Hashtable htSubs = new Hashtable();
	/// <summary>
	/// Name-to-object table of controls and library objects. CEnhancedObject.htShemotAzamim holds
	/// the reverse object-to-name map, so when an object is replaced both tables are updated
	/// together.
	/// </summary>
	public CHtControls htControls = new CHtControls();
	public ASCIIEncoding ae = new ASCIIEncoding();
	public string sender = "";
	/// <summary>
	/// Open streams by key. CloseProgram closes each one as an IStream and then empties the table.
	/// </summary>
	public Hashtable htStreams = new Hashtable();
	/// <summary>
	/// Snapshot of a sub's locals, taken in its catch block just before it calls itself again. The
	/// re-entered call reads them back by position.
	/// </summary>
	private string[] localVars;
	public Color transColor = Color.Violet;
	public SolidBrush foreBrush = new SolidBrush(Color.Violet);
	/// <summary>
	/// Fixed en-US culture with user overrides off, used for every number parse and format here.
	/// The decimal point is therefore "." and day names come out in English, whatever the device
	/// settings.
	/// </summary>
	public static CultureInfo cul = new CultureInfo("en-US", false);
	public static double scaleX = 1;
	public static double scaleY = 1;
	public static bool autoScale = false;
	/// <summary>
	/// Shared date pattern. __main_save rewrites it as it works, so after a full save it holds
	/// "dd".
	/// </summary>
	public string dateFormat;
	public string timeFormat;
	public string b4pdir;
	public static string cPPC;
public Thread tdRunning;
	/// <summary>
	/// Last exception caught on a sub's resume path. It is kept after the sub carries on.
	/// </summary>
	public Exception lastError;
	private string[] var__main_args;
	/// <summary>
	/// Entry point. The constructor does all the work, including the message loop when a form is
	/// shown.
	/// </summary>
	private static void Main(string[] args) {
		new b4p(args);
	}
	private Random rnd = new Random();
	/// <summary>
	/// Binds a sub to an event of the object registered under name. An object that implements
	/// IEnhancedControl hooks the event itself; any other object goes through CEnhancedObject
	/// together with its name.
	/// </summary>
	private void AddRuntimeEvent(string name, string eventName, string subName) {
		if (htControls[name] is IEnhancedControl) {
			((IEnhancedControl)htControls[name]).AddRunTimeEvent(eventName, subName);
		}
		else {
			CEnhancedObject.AddRunTimeEvent(htControls[name], name, eventName, subName); 

		}
	}
	/// <summary>
	/// String equality in which an empty string and "0" also match each other in either order, so
	/// an unset value counts as zero. Example: ("", "0") and ("0", "") are true, while ("", "00")
	/// is false.
	/// </summary>
	public  bool CompareEqual(string lSide, string rSide) {
		if (((lSide == "" && rSide == "0") || (lSide == "0" && rSide == ""))) return true;
		return lSide == rSide;
		
	}
	/// <summary>
	/// One-sided form: only an empty left side matches "0" on the right. __main_save relies on
	/// this, so an empty falls value compares equal to "0" and an empty temperature gets no plus
	/// sign.
	/// </summary>
	public  bool LCompareEqual(string lSide, string rSide) {
		if (((lSide == "" && rSide == "0"))) return true;
		return lSide == rSide;
		
	}
	/// <summary>
	/// Mirror of LCompareEqual: only "0" on the left matches an empty right side.
	/// </summary>
	public  bool RCompareEqual(string lSide, string rSide) {
		if (((lSide == "0" && rSide == ""))) return true;
		return lSide == rSide;
		
	}
	/// <summary>
	/// Reports an error in the named sub and asks whether to go on. It returns true when the
	/// program should stop, either because quitFlag was already set (no dialog is shown) or because
	/// the user chose No.
	/// </summary>
	public  bool ShowError(Exception ex, string subName) {
		Cursor.Current = Cursors.Default;
		if (quitFlag) return true;
		// Each enabled timer in htControls is stopped while the question is open, so it cannot
		// tick meanwhile. Only these timers are turned back on afterwards, so timers that were
		// already off stay off.
		ArrayList sTimers = new ArrayList();
		foreach (DictionaryEntry de in htControls) {
			Object o = de.Value;
			if (o is System.Windows.Forms.Timer && ((System.Windows.Forms.Timer)o).Enabled) {
				((System.Windows.Forms.Timer)o).Enabled = false;
				sTimers.Add(o);
			}
		}
		if (MessageBox.Show("An error occurred on sub "+subName+".\r\n\r\n"+ex.Message+"\r\nContinue?", "Basic4ppc", MessageBoxButtons.YesNo, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1) == DialogResult.No) {
			// quitFlag is set before the form closes, so an error raised while shutting down
			// returns at once from ShowError.
			quitFlag = true;
			if (mainForm != null) {
				mainForm.Close();
			}
			return true;
		}
		// On Yes the stopped timers resume, and false tells the caller to go on.
		foreach (System.Windows.Forms.Timer t in sTimers) {
			t.Enabled = true;
		}
		return false;
	}
	/// <summary>
	/// Tears down runtime state. It marks the program as quitting, clears the reverse name map and
	/// closes every stream. It then walks htControls, closing forms other than mainForm, stopping
	/// timers and disposing anything disposable. Dispose errors are swallowed so that one object
	/// cannot stop the rest from being released.
	/// </summary>
	public void CloseProgram() {
		quitFlag = true;
		shownForm = null;
		if (CEnhancedObject.htShemotAzamim != null) CEnhancedObject.htShemotAzamim.Clear();
		foreach (DictionaryEntry de in htStreams) {
			((IStream)de.Value).Close();
		}
		htStreams.Clear();
		foreach (DictionaryEntry de in htControls) {
			Object o = de.Value;
			// mainForm is not closed here, but like any IDisposable it is disposed below.
			if (o is CEnhancedForm && o != mainForm) ((CEnhancedForm)o).Close();
			else if (o is System.Windows.Forms.Timer) ((System.Windows.Forms.Timer)o).Enabled = false;
			try {
				if (o != null && o is IDisposable) ((IDisposable)o).Dispose();
			} catch {}
		}
		// Both tables are cleared after the loops rather than inside them, since a Hashtable
		// changed during foreach makes the enumeration throw.
		htControls.Clear();
		GC.Collect();
		Cursor.Current = Cursors.Default;
	}
/// <summary>
/// Sets up the runtime and runs the program. It sets the format defaults, the program directory and
/// the platform flag, then calls initialize, _globals and __main_app_start in that order. Any
/// exception escaping these steps ends in a single message box.
/// </summary>
public b4p(string[] args) {
try {
	CEnhancedObject = new CEnhancedObject(this);
	this.Other = new Other(this);
dateFormat = "MM/dd/yyyy";
timeFormat = "HH:mm";
tdRunning = System.Threading.Thread.CurrentThread;
// The directory taken from the CodeBase URI can still carry a "file:\" prefix; when it does, those
// six characters are removed to leave a plain path.
b4pdir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetName().CodeBase);
// cPPC stays "true" unless the prefix was found and the platform is not Windows CE.
cPPC = "true";
if (b4pdir.StartsWith(@"file:\")) {
	b4pdir = b4pdir.Remove(0,6);
	if (Environment.OSVersion.Platform != PlatformID.WinCE) cPPC = "false";
}

var__main_args = args;

// The order matters: initialize fills htSubs, and _globals creates var__main_weather and the month
// names that __main_parse and __main_save index into. Only then does the main sub run.
initialize();
_globals();
__main_app_start();

// Application.Run is entered only if a sub set shownForm. Otherwise the constructor returns and
// Main ends.
if (shownForm!=null) 
	Application.Run(shownForm);
}
catch (Exception ex) { 
	MessageBox.Show("Error loading program.\n"+ex.Message, "Basic4ppc", MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
}
}
/// <summary>
/// Four forecast rows by 13 columns, each holding the raw text between matching tags. Columns 0
/// (point name) and 1 (point date time) are filled in row 0 only. The rest are 2 datetime, 3 HHii,
/// 4 cloud_cover, 5 precipitation, 6 pressure, 7 temperature, 8 humidity, 9 wind_direction, 10
/// wind_velocity, 11 falls and 12 drops.
/// </summary>
private string[,] var__main_weather;
/// <summary>
/// Month names with a leading space. __main_save indexes them 0 to 11 by month number minus 1.
/// </summary>
private string[] var__main_mounth;
/// <summary>
/// Creates the shared tables. The constructor calls it once, before any sub uses them.
/// </summary>
private string _globals() {
var__main_weather = new string[4,13];
var__main_mounth = new String[] {" января", " февраля", " марта", " апреля", " мая", " июня", " июля", " августа", " сентября", " октября", " ноября", " декабря"};
return "";
}
/// <summary>
/// Resume point for __main_parse. It is nonzero only while a call is re-entering after a caught
/// error.
/// </summary>
private int err__main_parse;
/// <summary>
/// Fills var__main_weather from the feed text. For each field it finds the opening tag, then the
/// matching closing tag after it, and takes the text in between. Tag positions are kept as strings
/// and turned back into numbers with double.Parse before use.
/// </summary>
private string __main_parse(string var__main_feed) {
string var__main_row = "";
string var__main_open = "";
string var__main_timeclose = "";
string var__main_close = "";
string var__main_timeopen = "";
int  errorLabel = 0;
// On re-entry the locals come back from localVars in the order the catch stored them. Resume point
// 1 then ends the call with "", so the cells filled before the error stay as they are and the rest
// are left unchanged.
try {
if (err__main_parse > 0) 
    { 
var__main_timeopen = localVars[4];
var__main_close = localVars[3];
var__main_timeclose = localVars[2];
var__main_open = localVars[1];
var__main_row = localVars[0];
if (err__main_parse == 1)  { 
err__main_parse = 0;
return "";}
}
errorLabel = 1;

var__main_open = var__main_feed.IndexOf("<point_name_trim>", 0).ToString(cul);


var__main_close = var__main_feed.IndexOf("</point_name_trim>", (int)(var__main_open==""? 0 : double.Parse(var__main_open, cul))).ToString(cul);

// The text starts right after the opening tag, and 17 is the length of "<point_name_trim>". The
// closing search starts at the opening position, so a closing tag earlier in the text is skipped.
// Example: with open at 100 and close at 130, 130 - 100 - 17 = 13 characters are taken from
// position 117.
var__main_weather[0, 0] = Other.SubString(var__main_feed, (int)((var__main_open==""? 0 : double.Parse(var__main_open, cul)) + 17), (int)((var__main_close==""? 0 : double.Parse(var__main_close, cul)) - (var__main_open==""? 0 : double.Parse(var__main_open, cul)) - 17));

// This search starts at the closing name tag, so it finds the first "<point_date_time>" after the
// name. 17 is also the length of this tag.
var__main_timeopen = var__main_feed.IndexOf("<point_date_time>", (int)(var__main_close==""? 0 : double.Parse(var__main_close, cul))).ToString(cul);


var__main_timeclose = var__main_feed.IndexOf("</point_date_time>", (int)(var__main_timeopen==""? 0 : double.Parse(var__main_timeopen, cul))).ToString(cul);

var__main_weather[0, 1] = Other.SubString(var__main_feed, (int)((var__main_timeopen==""? 0 : double.Parse(var__main_timeopen, cul)) + 17), (int)((var__main_timeclose==""? 0 : double.Parse(var__main_timeclose, cul)) - (var__main_timeopen==""? 0 : double.Parse(var__main_timeopen, cul)) - 17));

// Drops everything before the first "<time_step>", so the row loop's searches from position 0 land
// in the forecast blocks and not in the header.
var__main_feed = Other.SubString(var__main_feed, var__main_feed.IndexOf("<time_step>", 0), (var__main_feed.Length - var__main_feed.IndexOf("<time_step>", 0) + 1));

// var__main_row is the row index as a string and moves with i. The loop always runs four times, for
// rows 0 to 3.
var__main_row = "0";

for (double i = double.Parse(var__main_row, cul); i <= 3; i ++) { 
// Every field is read the same way, using its own tag length as the offset: 10 for "<datetime>", 6
// for "<HHii>", and so on. Example: in "<temperature>-3</temperature>", open is 0 and close is 15,
// so 15 - 0 - 13 = 2 characters from position 13 give "-3". All searches in a row start at 0, so
// each one finds the first such tag in the remaining feed.
var__main_open = var__main_feed.IndexOf("<datetime>", 0).ToString(cul);


var__main_close = var__main_feed.IndexOf("</datetime>", (int)(var__main_open==""? 0 : double.Parse(var__main_open, cul))).ToString(cul);

var__main_weather[(var__main_row==""? 0 : int.Parse(var__main_row, cul)), 2] = Other.SubString(var__main_feed, (int)((var__main_open==""? 0 : double.Parse(var__main_open, cul)) + 10), (int)((var__main_close==""? 0 : double.Parse(var__main_close, cul)) - (var__main_open==""? 0 : double.Parse(var__main_open, cul)) - 10));

var__main_open = var__main_feed.IndexOf("<HHii>", 0).ToString(cul);


var__main_close = var__main_feed.IndexOf("</HHii>", (int)(var__main_open==""? 0 : double.Parse(var__main_open, cul))).ToString(cul);

var__main_weather[(var__main_row==""? 0 : int.Parse(var__main_row, cul)), 3] = Other.SubString(var__main_feed, (int)((var__main_open==""? 0 : double.Parse(var__main_open, cul)) + 6), (int)((var__main_close==""? 0 : double.Parse(var__main_close, cul)) - (var__main_open==""? 0 : double.Parse(var__main_open, cul)) - 6));

var__main_open = var__main_feed.IndexOf("<cloud_cover>", 0).ToString(cul);


var__main_close = var__main_feed.IndexOf("</cloud_cover>", (int)(var__main_open==""? 0 : double.Parse(var__main_open, cul))).ToString(cul);

var__main_weather[(var__main_row==""? 0 : int.Parse(var__main_row, cul)), 4] = Other.SubString(var__main_feed, (int)((var__main_open==""? 0 : double.Parse(var__main_open, cul)) + 13), (int)((var__main_close==""? 0 : double.Parse(var__main_close, cul)) - (var__main_open==""? 0 : double.Parse(var__main_open, cul)) - 13));

var__main_open = var__main_feed.IndexOf("<precipitation>", 0).ToString(cul);


var__main_close = var__main_feed.IndexOf("</precipitation>", (int)(var__main_open==""? 0 : double.Parse(var__main_open, cul))).ToString(cul);

var__main_weather[(var__main_row==""? 0 : int.Parse(var__main_row, cul)), 5] = Other.SubString(var__main_feed, (int)((var__main_open==""? 0 : double.Parse(var__main_open, cul)) + 15), (int)((var__main_close==""? 0 : double.Parse(var__main_close, cul)) - (var__main_open==""? 0 : double.Parse(var__main_open, cul)) - 15));

var__main_open = var__main_feed.IndexOf("<pressure>", 0).ToString(cul);


var__main_close = var__main_feed.IndexOf("</pressure>", (int)(var__main_open==""? 0 : double.Parse(var__main_open, cul))).ToString(cul);

var__main_weather[(var__main_row==""? 0 : int.Parse(var__main_row, cul)), 6] = Other.SubString(var__main_feed, (int)((var__main_open==""? 0 : double.Parse(var__main_open, cul)) + 10), (int)((var__main_close==""? 0 : double.Parse(var__main_close, cul)) - (var__main_open==""? 0 : double.Parse(var__main_open, cul)) - 10));

var__main_open = var__main_feed.IndexOf("<temperature>", 0).ToString(cul);


var__main_close = var__main_feed.IndexOf("</temperature>", (int)(var__main_open==""? 0 : double.Parse(var__main_open, cul))).ToString(cul);

var__main_weather[(var__main_row==""? 0 : int.Parse(var__main_row, cul)), 7] = Other.SubString(var__main_feed, (int)((var__main_open==""? 0 : double.Parse(var__main_open, cul)) + 13), (int)((var__main_close==""? 0 : double.Parse(var__main_close, cul)) - (var__main_open==""? 0 : double.Parse(var__main_open, cul)) - 13));

var__main_open = var__main_feed.IndexOf("<humidity>", 0).ToString(cul);


var__main_close = var__main_feed.IndexOf("</humidity>", (int)(var__main_open==""? 0 : double.Parse(var__main_open, cul))).ToString(cul);

var__main_weather[(var__main_row==""? 0 : int.Parse(var__main_row, cul)), 8] = Other.SubString(var__main_feed, (int)((var__main_open==""? 0 : double.Parse(var__main_open, cul)) + 10), (int)((var__main_close==""? 0 : double.Parse(var__main_close, cul)) - (var__main_open==""? 0 : double.Parse(var__main_open, cul)) - 10));

var__main_open = var__main_feed.IndexOf("<wind_direction>", 0).ToString(cul);


var__main_close = var__main_feed.IndexOf("</wind_direction>", (int)(var__main_open==""? 0 : double.Parse(var__main_open, cul))).ToString(cul);

var__main_weather[(var__main_row==""? 0 : int.Parse(var__main_row, cul)), 9] = Other.SubString(var__main_feed, (int)((var__main_open==""? 0 : double.Parse(var__main_open, cul)) + 16), (int)((var__main_close==""? 0 : double.Parse(var__main_close, cul)) - (var__main_open==""? 0 : double.Parse(var__main_open, cul)) - 16));

var__main_open = var__main_feed.IndexOf("<wind_velocity>", 0).ToString(cul);


var__main_close = var__main_feed.IndexOf("</wind_velocity>", (int)(var__main_open==""? 0 : double.Parse(var__main_open, cul))).ToString(cul);

var__main_weather[(var__main_row==""? 0 : int.Parse(var__main_row, cul)), 10] = Other.SubString(var__main_feed, (int)((var__main_open==""? 0 : double.Parse(var__main_open, cul)) + 15), (int)((var__main_close==""? 0 : double.Parse(var__main_close, cul)) - (var__main_open==""? 0 : double.Parse(var__main_open, cul)) - 15));

var__main_open = var__main_feed.IndexOf("<falls>", 0).ToString(cul);


var__main_close = var__main_feed.IndexOf("</falls>", (int)(var__main_open==""? 0 : double.Parse(var__main_open, cul))).ToString(cul);

var__main_weather[(var__main_row==""? 0 : int.Parse(var__main_row, cul)), 11] = Other.SubString(var__main_feed, (int)((var__main_open==""? 0 : double.Parse(var__main_open, cul)) + 7), (int)((var__main_close==""? 0 : double.Parse(var__main_close, cul)) - (var__main_open==""? 0 : double.Parse(var__main_open, cul)) - 7));

var__main_open = var__main_feed.IndexOf("<drops>", 0).ToString(cul);


var__main_close = var__main_feed.IndexOf("</drops>", (int)(var__main_open==""? 0 : double.Parse(var__main_open, cul))).ToString(cul);

var__main_weather[(var__main_row==""? 0 : int.Parse(var__main_row, cul)), 12] = Other.SubString(var__main_feed, (int)((var__main_open==""? 0 : double.Parse(var__main_open, cul)) + 7), (int)((var__main_close==""? 0 : double.Parse(var__main_close, cul)) - (var__main_open==""? 0 : double.Parse(var__main_open, cul)) - 7));

// Cuts the feed at the first "</timestep>" found from position 5. The next pass's searches from 0
// then start in the following block.
var__main_feed = Other.SubString(var__main_feed, var__main_feed.IndexOf("</timestep>", 5), (var__main_feed.Length - var__main_feed.IndexOf("</timestep>", 5) + 1));
var__main_row = (i + 1).ToString(cul);

}

return "";
}
catch (Exception var__main_err) {
// Only failures after errorLabel is set go to the silent re-entry. Earlier ones reach ShowError.
if (errorLabel > 0) { 
lastError = var__main_err;
err__main_parse = errorLabel;
// These five locals must go in the same order as the re-entry block reads indices 0 to 4: row,
// open, timeclose, close, timeopen.
localVars = new string[]{var__main_row, var__main_open, var__main_timeclose, var__main_close, var__main_timeopen};
// The recursive call sees err__main_parse set to 1, restores the locals and returns "". An error
// after the start point is therefore dropped without a dialog, and only lastError keeps it.
return __main_parse(var__main_feed); }

ShowError(var__main_err, "__main_parse");
}
return "";
}
private int err__main_app_start;
/// <summary>
/// Load runs before update because update requests the url that load reads from the registry. An
/// error escaping either call goes to ShowError, and the sub then returns "" whatever the answer.
/// </summary>
private string __main_app_start() {
try {

__main_load();

__main_update();

return "";
}
catch (Exception var__main_err) {
ShowError(var__main_err, "__main_app_start");

}
return "";
}
private string var__main_url = "";
/// <summary>
/// The request and response objects are also registered in htControls, so CloseProgram handles them
/// along with the other objects.
/// </summary>
private HTTP.WebRequest __main_request;
private HTTP.WebResponse __main_response;
/// <summary>
/// Set to 1 by the catch, so the re-entered call skips the fetch and goes straight to closing.
/// </summary>
private int err__main_update;
/// <summary>
/// Downloads, parses and saves the feed, then ends the program by closing mainForm or, when there
/// is no main form, by calling CloseProgram. Parse and save catch their own errors, so only
/// failures in the request, the response or the closing step reach this sub's catch.
/// </summary>
private string __main_update() {
int  errorLabel = 0;
try {
if (err__main_update == 1) { 
err__main_update = 0;
}
else {
errorLabel = 1;
// The wait cursor shows from the request until the save ends. After an error on the way,
// ShowError or CloseProgram resets it.
Cursor.Current = Cursors.WaitCursor;

// Before a new object takes the name, the old object's entry is removed from the reverse map so it
// doesn't linger there. The new pair is then written to both tables.
if (htControls[  "__main_request" ] != null) 
CEnhancedObject.htShemotAzamim.Remove(htControls[  "__main_request" ]);
__main_request = new HTTP.WebRequest(var__main_url);
htControls[  "__main_request" ] = __main_request;
CEnhancedObject.htShemotAzamim[  __main_request ] = "__main_request";

__main_request.TimeOut = 30000;

if (htControls[  "__main_response" ] != null) 
CEnhancedObject.htShemotAzamim.Remove(htControls[  "__main_response" ]);
__main_response = new HTTP.WebResponse();
htControls[  "__main_response" ] = __main_response;
CEnhancedObject.htShemotAzamim[  __main_response ] = "__main_response";

__main_response.Value = __main_request.GetResponse();

// The response text goes straight to __main_parse, which fills var__main_weather before
// __main_save reads it.
__main_parse(__main_response.GetString());

__main_save();

// The response is closed only on the success path. On an error, the re-entered call skips it and
// goes straight to closing the program.
__main_response.Close();
Cursor.Current = Cursors.Default;
}

// Reached both after a successful save and on re-entry after an error.
if (mainForm != null) 
mainForm.Close();
else 
CloseProgram();
return "";
}
catch (Exception var__main_err) {
// Errors in the fetch part take the resume path, with an empty localVars since this sub has no
// locals to restore. An error in the closing step of a re-entered call, where errorLabel is still
// 0, goes to ShowError instead.
if (errorLabel > 0) { 
lastError = var__main_err;
err__main_update = errorLabel;
localVars = new string[]{};
return __main_update(); }

ShowError(var__main_err, "__main_update");
}
return "";
}
private Registry.Registry __main_registry;
/// <summary>
/// Folder of icon files. The image values that __main_save writes are this path plus a file name.
/// </summary>
private string var__main_skinname = "";
/// <summary>
/// Template for the condensed label. __main_save replaces its % placeholders.
/// </summary>
private string var__main_pluginlabel = "";
private int err__main_load;
/// <summary>
/// Reads the three settings from the registry. If a read fails after Updated is cleared, the catch
/// sets err__main_load and re-enters. The re-entered call writes default settings under the key,
/// then calls itself once more to read them.
/// </summary>
private string __main_load() {
int  errorLabel = 0;
try {
if (err__main_load == 1) { 
err__main_load = 0;
}
else {
if (htControls[  "__main_registry" ] != null) 
CEnhancedObject.htShemotAzamim.Remove(htControls[  "__main_registry" ]);
__main_registry = new Registry.Registry();
htControls[  "__main_registry" ] = __main_registry;
CEnhancedObject.htShemotAzamim[  __main_registry ] = "__main_registry";

__main_registry.RootKey(2147483650);

// Updated is cleared before anything else. __main_save sets it to 1 only after every page is
// written, so a reader of Updated never sees a half-written set as finished. A failure here
// happens before errorLabel is set and reaches ShowError.
__main_registry.SetDWordValue("Software\\Microsoft\\CHome\\rp5weather", "Updated", 0);
errorLabel = 1;
var__main_skinname = __main_registry.GetString("Software\\Microsoft\\CHome\\rp5weather", "SkinName");

var__main_pluginlabel = __main_registry.GetString("Software\\Microsoft\\CHome\\rp5weather", "PluginLabel");

var__main_url = __main_registry.GetString("Software\\Microsoft\\CHome\\rp5weather", "url");

return "";
}

// Defaults: the skin is the Default folder under the program directory, and the label shows the
// temperature followed by the point name.
__main_registry.CreateSubKey("", "Software\\Microsoft\\CHome\\rp5weather");

__main_registry.SetStringValue("Software\\Microsoft\\CHome\\rp5weather", "SkinName", b4pdir+"\\Default");

__main_registry.SetStringValue("Software\\Microsoft\\CHome\\rp5weather", "PluginLabel", "%t ºC %pn");

__main_registry.SetStringValue("Software\\Microsoft\\CHome\\rp5weather", "url", "http://rp5.ru/xml/6560/ru");

// This fresh call starts at the top with err__main_load back at 0, so it clears Updated again and
// reads the defaults just written.
__main_load();

return "";
}
catch (Exception var__main_err) {
// Resume after a failed read. The saved point is 1, so the re-entered call goes to the defaults.
if (errorLabel > 0) { 
lastError = var__main_err;
err__main_load = errorLabel;
localVars = new string[]{};
return __main_load(); }

ShowError(var__main_err, "__main_load");
}
return "";
}
/// <summary>
/// Writes the four parsed rows to the keys Page1 to Page4, one image, text and wind set per page.
/// It then fills the condensed label from row 0 and sets Updated. The locals are declared outside
/// the loop, so a value that a row's branches don't set keeps the previous row's value. Any error
/// goes to ShowError and leaves Updated at 0.
/// </summary>
private string __main_save() {
string var__main_daynight = "";
string var__main_hhii = "";
string var__main_cloud = "";
string var__main_cloudtext = "";
string var__main_temperature = "";
string var__main_sign = "";
string var__main_falls = "";
string var__main_month = "";
string var__main_drops = "";
string var__main_dd = "";
string var__main_fallstext = "";
string var__main_daypart = "";
string var__main_weekday = "";
string var__main_windspeed = "";
string var__main_winddirection = "";
string var__main_datetime = "";
string var__main_fallsicon = "";
string var__main_day = "";
string var__main_ticks = "";
string var__main_row = "";
string var__main_cloudicon = "";
string var__main_dayname = "";
try {
// var__main_row is the row index as a string. Page numbers are that index plus 1.
var__main_row = "0";

for (double i = double.Parse(var__main_row, cul); i <= 3; i ++) { 

// Hours below 10 count as night. The first two characters of HHii are read as a number, so "09"
// gives "n" and "15" gives "d".
var__main_hhii = var__main_weather[(var__main_row==""? 0 : int.Parse(var__main_row, cul)), 3];
if (double.Parse(Other.SubString((var__main_hhii==null ? "" : var__main_hhii), 0, 2), cul) < 10) { 
var__main_daynight = "n";}
else { 
var__main_daynight = "d";
}

var__main_cloud = var__main_weather[(var__main_row==""? 0 : int.Parse(var__main_row, cul)), 4];
// Cloud cover picks icon 1 to 4 in bands of 25: below 25, 25 to under 50, 50 to under 75, and 75
// and up. An empty or null value counts as 0.
if ((var__main_cloud==null || var__main_cloud==""? 0 : double.Parse(var__main_cloud, cul)) < 25) {
var__main_cloudicon = "1";}
else { 

var__main_cloud = var__main_weather[(var__main_row==""? 0 : int.Parse(var__main_row, cul)), 4];
if ((var__main_cloud==null || var__main_cloud==""? 0 : double.Parse(var__main_cloud, cul)) >= 25 && (var__main_cloud==null || var__main_cloud==""? 0 : double.Parse(var__main_cloud, cul)) < 50) {
var__main_cloudicon = "2";}
else { 

var__main_cloud = var__main_weather[(var__main_row==""? 0 : int.Parse(var__main_row, cul)), 4];
if ((var__main_cloud==null || var__main_cloud==""? 0 : double.Parse(var__main_cloud, cul)) >= 50 && (var__main_cloud==null || var__main_cloud==""? 0 : double.Parse(var__main_cloud, cul)) < 75) {
var__main_cloudicon = "3";}
else { 

var__main_cloud = var__main_weather[(var__main_row==""? 0 : int.Parse(var__main_row, cul)), 4];
if ((var__main_cloud==null || var__main_cloud==""? 0 : double.Parse(var__main_cloud, cul)) >= 75) {
var__main_cloudicon = "4";}
}
}
}

// Example: cloud cover 60 and hour 15 on row 0 give a Page1 img1 of the skin folder followed by
// "\3d.png".
__main_registry.SetStringValue("Software\\Microsoft\\CHome\\rp5weather\\Page"+((var__main_row==""? 0 : double.Parse(var__main_row, cul))+1).ToString(cul)
, "img1", var__main_skinname+"\\"+var__main_cloudicon+var__main_daynight+".png");


// Falls 0, or empty, gives "clear". Falls 1, 2 and 3 pick the d, ds and s icon families, and the
// size comes from drops: up to 2 gives 1, 3 to 5 gives 2, above 5 gives 3. A drops value between 2
// and 3, or a falls value outside 0 to 3, matches no branch and keeps the earlier icon.
var__main_falls = var__main_weather[(var__main_row==""? 0 : int.Parse(var__main_row, cul)), 11];
if (LCompareEqual((var__main_falls==null ? "" : var__main_falls), "0"))
var__main_fallsicon = "clear";
else {

var__main_falls = var__main_weather[(var__main_row==""? 0 : int.Parse(var__main_row, cul)), 11];
if (LCompareEqual((var__main_falls==null ? "" : var__main_falls), "1")) {

var__main_drops = var__main_weather[(var__main_row==""? 0 : int.Parse(var__main_row, cul)), 12];
if ((var__main_drops==null || var__main_drops==""? 0 : double.Parse(var__main_drops, cul)) <= 2)
var__main_fallsicon = "d1";
else {

var__main_drops = var__main_weather[(var__main_row==""? 0 : int.Parse(var__main_row, cul)), 12];
if ((var__main_drops==null || var__main_drops==""? 0 : double.Parse(var__main_drops, cul)) >= 3 && (var__main_drops==null || var__main_drops==""? 0 : double.Parse(var__main_drops, cul)) <= 5)
var__main_fallsicon = "d2";
else {

var__main_drops = var__main_weather[(var__main_row==""? 0 : int.Parse(var__main_row, cul)), 12];
if ((var__main_drops==null || var__main_drops==""? 0 : double.Parse(var__main_drops, cul)) > 5)
var__main_fallsicon = "d3";
}
}
}
else { 

var__main_falls = var__main_weather[(var__main_row==""? 0 : int.Parse(var__main_row, cul)), 11];
if (LCompareEqual((var__main_falls==null ? "" : var__main_falls), "2")) {

var__main_drops = var__main_weather[(var__main_row==""? 0 : int.Parse(var__main_row, cul)), 12];
if ((var__main_drops==null || var__main_drops==""? 0 : double.Parse(var__main_drops, cul)) <= 2)
var__main_fallsicon = "ds1";
else {

var__main_drops = var__main_weather[(var__main_row==""? 0 : int.Parse(var__main_row, cul)), 12];
if ((var__main_drops==null || var__main_drops==""? 0 : double.Parse(var__main_drops, cul)) >= 3 && (var__main_drops==null || var__main_drops==""? 0 : double.Parse(var__main_drops, cul)) <= 5)
var__main_fallsicon = "ds2";
else {

var__main_drops = var__main_weather[(var__main_row==""? 0 : int.Parse(var__main_row, cul)), 12];
if ((var__main_drops==null || var__main_drops==""? 0 : double.Parse(var__main_drops, cul)) > 5)
var__main_fallsicon = "ds3";
}
}
}
else { 

var__main_falls = var__main_weather[(var__main_row==""? 0 : int.Parse(var__main_row, cul)), 11];
if (LCompareEqual((var__main_falls==null ? "" : var__main_falls), "3")) {

var__main_drops = var__main_weather[(var__main_row==""? 0 : int.Parse(var__main_row, cul)), 12];
if ((var__main_drops==null || var__main_drops==""? 0 : double.Parse(var__main_drops, cul)) <= 2)
var__main_fallsicon = "s1";
else {

var__main_drops = var__main_weather[(var__main_row==""? 0 : int.Parse(var__main_row, cul)), 12];
if ((var__main_drops==null || var__main_drops==""? 0 : double.Parse(var__main_drops, cul)) >= 3 && (var__main_drops==null || var__main_drops==""? 0 : double.Parse(var__main_drops, cul)) <= 5) {

var__main_drops = var__main_weather[(var__main_row==""? 0 : int.Parse(var__main_row, cul)), 12];
if ((var__main_drops==null || var__main_drops==""? 0 : double.Parse(var__main_drops, cul)) <= 5)
var__main_fallsicon = "s2";
}
else {

var__main_drops = var__main_weather[(var__main_row==""? 0 : int.Parse(var__main_row, cul)), 12];
if ((var__main_drops==null || var__main_drops==""? 0 : double.Parse(var__main_drops, cul)) > 5)
var__main_fallsicon = "s3";
}
}
}
}
}
}

__main_registry.SetStringValue("Software\\Microsoft\\CHome\\rp5weather\\Page"+((var__main_row==""? 0 : double.Parse(var__main_row, cul))+1).ToString(cul)
, "img2", var__main_skinname+"\\"+var__main_fallsicon+".png");


// A plus sign is added unless the value contains a minus or is "0" (an empty value also counts,
// since LCompareEqual matches it). Example: "5" becomes "+5" and "-3" stays "-3", each followed by
// a space, character 176 and "C".
var__main_temperature = var__main_weather[(var__main_row==""? 0 : int.Parse(var__main_row, cul)), 7];
var__main_sign = "";
if ((var__main_temperature==null ? "" : var__main_temperature).IndexOf("-",0)==-1 
&& LCompareEqual((var__main_temperature==null ? "" : var__main_temperature), "0") == false)
var__main_sign = "+";

__main_registry.SetStringValue("Software\\Microsoft\\CHome\\rp5weather\\Page"+((var__main_row==""? 0 : double.Parse(var__main_row, cul))+1).ToString(cul)
, "temperature", var__main_sign
+(var__main_temperature==null ? "" : var__main_temperature)
+" "+Convert.ToChar(176).ToString(cul)+"C");


// The same night test as for the icon chooses the night or day word, which carries its own comma
// and space.
var__main_hhii = var__main_weather[(var__main_row==""? 0 : int.Parse(var__main_row, cul)), 3];
if (double.Parse(Other.SubString((var__main_hhii==null ? "" : var__main_hhii), 0, 2), cul) < 10)
var__main_daypart = "Ночь, ";
else
var__main_daypart = "День, ";
// dateFormat is shared with the rest of the runtime and is rewritten three times in this loop.
// "yyyy-M-dd" reads the feed's date, whose month has no leading zero.
dateFormat = "yyyy-M-dd";

var__main_datetime = var__main_weather[(var__main_row==""? 0 : int.Parse(var__main_row, cul)), 2];
if (var__main_datetime == null)
var__main_datetime = "";
// The date is the text of column 2 up to its first space, parsed with the pattern above. Its
// string form is read back as a tick count by new DateTime below.
var__main_ticks = Other.DateTimeParse(Other.SubString(var__main_datetime, 0, var__main_datetime.IndexOf(" ",0)), dateFormat).ToString(cul);

dateFormat = "dddd";

// The weekday comes out in English because cul is en-US, which is what the comparisons below test
// for. Each name maps to a two-letter abbreviation with a trailing space.
var__main_dayname = new DateTime((long)(var__main_ticks==""? 0 : double.Parse(var__main_ticks, cul))).ToString(dateFormat, cul);
if (var__main_dayname == "Monday")
var__main_weekday = "пн ";
else if (var__main_dayname == "Tuesday")
var__main_weekday = "вт ";
else if (var__main_dayname == "Wednesday")
var__main_weekday = "ср ";
else if (var__main_dayname == "Thursday")
var__main_weekday = "чт ";
else if (var__main_dayname == "Friday")
var__main_weekday = "пт ";
else if (var__main_dayname == "Saturday")
var__main_weekday = "сб ";
else if (var__main_dayname == "Sunday")
var__main_weekday = "вс ";

dateFormat = "dd";

var__main_dd = new DateTime((long)(var__main_ticks==""? 0 : double.Parse(var__main_ticks, cul))).ToString(dateFormat, cul);


// x / 10 * 10 gives x back, up to rounding, so this is in effect a test for days below 10, which
// then drop the leading zero: "07" gives "7", while "17" stays "17".
if ((var__main_dd==""? 0 : double.Parse(var__main_dd, cul))/10*10 < 10)
var__main_day = var__main_dd[1].ToString(cul);
else 
var__main_day = var__main_dd;

// For text in the yyyy-M-dd layout, characters 5 and 6 hold the month, with any dash dropped. So a
// one-digit month read as "3-" gives 3 and index 2, while "11" gives index 10.
var__main_month = var__main_mounth[(int)(double.Parse(Other.SubString(var__main_datetime, 5, 2).Replace("-",""), cul) - 1)];

// The value joins the day part, weekday, day number and month name; the spaces come from the
// pieces themselves.
__main_registry.SetStringValue("Software\\Microsoft\\CHome\\rp5weather\\Page"+((var__main_row==""? 0 : double.Parse(var__main_row, cul))+1).ToString(cul)
, "datetime", var__main_daypart+var__main_weekday+var__main_day+var__main_month);


var__main_falls = var__main_weather[(var__main_row==""? 0 : int.Parse(var__main_row, cul)), 11];

// Falls codes 0 to 3 map to text. Any other code keeps the previous row's text.
if (LCompareEqual((var__main_falls==null ? "" : var__main_falls), "0"))
var__main_fallstext = "Без осадков";
else if (LCompareEqual((var__main_falls==null ? "" : var__main_falls), "1"))
var__main_fallstext = "Дождь";
else if (LCompareEqual((var__main_falls==null ? "" : var__main_falls), "2"))
var__main_fallstext = "Дождь со снегом";
else if (LCompareEqual((var__main_falls==null ? "" : var__main_falls), "3"))
var__main_fallstext = "Снег";

__main_registry.SetStringValue("Software\\Microsoft\\CHome\\rp5weather\\Page"+((var__main_row==""? 0 : double.Parse(var__main_row, cul))+1).ToString(cul)
, "falls", var__main_fallstext);


var__main_cloud = var__main_weather[(var__main_row==""? 0 : int.Parse(var__main_row, cul)), 4];
// The text bands are finer than the icon bands, with lower edges at 0, 10, 30, 50, 70 and 90. A
// negative value matches none of them and keeps the earlier text.
if ((var__main_cloud==null || var__main_cloud==""? 0 : double.Parse(var__main_cloud, cul)) >= 0 && (var__main_cloud==null || var__main_cloud==""? 0 : double.Parse(var__main_cloud, cul)) < 10)
var__main_cloudtext = "Ясно";
else {

var__main_cloud = var__main_weather[(var__main_row==""? 0 : int.Parse(var__main_row, cul)), 4];
if ((var__main_cloud==null || var__main_cloud==""? 0 : double.Parse(var__main_cloud, cul)) >= 10 && (var__main_cloud==null || var__main_cloud==""? 0 : double.Parse(var__main_cloud, cul)) < 30) {
var__main_cloudtext = "Небольшая облачность";}
else { 

var__main_cloud = var__main_weather[(var__main_row==""? 0 : int.Parse(var__main_row, cul)), 4];
if ((var__main_cloud==null || var__main_cloud==""? 0 : double.Parse(var__main_cloud, cul)) >= 30 && (var__main_cloud==null || var__main_cloud==""? 0 : double.Parse(var__main_cloud, cul)) < 50) {
var__main_cloudtext = "Переменная облачность";}
else { 

var__main_cloud = var__main_weather[(var__main_row==""? 0 : int.Parse(var__main_row, cul)), 4];
if ((var__main_cloud==null || var__main_cloud==""? 0 : double.Parse(var__main_cloud, cul)) >= 50 && (var__main_cloud==null || var__main_cloud==""? 0 : double.Parse(var__main_cloud, cul)) < 70) {
var__main_cloudtext = "Облачно с прояснениями";}
else { 

var__main_cloud = var__main_weather[(var__main_row==""? 0 : int.Parse(var__main_row, cul)), 4];
if ((var__main_cloud==null || var__main_cloud==""? 0 : double.Parse(var__main_cloud, cul)) >= 70 && (var__main_cloud==null || var__main_cloud==""? 0 : double.Parse(var__main_cloud, cul)) < 90) {
var__main_cloudtext = "Значительная облачность";}
else { 

var__main_cloud = var__main_weather[(var__main_row==""? 0 : int.Parse(var__main_row, cul)), 4];
if ((var__main_cloud==null || var__main_cloud==""? 0 : double.Parse(var__main_cloud, cul)) >= 90) {
var__main_cloudtext = "Пасмурная погода";}
}
}
}
}
}

__main_registry.SetStringValue("Software\\Microsoft\\CHome\\rp5weather\\Page"+((var__main_row==""? 0 : double.Parse(var__main_row, cul))+1).ToString(cul)
, "cloud_cover", var__main_cloudtext);


var__main_windspeed = var__main_weather[(var__main_row==""? 0 : int.Parse(var__main_row, cul)), 10];
var__main_winddirection = var__main_weather[(var__main_row==""? 0 : int.Parse(var__main_row, cul)), 9];
// The wind value joins speed, unit and direction, and a null cell is shown as empty.
__main_registry.SetStringValue("Software\\Microsoft\\CHome\\rp5weather\\Page"+((var__main_row==""? 0 : double.Parse(var__main_row, cul))+1).ToString(cul)
, "wind", "Ветер "+(var__main_windspeed==null ? "" : var__main_windspeed)+" м/с "+(var__main_winddirection==null ? "" : var__main_winddirection));

var__main_row = (i + 1).ToString(cul);

}



// Placeholders are filled from row 0. Replace is case-sensitive, so %HH and %h are separate
// tokens, and %rt becomes the current time in timeFormat. Example: the default "%t ºC %pn" with
// temperature -3 becomes "-3 ºC " followed by the point name.
var__main_pluginlabel = var__main_pluginlabel.Replace("%pn",var__main_weather[0, 0] ?? "");

var__main_pluginlabel = var__main_pluginlabel.Replace("%HH",var__main_weather[0, 3] ?? "");

var__main_pluginlabel = var__main_pluginlabel.Replace("%cc",var__main_weather[0, 4] ?? "");

var__main_pluginlabel = var__main_pluginlabel.Replace("%pc",var__main_weather[0, 5] ?? "");

var__main_pluginlabel = var__main_pluginlabel.Replace("%ps",var__main_weather[0, 6] ?? "");

var__main_pluginlabel = var__main_pluginlabel.Replace("%rt",DateTime.Now.ToString(timeFormat, cul));

var__main_pluginlabel = var__main_pluginlabel.Replace("%t",var__main_weather[0, 7] ?? "");

var__main_pluginlabel = var__main_pluginlabel.Replace("%h",var__main_weather[0, 8] ?? "");

var__main_pluginlabel = var__main_pluginlabel.Replace("%wd",var__main_weather[0, 9] ?? "");

var__main_pluginlabel = var__main_pluginlabel.Replace("%wv",var__main_weather[0, 10] ?? "");

__main_registry.SetStringValue("Software\\Microsoft\\CHome\\rp5weather\\CondensedPage"
, "PluginLabel", var__main_pluginlabel)
;

__main_registry.SetDWordValue("Software\\Microsoft\\CHome\\rp5weather", "Updated", 1);

return "";
}
catch (Exception var__main_err) {
// After ShowError, control returns to __main_update, which goes on to close the response.
ShowError(var__main_err, "__main_save");
}
return "";
}
/// <summary>
/// Registers each of the five subs by name with a delegate that matches its number of arguments.
/// Hashtable.Add throws on a repeated key, so this may run only once, as the constructor does.
/// </summary>
private void initialize() {
htSubs.Add("__main_save", new del0(__main_save));
htSubs.Add("__main_load", new del0(__main_load));
htSubs.Add("__main_update", new del0(__main_update));
htSubs.Add("__main_app_start", new del0(__main_app_start));
htSubs.Add("__main_parse", new del1(__main_parse));
}
}
}
