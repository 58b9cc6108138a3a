/*
 * Scene switching for the game: MoveToScene maps a Scene value to its scene name, and
 * MoveToInGameScene builds a per-chapter scene name. Both load through Transition.LoadLevel with a
 * fixed 0.5 and the caller's color.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class GameManager : GameObjectSingleton<GameManager>
{
    public ChapterID SelectedChapterId = ChapterID.CHAPTER_01;
	public ChapterID NeedOpenChapterId;
    
    public void MoveToScene(Scene scene, Color color = default(Color))
    {
        // A Scene value without a case loads nothing.
        switch(scene)
        {
            case Scene.SPLASH:
                Transition.LoadLevel(StringValues.Scene.SCENE_SPLASH, 0.5f, color);
                break;
            case Scene.LOBBY:
                Transition.LoadLevel(StringValues.Scene.SCENE_LOBBY, 0.5f, color);
                break;
            case Scene.CHAPTER_SELECT:
                Transition.LoadLevel(StringValues.Scene.SCENE_CHAPTER_SELECT, 0.5f, color);
                break;
            case Scene.INGAME:
                Transition.LoadLevel(StringValues.Scene.SCENE_INGAME, 0.5f, color);
                break;
        }
    }

    public void MoveToInGameScene(ChapterID chapterID, Color color)
    {
        // The name is the in-game base name, an underscore and the enum's number, e.g. a chapter
        // with value 3 ends in _3.
        Transition.LoadLevel($"{StringValues.Scene.SCENE_INGAME}_{(int)chapterID}", 0.5f, color);
    }
}
