/// <summary>
/// Scene names and PlayerPrefs keys. Chapter scenes are named SCENE_INGAME + "_" + chapter number.
/// </summary>
public static class StringValues
{
    public static class Scene
    {
        public const string SCENE_SPLASH = "Splash";
        public const string SCENE_LOBBY = "Lobby";
        public const string SCENE_CHAPTER_SELECT = "ChapterSelect";
        public const string SCENE_INGAME = "InGame";
    }

    public static class Preference
    {
        public const string PREF_SPEC_VERSION = "spec_version";
        public const string PREF_SPEC_DATA = "spec_data";
        public const string USER_ID = "user_id";
        public const string USER_ITEM = "user_item";
    }
}
