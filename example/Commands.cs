using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The player's input, one command a line:
///   wait S                            run S seconds of game time
///   click Type[#n].Method [arg]       call a public method on the n-th active Type, or a static one,
///                                     as a button wired in the scene would
///   touch began|moved|ended X [S]     a touch at world x (moved: held for S seconds)
///   key NAME                          a key pressed for one frame (Escape is Android's back key)
///   type TEXT                         text into the active input field
///   clipboard TEXT                    the device's clipboard
///   show                              the screen: the scene, its active objects with their texts, open popups
/// </summary>
public static class Commands
{
    private const float TOUCH_Y = -6f;

    public static void Run(string line)
    {
        string[] words = line.Split(' ', 2);
        string rest = words.Length > 1 ? words[1].Trim() : string.Empty;

        switch (words[0])
        {
            case "wait":
                Engine.Run(Number(rest));
                break;
            case "click":
                Click(rest);
                break;
            case "touch":
                Touch(rest.Split(' '));
                break;
            case "key":
                Engine.Key((KeyCode)Enum.Parse(typeof(KeyCode), rest, true));
                Engine.Step();
                break;
            case "type":
                Active<InputField>().First().text = rest;
                break;
            case "clipboard":
                GUIUtility.systemCopyBuffer = rest;
                break;
            case "show":
                Console.Write(Screen());
                break;
            default:
                throw new ArgumentException("unknown command " + words[0]);
        }
    }

    private static void Click(string rest)
    {
        string[] words = rest.Split(' ', 2);
        string target = words[0];
        string[] args = words.Length > 1 ? new[] { words[1] } : new string[0];

        int dot = target.LastIndexOf('.');
        string[] typeAndIndex = target.Substring(0, dot).Split('#');
        Type type = FindType(typeAndIndex[0]);
        int index = typeAndIndex.Length > 1 ? int.Parse(typeAndIndex[1]) : 0;
        MethodInfo method = FindMethod(type, target.Substring(dot + 1), args.Length);

        object[] values = method.GetParameters().Select((p, i) => Convert(args[i], p.ParameterType)).ToArray();
        object instance = method.IsStatic ? null : Active(type).ElementAt(index);
        method.Invoke(instance, values);
    }

    private static void Touch(string[] words)
    {
        var phase = (TouchPhase)Enum.Parse(typeof(TouchPhase), words[0], true);
        var position = new Vector2(Number(words[1]), TOUCH_Y);
        int frames = phase == TouchPhase.Moved && words.Length > 2 ? Math.Max(1, (int)(Number(words[2]) * 60)) : 1;

        for (int i = 0; i < frames; i++)
        {
            Engine.Touch(phase, position);
            Engine.Step();
        }
    }

    /// <summary>
    /// The scene's name, every active object with its text, and the open popups.
    /// </summary>
    public static string Screen()
    {
        var text = new StringBuilder();
        text.AppendLine("[scene] " + Engine.SceneName);
        foreach (var root in Engine.Objects.Where(o => o.transform.parent == null && o.activeSelf))
        {
            Describe(root, 0, text);
        }
        text.AppendLine("[popups] " + string.Join(", ", Active<UEPopup>().Select(p => p.GetType().Name)));
        return text.ToString();
    }

    private static void Describe(GameObject obj, int depth, StringBuilder text)
    {
        text.Append(new string(' ', depth * 2)).Append(obj.name);
        string value = TextOf(obj);
        if (value != null)
        {
            text.Append(": \"").Append(value.Replace("\n", "\\n")).Append('"');
        }
        text.AppendLine();

        for (int i = 0; i < obj.transform.childCount; i++)
        {
            var child = obj.transform.GetChild(i).gameObject;
            if (child.activeSelf)
            {
                Describe(child, depth + 1, text);
            }
        }
    }

    public static string TextOf(GameObject obj)
    {
        if (obj.GetComponent<Text>() != null) return obj.GetComponent<Text>().text;
        if (obj.GetComponent<TextMeshProUGUI>() != null) return obj.GetComponent<TextMeshProUGUI>().text;
        if (obj.GetComponent<TextMeshPro>() != null) return obj.GetComponent<TextMeshPro>().text;
        if (obj.GetComponent<InputField>() != null) return obj.GetComponent<InputField>().text;
        return null;
    }

    private static IEnumerable<T> Active<T>() where T : Component
    {
        return Active(typeof(T)).Cast<T>();
    }

    private static IEnumerable<Component> Active(Type type)
    {
        return Engine.Objects.Where(o => o.activeInHierarchy).Select(o => o.GetComponent(type)).Where(c => c != null);
    }

    private static Type FindType(string name)
    {
        return new[] { typeof(GameManager).Assembly, typeof(GameObject).Assembly }
            .Select(a => a.GetTypes().FirstOrDefault(t => t.Name == name))
            .First(t => t != null);
    }

    private static MethodInfo FindMethod(Type type, string name, int argCount)
    {
        for (var t = type; t != null; t = t.BaseType)
        {
            var method = t.GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static | BindingFlags.DeclaredOnly)
                .FirstOrDefault(m => m.Name == name && m.GetParameters().Length == argCount);
            if (method != null)
            {
                return method;
            }
        }
        throw new ArgumentException("no method " + type.Name + "." + name);
    }

    private static object Convert(string value, Type type)
    {
        if (type.IsEnum) return Enum.Parse(type, value, true);
        if (type == typeof(string)) return value;
        return System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
    }

    private static float Number(string value)
    {
        return float.Parse(value, CultureInfo.InvariantCulture);
    }
}
