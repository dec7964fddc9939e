// Stand-in for the game's world and interface classes: day and night (EnvMan), the water level
// (ZoneSystem), the camera, texts in the chosen language (Localization), HUD messages, the text
// prompt, the hover and use interfaces, pieces with their tables, and the item and recipe
// database (ObjectDB). Only what the add-on and the host call; HUD lines print to the console.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;

public interface Hoverable
{
    string GetHoverText();
    string GetHoverName();
}

public interface Interactable
{
    bool Interact(Humanoid user, bool hold, bool alt);
    bool UseItem(Humanoid user, ItemDrop.ItemData item);
}

public interface TextReceiver
{
    string GetText();
    void SetText(string text);
}

public class EnvMan : MonoBehaviour
{
    public static EnvMan instance;
    public long m_dayLengthSec = 1200;

    void Awake() => instance = this;

    /// <summary>The part of the day, 0 at midnight and 0.5 at noon.</summary>
    public static float GetDayFraction() =>
        (float)(ZNet.instance.GetTimeSeconds() % instance.m_dayLengthSec / instance.m_dayLengthSec);

    /// <summary>Night runs from 21:00 to 05:00.</summary>
    public static bool IsNight() { float f = GetDayFraction(); return f < 5f / 24f || f >= 21f / 24f; }
}

public class ZoneSystem : MonoBehaviour
{
    public static ZoneSystem instance;
    public float m_waterLevel = 30f;
    void Awake() => instance = this;
}

public class GameCamera : MonoBehaviour
{
    public static GameCamera instance;
    void Awake() => instance = this;
}

/// <summary>"$key" tokens become the chosen language's text, or the English one, or stay as they are.</summary>
public class Localization
{
    public static readonly Localization instance = new Localization();
    readonly Dictionary<string, Dictionary<string, string>> m_words = new Dictionary<string, Dictionary<string, string>>();
    string m_language = "English";
    static readonly Regex Token = new Regex(@"\$([A-Za-z0-9_]+)");

    Localization()
    {
        string[] keys = { "KEY_Use", "KEY_AltPlace", "hud_rename", "inventory_full" };
        string[] english = { "E", "Left Shift", "Rename", "Your inventory is full" };
        string[] russian = { "E", "Левый Shift", "Переименовать", "Инвентарь полон" };
        for (int i = 0; i < keys.Length; i++)
        {
            AddWord("English", keys[i], english[i]);
            AddWord("Russian", keys[i], russian[i]);
        }
    }

    public void AddWord(string language, string key, string text)
    {
        if (!m_words.TryGetValue(language, out var d)) m_words[language] = d = new Dictionary<string, string>();
        d[key] = text;
    }

    public IReadOnlyDictionary<string, string> GetWords(string language) =>
        m_words.TryGetValue(language, out var d) ? d : new Dictionary<string, string>();
    public void SetLanguage(string language) => m_language = language;

    public string Localize(string text)
    {
        if (string.IsNullOrEmpty(text)) return text;
        return Token.Replace(text, m =>
            GetWords(m_language).TryGetValue(m.Groups[1].Value, out var t) || GetWords("English").TryGetValue(m.Groups[1].Value, out t) ? t : m.Value);
    }

    /// <summary>Then "$1", "$2" ... become the words.</summary>
    public string Localize(string text, params string[] words)
    {
        text = Localize(text);
        for (int i = words.Length; i >= 1; i--) text = text.Replace("$" + i, words[i - 1]);
        return text;
    }
}

public class MessageHud : MonoBehaviour
{
    public enum MessageType { TopLeft = 1, Center = 2 }
    public static MessageHud instance;
    void Awake() => instance = this;

    public void ShowMessage(MessageType type, string text) =>
        Console.WriteLine($"[{type}] {Localization.instance.Localize(text)}");
}

/// <summary>The text prompt: open while visible; the host answers or closes it.</summary>
public class TextInput : MonoBehaviour
{
    public static TextInput instance;
    TextReceiver m_receiver;
    int m_limit;
    void Awake() => instance = this;

    public static bool IsVisible() => instance && instance.m_receiver != null;

    public void RequestText(TextReceiver sender, string topic, int charLimit)
    {
        m_receiver = sender;
        m_limit = charLimit;
        var text = sender.GetText();
        Console.WriteLine($"[Prompt] {Localization.instance.Localize(topic)}{(string.IsNullOrEmpty(text) ? "" : ": " + text)}");
    }

    /// <summary>Cut to the limit, then handed to the receiver; the prompt closes.</summary>
    public void Answer(string text)
    {
        var r = m_receiver;
        m_receiver = null;
        if (r == null) return;
        r.SetText(text.Length > m_limit ? text.Substring(0, m_limit) : text);
    }

    public void Cancel() => m_receiver = null;
}

public class StatusEffect : ScriptableObject { }

public class Piece : MonoBehaviour
{
    [Serializable]
    public class Requirement
    {
        public ItemDrop m_resItem;
        public int m_amount = 1;
    }

    public string m_name = "", m_description = "", m_category = "", m_craftingStation = "";
    public Sprite m_icon;
    public int m_comfort;
    public Requirement[] m_resources = new Requirement[0];
}

public class PieceTable : MonoBehaviour
{
    public List<GameObject> m_pieces = new List<GameObject>();
}

public class Recipe : ScriptableObject
{
    public ItemDrop m_item;
    public int m_amount = 1;
    public Piece.Requirement[] m_resources = new Piece.Requirement[0];
}

/// <summary>The item database and its recipes.</summary>
public class ObjectDB : MonoBehaviour
{
    public static ObjectDB instance;
    public List<GameObject> m_items = new List<GameObject>();
    public List<Recipe> m_recipes = new List<Recipe>();
    void Awake() => instance = this;

    public GameObject GetItemPrefab(string name) => m_items.FirstOrDefault(i => i && i.name == name);
    public GameObject GetItemPrefab(int hash) => m_items.FirstOrDefault(i => i && i.name.GetStableHashCode() == hash);
}
