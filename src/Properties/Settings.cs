/*
 * Holds the app's typed settings on top of the .NET ApplicationSettingsBase store, and all code
 * reaches them through one shared instance. Four user-scoped text values can be read and written
 * at run time. The service address is read-only. Each property reads or writes the base indexer
 * under its own name.
 */
namespace FlexOrder.Properties
{
		[global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
		[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "9.0.0.0")]
		internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
			
			/// <summary>
			/// Created once, when the type is first used, and wrapped by Synchronized so that reads
			/// and writes from several threads take a lock.
			/// </summary>
			private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
			
			public static Settings Default {
				get {
					// Every caller gets the same object, so a value set in one place is seen
					// everywhere.
					return defaultInstance;
				}
			}
			
			[global::System.Configuration.UserScopedSettingAttribute()]
			[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
			[global::System.Configuration.DefaultSettingValueAttribute("")]
			public string opString {
				get {
					// The indexer key must match the property name exactly. Until a user value is
					// stored, this returns the empty default.
					return ((string)(this["opString"]));
				}
				set {
					this["opString"] = value;
				}
			}
			
			[global::System.Configuration.UserScopedSettingAttribute()]
			[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
			[global::System.Configuration.DefaultSettingValueAttribute("")]
			public string time_oc {
				get {
					return ((string)(this["time_oc"]));
				}
				set {
					this["time_oc"] = value;
				}
			}
			
			[global::System.Configuration.UserScopedSettingAttribute()]
			[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
			[global::System.Configuration.DefaultSettingValueAttribute("")]
			public string time_ts {
				get {
					return ((string)(this["time_ts"]));
				}
				set {
					this["time_ts"] = value;
				}
			}
			
			/// <summary>
			/// The web service's address. It is application-scoped, so it is read from App.config and
			/// not saved per user.
			/// </summary>
			[global::System.Configuration.ApplicationScopedSettingAttribute()]
			[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
			[global::System.Configuration.DefaultSettingValueAttribute("http://localhost:8780")]
			public string baseUrl {
				get {
					// Has no setter, so it can only be changed in the config file.
					return ((string)(this["baseUrl"]));
				}
			}
			
			[global::System.Configuration.UserScopedSettingAttribute()]
			[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
			[global::System.Configuration.DefaultSettingValueAttribute("")]
			public string opTab {
				get {
					return ((string)(this["opTab"]));
				}
				set {
					// Changes stay in memory until Save is called on this instance.
					this["opTab"] = value;
				}
			}
		}

}
