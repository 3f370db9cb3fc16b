// Stand-in for the GameAnalytics SDK: prints each design event and keeps it in a list.
using System;
using System.Collections.Generic;

public static class GA {
    public class Settings {
        public string Build;
    }
    public static Settings SettingsGA = new Settings();
    public static List<string> events = new List<string>();

    public static class API {
        public static class Design {
            public static void NewEvent(string eventName, float value) {
                events.Add(eventName);
                Console.WriteLine("GA: " + eventName + " " + value);
            }
        }
    }
}
