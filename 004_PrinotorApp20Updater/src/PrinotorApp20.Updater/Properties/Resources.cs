namespace Updater.Properties
{
    /// <summary>
    /// The texts of the updater window.
    /// </summary>
    static class Resources
    {
        public static string MainWindowTitle { get { return "Prinotor App 2.0 wird aktualisiert"; } }
        public static string MainWindowText { get { return "Die Aktualisierung wird installiert. Bitte warten Sie einen Moment."; } }
        public static string UpdateSuccessfulMessage { get { return "Die Aktualisierung wurde erfolgreich installiert. Prinotor App 2.0 wird jetzt neu gestartet."; } }
        public static string FailedToKillAppMessage { get { return "Prinotor App 2.0 konnte nicht beendet werden. Bitte schließen Sie die App und starten Sie die Aktualisierung erneut."; } }
    }
}
