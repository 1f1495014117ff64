/////////////////////////////////////////////////////////////////////////////////////////////////
// Note: Usage, below, also has many comments.

using System;
using System.Collections.Generic;

namespace ValteTra.NEFUtil {

	#region OptionList class

	// OptionList, which also has comments at end;
	// OptionListChangedEventArgs is used along with OptionListChangedEventHandler;

	/// <summary>OptionList public singleton class, which is Observable; OptionList uses fixed Option codes;
    /// OptionListChangedEventHandler is used on class to send Options changed to registered observers.</summary>
    public class OptionList
    {

		#region Option changed stuff (Including current code PRIVATE)

		/// <summary>OptionList changed event args gives Option-key and value.</summary>
		public class OptionListChangedEventArgs : EventArgs
        {

            /// <summary>Returns read-only Option-key.</summary>
            public Option Key { get { return _Key; } }
            /// <summary>Returns read-only Option-value.</summary>
            public string Value { get { return _Value; } }

			private readonly Option _Key;
			private readonly string _Value;

			/// <summary>Constructor OptionListChangedEventArgs.</summary>
			/// <param name="vKey">Option key.</param>
			/// <param name="vValue">Option value.</param>
			public OptionListChangedEventArgs(Option vKey, string vValue)
            {
                _Key = vKey;
                _Value = vValue;
            }

        }//OptionsListChangedEventArgs class

        /// <summary>OptionListChangedEventHandler method for Option and string.</summary>
        /// <param name="sender">Object that is sending.</param>
        /// <param name="e">OptionListChangedEventArgs.</param>
        public delegate void OptionListChangedEventHandler(object sender, OptionListChangedEventArgs e);

		/// <summary>Declare OptionListChangedEventHandler event method for observers.</summary>
		public event OptionListChangedEventHandler OnOptionListChanged; // Observers

		/// <summary>void OptionListChanged(Option, string) calls OptionListChangedEventHandler.</summary>
		/// <param name="vKey">Option key.</param>
		/// <param name="vValue">Option value.</param>
		public void OptionListChanged(Option vKey, string vValue)
        {
            if (OnOptionListChanged != null)
            {
                // The sender is always null rather than the singleton, so handlers must take
                // everything they need from the event args.
                OnOptionListChanged(null, new OptionListChangedEventArgs(vKey, vValue));
            }
        }

        #endregion

		#region NEF utility option methods and object

		/// <summary>bool _Unlocked is static single setting for super user name.</summary>
		protected static bool _Unlocked = Environment.UserName.ToLower() == "valtetra";
		
		/// <summary>Option getter parses Option from name string.</summary>
		/// <param name="vKey">Parameter for Option key name string.</param>
		/// <returns>Option parsed from string for key.</returns>
		protected static Option GetOption(string vKey)
        {
            // Enum.Parse is case-sensitive and throws ArgumentException for an unknown name and
            // ArgumentNullException for null. A numeric string such as "3" also parses, giving
            // H.
            return (Option)Enum.Parse(typeof(Option), vKey);
        }

		/// <summary>string GetValue(Option)</summary>
		/// <param name="vKey">Option for value.</param>
		/// <returns>String value for Option key.</returns>
		public static string GetValue(Option vKey)
        {
            // The dictionary indexer throws KeyNotFoundException for an option that was never set
            // or was reset, so check HasOption first where that can happen.
            return _OptionList[vKey];
        }

		/// <summary>bool HasOption(Option)</summary>
		/// <param name="vKey">Option key checked.</param>
		/// <returns>True if dictionary has key (value),</returns>
		protected static bool HasOption(Option vKey)
        {
            return _OptionList.ContainsKey(vKey);
        }

		/// <summary>bool OptionExists(string)</summary>
		/// <param name="vKey">Potential String value for an Option key.</param>
		/// <returns>Returns true if string value supplied parses to an option.</returns>
		protected static bool OptionExists(string vKey)
        {
            bool lOptionExists = false;
            Option lOption = Option.B;
            try
            {
                // Any parse failure, including a null name, is caught and reported as false.
                lOption = (Option)Enum.Parse(lOption.GetType(), vKey);
                lOptionExists = true;
            }
            catch
            {
                lOptionExists = false;
            }
            return lOptionExists;
        }

		/// <summary>bool OptionSettable(Option)</summary>
		/// <param name="vKey">Option key supplied.</param>
		/// <returns>Returns true if user is 'unlocked' or key is in normally settable array.</returns>
		[System.Diagnostics.DebuggerStepThrough]
		protected static bool OptionSettable(Option vKey)
		{
			// _Unlocked is computed once, when the type is first used, so a change of user name
			// while running has no effect.
			bool lOptionSettable = _Unlocked; // Allow all to be set if user name is owner's name.
			if (lOptionSettable == false)
			{
				// Every current Option member is listed in _Settable, so a new member cannot be
				// set by other users until it is added there too.
				lOptionSettable = (Array.IndexOf(_Settable, vKey) != -1);
			}
			return lOptionSettable;
		}

		/// <summary>void ResetOption(Option)</summary>
		/// <param name="vKey">Option to remove from dictionary calling notifier with null.</param>
		protected static void ResetOption(Option vKey)
        {
            if (HasOption(vKey)) // Dictionary has key for option
            {
                _OptionList.Remove(vKey);
            }
            // The event fires even when the key was never set. A null value is how observers tell
            // a cleared option from one set to "".
            Get.OptionListChanged(vKey, null);
        }

		/// <summary>void ResetOption(string)</summary>
		/// <param name="vKey">String value for Option.</param>
		protected static void ResetOption(string vKey)
        {
            Option lOption = Option.B;
            try
            {
                lOption = (Option)Enum.Parse(lOption.GetType(), vKey);
                ResetOption(lOption);
            }
            catch
            {
                // As in SetOption(string), a bad name or a subscriber's exception reaches the
                // caller.
                throw;
            }
        }

		/// <summary>void SetOption(Option, string)</summary>
		/// <param name="vKey">Option key.</param>
		/// <param name="vValue">String value.</param>
		protected static void SetOption(Option vKey, string vValue)
        {
            // A key that is not settable is ignored without an exception and without raising the
            // event.
            if (OptionSettable(vKey))
            {
                if (!HasOption(vKey))
                {
                    // A null vValue is stored as is, and observers then receive null, the same
                    // value that ResetOption sends.
                    _OptionList.Add(vKey, vValue);
                }
                else
                {
                    _OptionList[vKey] = vValue;
                }
                // The event fires on every call, even when the stored value does not change.
                // Static methods notify through Get, so observers must subscribe on
                // OptionList.Get.
                Get.OptionListChanged(vKey, vValue);
            }
        }

		/// <summary>void SetOption(Option)</summary>
		/// <param name="vKey">Option for setting to empty string.</param>
		protected static void SetOption(Option vKey)
        {
            // An empty string counts as set: HasOption returns true, unlike after ResetOption.
            SetOption(vKey, "");
        }

		/// <summary>void SetOption(string, string)</summary>
		/// <param name="vKey">String for Option key.</param>
		/// <param name="vValue">String value that gets No checks.</param>
		/// <exception cref="System.Exception">Generic exception about bad option key.</exception>
		protected static void SetOption(string vKey, string vValue)
        {
            Option lOption = Option.B;
            try
            {
                lOption = (Option)Enum.Parse(lOption.GetType(), vKey);
                SetOption(lOption, vValue);
            }
            catch
            {
                // This rethrows with the original stack, so an unknown name reaches the caller as
                // an ArgumentException.
                throw;
            }
        }

		/// <summary>void SetOption(string)</summary>
		/// <param name="vKey">String for key to set to empty string.</param>
		protected static void SetOption(string vKey)
        {
            SetOption(vKey, "");
        }

		/// <summary>TRACKING private static member object where implementation stores OptionList data for single object.</summary>
		private static Dictionary<Option, string> _OptionList = new Dictionary<Option, string>();

		/// <summary>UP FRONT typed Array of which keys are allowed to be set; basically having a reason for an option.</summary>
		private static Option[] _Settable = { Option.B, Option.C, Option.F, Option.H, Option.J, Option.L, Option.M, Option.O, Option.P, Option.S, Option.W };

		#endregion

		#region OPTION LIST Singleton BUILD

		private static OptionList sOptionListSingleton = null; // Initially null at DECLARATION.

		/// <summary>Gets public singleton OptionList property if it's null then defines it once.</summary>
		public static OptionList Get
        {
            get
            {
                // The instance is created on first access. The subscriber list lives on it, so
                // there is only ever one list of observers.
                if (sOptionListSingleton == null)
                {
                    sOptionListSingleton = new OptionList(); // One time.
                }
                return sOptionListSingleton;
            }
        }

		// Protect constructor to making it a singleton class.
		/// <summary>OptionList protected constructor for singleton.</summary>
		protected OptionList()
        {
        }

		#endregion

		#region OPTION LIST enum

		/// <summary>Enumerated type that qualifies as option KEY;
		/// helps to verify that intended usage matches loosely intended use (as option key),
		/// and naming applies lexically.</summary>
		public enum Option
        {
            /// <summary>
            /// The string overloads parse these names, so renaming a member breaks callers that
            /// pass the old name. Numeric strings map by declaration order.
            /// </summary>
            B,
            C,
            F,
            H,
            J,
            L,
            M,
            O,
            P,
            S,
            W
        }

		#endregion
	}

	#endregion

}

/////////////////////////////////////////////////////////////////////////////////////////////////
/*
Usage:
Other classes; OptionList class; enums;
Other classes are OptionListChangedEventHandler methods (generic).
OptionList class is singleton uses enums for Option keys.
Option values are kept in a dictionary (strings); settable keys are kept in an array (typed enums).
Programmer tasks:
Step 1. Add OptionListChangedEventHandler-conforming method to observer class. (Create EventHandler object method.)
Step 2. Register OptionList observer access to observer handler (event) method in observer constructor. (Register subscription.)
Step 3. Unregister observer when it is no longer needed (yes, even in a singleton).
Step 4. Tell OptionList about changes through SetOption with key value (Option).
Step 5. Ensure a method is defined in OptionList changed event handler method for observer.

*/
