namespace ElbeRen
{
    /// <summary>
    /// One setting as read from the settings file: its key, its type name and its typed value.
    /// </summary>
    public class SettingsEntry
    {
        public string Key;
        public string Type;
        public object Value;
    }
}
