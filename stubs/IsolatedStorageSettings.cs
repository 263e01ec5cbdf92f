// Stands in for the Windows Phone platform: the app's settings, kept in a file of the user's
// isolated store so that they outlive a restart.
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace System.IO.IsolatedStorage
{
    public sealed class IsolatedStorageSettings
    {
        const string FileName = "ApplicationSettings.xml";
        static readonly DataContractSerializer serializer = new DataContractSerializer(typeof(Dictionary<string, object>));
        static IsolatedStorageSettings applicationSettings;
        Dictionary<string, object> values = new Dictionary<string, object>();

        public static IsolatedStorageSettings ApplicationSettings
        {
            get
            {
                if (applicationSettings == null)
                    applicationSettings = new IsolatedStorageSettings();
                return applicationSettings;
            }
        }

        IsolatedStorageSettings()
        {
            // This stub reads the per-assembly store, while Windows Phone keeps these settings in
            // the application's store.
            using (var store = IsolatedStorageFile.GetUserStoreForAssembly())
            {
                if (store.FileExists(FileName))
                    using (var stream = store.OpenFile(FileName, FileMode.Open))
                        values = (Dictionary<string, object>)serializer.ReadObject(stream);
            }
        }

        public object this[string key]
        {
            get { return values[key]; }
            set { values[key] = value; }
        }

        public bool Contains(string key)
        {
            return values.ContainsKey(key);
        }

        public void Save()
        {
            using (var store = IsolatedStorageFile.GetUserStoreForAssembly())
            using (var stream = store.OpenFile(FileName, FileMode.Create))
                serializer.WriteObject(stream, values);
        }
    }
}
