// Replacement for the registry library the program was written against: the members it calls, on
// Microsoft.Win32's registry, which Mono keeps in files under MONO_REGISTRY_PATH.
using System;
using Microsoft.Win32;
namespace Registry {
public class Registry {
	private RegistryKey root;
	// 2147483650 (0x80000002) selects HKEY_LOCAL_MACHINE.
	public void RootKey(uint key) {
		root = RegistryKey.OpenBaseKey((RegistryHive)unchecked((int)key), RegistryView.Default);
	}
	// Throws when the key or the value is missing.
	public string GetString(string key, string name) {
		using (RegistryKey k = root.OpenSubKey(key)) {
			object value = k == null ? null : k.GetValue(name);
			if (value == null) throw new ArgumentException("No value " + name + " in " + key);
			return value.ToString();
		}
	}
	public void SetStringValue(string key, string name, string value) {
		using (RegistryKey k = root.CreateSubKey(key)) k.SetValue(name, value, RegistryValueKind.String);
	}
	public void SetDWordValue(string key, string name, int value) {
		using (RegistryKey k = root.CreateSubKey(key)) k.SetValue(name, value, RegistryValueKind.DWord);
	}
	public void CreateSubKey(string parent, string name) {
		root.CreateSubKey(parent == "" ? name : parent + "\\" + name).Close();
	}
}
}
