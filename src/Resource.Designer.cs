#pragma warning disable 1591

namespace EvbeRo {
	
	
	/// <summary>
	///  Wrapper for resource IDs. 
	/// </summary>
	[System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "1.0.0.0")]
	public partial class Resource {
		static Resource() {
			global::Android.Runtime.ResourceIdManager.UpdateIdValues();
		}
		
		public static void UpdateIdValues() {
		}
		
		public partial class Array {
			
			// aapt resource value: 0x7f040000
			public const int TrackingTypes = 2130968576;
			
			static Array() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Array() {
			}
		}
		
		public partial class Attribute {
			
			static Attribute() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Attribute() {
			}
		}
		
		public partial class Color {
			
			// aapt resource value: 0x7f060002
			public const int black = 2131099650;
			
			// aapt resource value: 0x7f060004
			public const int grey = 2131099652;
			
			// aapt resource value: 0x7f060003
			public const int lightgrey = 2131099651;
			
			// aapt resource value: 0x7f060006
			public const int listseparator = 2131099654;
			
			// aapt resource value: 0x7f060000
			public const int mexblue = 2131099648;
			
			// aapt resource value: 0x7f060001
			public const int transparent = 2131099649;
			
			// aapt resource value: 0x7f060005
			public const int white = 2131099653;
			
			static Color() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Color() {
			}
		}
		
		public partial class Drawable {
			
			// aapt resource value: 0x7f020000
			public const int calendar_icon = 2130837504;
			
			// aapt resource value: 0x7f020001
			public const int Icon = 2130837505;
			
			// aapt resource value: 0x7f020002
			public const int ELDEDEXDiamonds = 2130837506;
			
			// aapt resource value: 0x7f020003
			public const int ELDEDEXTransparentEmbossed = 2130837507;
			
			// aapt resource value: 0x7f020004
			public const int search = 2130837508;
			
			static Drawable() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Drawable() {
			}
		}
		
		public partial class Id {
			
			// aapt resource value: 0x7f070007
			public const int Text1 = 2131165191;
			
			// aapt resource value: 0x7f070008
			public const int Text2 = 2131165192;
			
			// aapt resource value: 0x7f07002E
			public const int btnClearPhoneLogs = 2131165230;
			
			// aapt resource value: 0x7f070027
			public const int btnFromTimePicker = 2131165223;
			
			// aapt resource value: 0x7f07002F
			public const int btnLogout = 2131165231;
			
			// aapt resource value: 0x7f070014
			public const int btnMessages = 2131165204;
			
			// aapt resource value: 0x7f070030
			public const int btnOK = 2131165232;
			
			// aapt resource value: 0x7f070023
			public const int btnReset = 2131165219;
			
			// aapt resource value: 0x7f07000F
			public const int btnSelectItem = 2131165199;
			
			// aapt resource value: 0x7f070019
			public const int btnSend = 2131165209;
			
			// aapt resource value: 0x7f07002D
			public const int btnSendPhoneLogs = 2131165229;
			
			// aapt resource value: 0x7f070015
			public const int btnSettings = 2131165205;
			
			// aapt resource value: 0x7f070011
			public const int btnStartStopTracking = 2131165201;
			
			// aapt resource value: 0x7f07002B
			public const int btnToTimePicker = 2131165227;
			
			// aapt resource value: 0x7f07001A
			public const int btnTracking = 2131165210;
			
			// aapt resource value: 0x7f070024
			public const int chkDisableTracking = 2131165220;
			
			// aapt resource value: 0x7f070001
			public const int connectionstring_edit = 2131165185;
			
			// aapt resource value: 0x7f07000D
			public const int ddTrackingType = 2131165197;
			
			// aapt resource value: 0x7f07000A
			public const int imageELDEDEXTracking = 2131165194;
			
			// aapt resource value: 0x7f07001B
			public const int imageView1 = 2131165211;
			
			// aapt resource value: 0x7f070025
			public const int lblFrom = 2131165221;
			
			// aapt resource value: 0x7f070000
			public const int lblELDEDEXConnect = 2131165184;
			
			// aapt resource value: 0x7f070005
			public const int lblPassword = 2131165189;
			
			// aapt resource value: 0x7f070020
			public const int lblSendTracking = 2131165216;
			
			// aapt resource value: 0x7f07000C
			public const int lblStep1 = 2131165196;
			
			// aapt resource value: 0x7f07000E
			public const int lblStep2 = 2131165198;
			
			// aapt resource value: 0x7f070010
			public const int lblStep3 = 2131165200;
			
			// aapt resource value: 0x7f070029
			public const int lblTo = 2131165225;
			
			// aapt resource value: 0x7f070003
			public const int lblUserName = 2131165187;
			
			// aapt resource value: 0x7f070013
			public const int lblVersion = 2131165203;
			
			// aapt resource value: 0x7f070022
			public const int lblsecs = 2131165218;
			
			// aapt resource value: 0x7f070009
			public const int linearLayout1 = 2131165193;
			
			// aapt resource value: 0x7f070028
			public const int linearLayout2 = 2131165224;
			
			// aapt resource value: 0x7f07002C
			public const int linearLayout3 = 2131165228;
			
			// aapt resource value: 0x7f07001D
			public const int lstItems = 2131165213;
			
			// aapt resource value: 0x7f070018
			public const int lstMessages = 2131165208;
			
			// aapt resource value: 0x7f070012
			public const int relativeLayout1 = 2131165202;
			
			// aapt resource value: 0x7f07001F
			public const int txtDescription = 2131165215;
			
			// aapt resource value: 0x7f070017
			public const int txtError = 2131165207;
			
			// aapt resource value: 0x7f070026
			public const int txtFromTimeDisplay = 2131165222;
			
			// aapt resource value: 0x7f070021
			public const int txtIntervalNumber = 2131165217;
			
			// aapt resource value: 0x7f07001E
			public const int txtELDEDEXConnect = 2131165214;
			
			// aapt resource value: 0x7f070002
			public const int txtMessage = 2131165186;
			
			// aapt resource value: 0x7f070006
			public const int txtPassword = 2131165190;
			
			// aapt resource value: 0x7f07001C
			public const int txtSearch = 2131165212;
			
			// aapt resource value: 0x7f07000B
			public const int txtTitle = 2131165195;
			
			// aapt resource value: 0x7f07002A
			public const int txtToTimeDisplay = 2131165226;
			
			// aapt resource value: 0x7f070016
			public const int txtTrackMessage = 2131165206;
			
			// aapt resource value: 0x7f070004
			public const int txtUserName = 2131165188;
			
			static Id() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Id() {
			}
		}
		
		public partial class Layout {
			
			// aapt resource value: 0x7f030000
			public const int alert_dialog_connection_entry = 2130903040;
			
			// aapt resource value: 0x7f030001
			public const int alert_dialog_send_message = 2130903041;
			
			// aapt resource value: 0x7f030002
			public const int alert_dialog_User_Login = 2130903042;
			
			// aapt resource value: 0x7f030003
			public const int CustomListItem = 2130903043;
			
			// aapt resource value: 0x7f030004
			public const int Main = 2130903044;
			
			// aapt resource value: 0x7f030005
			public const int Messaging = 2130903045;
			
			// aapt resource value: 0x7f030006
			public const int Selector_List = 2130903046;
			
			// aapt resource value: 0x7f030007
			public const int Settings = 2130903047;
			
			static Layout() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Layout() {
			}
		}
		
		public partial class String {
			
			// aapt resource value: 0x7f050001
			public const int ApplicationName = 2131034113;
			
			// aapt resource value: 0x7f050002
			public const int ConnectionString = 2131034114;
			
			// aapt resource value: 0x7f050000
			public const int Hello = 2131034112;
			
			// aapt resource value: 0x7f050006
			public const int ddTrackingTypePrompt = 2131034118;
			
			// aapt resource value: 0x7f050005
			public const int enterYourELDEDEXConnectionString = 2131034117;
			
			// aapt resource value: 0x7f050004
			public const int password = 2131034116;
			
			// aapt resource value: 0x7f050003
			public const int username = 2131034115;
			
			static String() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private String() {
			}
		}
	}
}
#pragma warning restore 1591
