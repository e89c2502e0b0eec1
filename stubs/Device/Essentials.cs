// Stand-in for the Xamarin.Essentials package, whose build for this machine throws for every call
// the app makes: a device that is online, has no last known location, and keeps its app data and
// preferences in one folder, placed by the SCMS_APP_DATA environment variable.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public enum NetworkAccess { Unknown, None, Local, ConstrainedInternet, Internet }

    public static class Connectivity
    {
        public static NetworkAccess NetworkAccess => NetworkAccess.Internet;
    }

    public class Location
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }

    public static class Geolocation
    {
        public static Task<Location> GetLastKnownLocationAsync() => Task.FromResult<Location>(null);
    }

    public static class FileSystem
    {
        public static string AppDataDirectory => Directory.CreateDirectory(
            Environment.GetEnvironmentVariable("SCMS_APP_DATA")
            ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Welritec.SCMS")).FullName;
    }

    public static class Preferences
    {
        static readonly object gate = new object();

        static string FilePath => Path.Combine(FileSystem.AppDataDirectory, "preferences.json");

        static Dictionary<string, string> Load() => File.Exists(FilePath)
            ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath))
            : new Dictionary<string, string>();

        public static string Get(string key, string defaultValue)
        {
            lock (gate)
                return Load().TryGetValue(key, out var value) ? value : defaultValue;
        }

        public static int Get(string key, int defaultValue) => int.Parse(Get(key, defaultValue.ToString()));

        public static void Set(string key, string value)
        {
            lock (gate)
            {
                var all = Load();
                all[key] = value;
                File.WriteAllText(FilePath, JsonSerializer.Serialize(all));
            }
        }

        public static void Set(string key, int value) => Set(key, value.ToString());
    }
}
