using System.IO.IsolatedStorage;
using System.Runtime.CompilerServices;

namespace Calculator
{
    /// <summary>
    /// The user's choices, kept in the phone's store of application settings under their own names.
    /// </summary>
    public class Settings
    {
        IsolatedStorageSettings store = IsolatedStorageSettings.ApplicationSettings;

        public bool AreDegreesEnabled
        {
            get { return Get(true); }
            set { Set(value); }
        }

        /// <summary>
        /// Back to the Basic panel after a Functions or Trigonometry key.
        /// </summary>
        public bool IsAutoReturnEnabled
        {
            get { return Get(true); }
            set { Set(value); }
        }

        public bool AreVibrationsEnabled
        {
            get { return Get(true); }
            set { Set(value); }
        }

        public bool AreSoundsEnabled
        {
            get { return Get(false); }
            set { Set(value); }
        }

        bool Get(bool defaultValue, [CallerMemberName] string name = null)
        {
            return store.Contains(name) ? (bool)store[name] : defaultValue;
        }

        void Set(bool value, [CallerMemberName] string name = null)
        {
            store[name] = value;
            store.Save();
        }
    }
}
