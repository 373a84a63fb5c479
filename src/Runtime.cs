using System;
using System.Collections;
using System.Reflection;
using System.Windows.Forms;
namespace Dbasic.EnhancedControls {
public class CEnhancedForm : Form {
}
public interface IEnhancedControl {
	void AddRunTimeEvent(string eventName, string subName);
}
public class CEnhancedObject {
	private b4p b4p;
	// Each object the program names, mapped to its name.
	public Hashtable htShemotAzamim = new Hashtable();
	public CEnhancedObject(b4p b4p) {
		this.b4p = b4p;
	}
	/// <summary>
	/// Hooks the event eventName of o so that it runs the sub subName, with sender set to name.
	/// </summary>
	public void AddRunTimeEvent(object o, string name, string eventName, string subName) {
		EventInfo ei = o.GetType().GetEvent(eventName);
		ei.AddEventHandler(o, Delegate.CreateDelegate(ei.EventHandlerType, new RunTimeEvent(b4p, name, subName), typeof(RunTimeEvent).GetMethod("Run")));
	}
	private class RunTimeEvent {
		private b4p b4p;
		private string name;
		private string subName;
		public RunTimeEvent(b4p b4p, string name, string subName) {
			this.b4p = b4p;
			this.name = name;
			this.subName = subName;
		}
		public void Run(object sender, EventArgs e) {
			b4p.sender = name;
			((Delegate)b4p.htSubs[subName]).DynamicInvoke();
		}
	}
}
}
namespace Dbasic {
// The table of the program's named objects.
public class CHtControls : Hashtable {
}
public class CCompareNumbers {
}
public interface IStream {
	void Close();
}
public class Other {
	public Other(b4p b4p) {
	}
	/// <summary>
	/// Returns count characters from start, or those up to the end of s when fewer remain. A start
	/// outside s throws.
	/// </summary>
	public string SubString(string s, int start, int count) {
		return s.Substring(start, Math.Min(count, s.Length - start));
	}
	/// <summary>
	/// Parses date with format in the program's culture and returns the ticks.
	/// </summary>
	public long DateTimeParse(string date, string format) {
		return DateTime.ParseExact(date, format, b4p.cul).Ticks;
	}
}
}
