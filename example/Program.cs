// The host's part of what Unity's player does: start the scene, run the frame loop, and turn typed lines into the user's input.
using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using UnityEngine;
using UnityEngine.UI;

public static class Program
{
    /// <summary>
    /// Start has to run before the first line is read, so the scene exists and its first frame has
    /// run. The loop ends when input ends, that is when ReadLine gives null. Every line costs one
    /// frame, a blank one included.
    /// </summary>
    public static void Main()
    {
        Host.Start();
        string line;
        // Console.In is shared with the file-dialog stand-in, which reads its answer from the next line.
        while ((line = Console.In.ReadLine()) != null) Host.Execute(line);
    }
}

public static class Host
{
    /// <summary>
    /// This is the error type for a bad command. Execute prints only this type, as '? ' and the
    /// message. Exceptions of other types raised in Do, such as a parse failure or one thrown by a
    /// script, are not caught there.
    /// </summary>
    sealed class HostError : Exception { public HostError(string m) : base(m) { } }
    /// <summary>
    /// Numbers typed or printed use '.' decimals whatever the machine's culture, so 'slide x 0.5'
    /// parses as one half.
    /// </summary>
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    // Builds the scene and runs the first frame (every Start).
    public static void Start()
    {
        Scene.Build();
        PlayerLoop.Tick();
    }

    // Runs one typed line, then one frame. Returns what `print` shows (null for other commands).
    public static string Execute(string line)
    {
        string result = null;
        line = line.Trim();
        // A blank or # line only runs a frame.
        if (line.Length > 0 && !line.StartsWith("#")) PlayerLoop.Run(() =>
        {
            try { result = Do(line); }
            catch (HostError e) { Console.Out.WriteLine("? " + e.Message); }
        });
        // The frame ticks even when the command failed or threw a HostError, so time moves on by
        // one frame per input line.
        PlayerLoop.Tick();
        return result;
    }

    static string Do(string line)
    {
        // Trace for type "Name Field" "hello world": cmd is type, name is Name Field, and rest is
        // "hello world" with its quotes stripped on the next line.
        var cmd = Word(ref line);
        var name = Word(ref line);
        var rest = line.Trim();
        // Quotes are stripped only when both ends are quotes and there are at least two
        // characters, so a lone " is kept as it is.
        if (rest.Length > 1 && rest[0] == '"' && rest[^1] == '"') rest = rest[1..^1];
        switch (cmd)
        {
            case "click": Control<Button>(name).onClick.Invoke(); return null;
            case "type":
                var f = Control<InputField>(name);
                f.text = rest;
                // Assigning text does not raise onEndEdit, so it is invoked here with the stored
                // text, as when the user confirms the field.
                f.onEndEdit.Invoke(f.text);
                return null;
            // Setting value or isOn through the property raises the control's onValueChanged when
            // the value differs, which runs the listeners wired in Scene. A non-number throws
            // FormatException, which is not a HostError.
            case "select": Control<Dropdown>(name).value = int.Parse(rest, Inv); return null;
            // Only on, true or 1 switch the toggle on; any other word, True included, switches it
            // off.
            case "toggle": Control<Toggle>(name).isOn = rest is "on" or "true" or "1"; return null;
            case "slide": Control<Slider>(name).value = float.Parse(rest, Inv); return null;
            // The object may be inactive here. The word after the name is the method and the rest
            // of the line is its argument: call Panel Foo "a b" gives method Foo and the argument
            // "a b", which Call unquotes.
            case "call": return Call(Get(name, false), Word(ref line), line.Trim());
            case "print":
                var s = Show(Get(name, false));
                Console.Out.WriteLine($"{name} = {s}");
                return s;
            default: throw new HostError("unknown command: " + cmd);
        }
    }

    // Next word; a word may be quoted to hold spaces.
    static string Word(ref string s)
    {
        s = s.TrimStart();
        int end;
        string w;
        // An unclosed quote falls through to the space split, so "abc keeps its quote. An empty
        // input gives an empty word, and "" gives an empty word too.
        if (s.StartsWith("\"") && (end = s.IndexOf('"', 1)) > 0) { w = s[1..end]; s = s[(end + 1)..]; }
        else { end = s.IndexOf(' '); if (end < 0) end = s.Length; w = s[..end]; s = s[end..]; }
        return w;
    }

    /// <summary>
    /// Get throws a HostError instead of returning null, so each command reports a missing object
    /// as a '? ' line.
    /// </summary>
    static GameObject Get(string name, bool activeOnly) =>
        Scene.Find(name, activeOnly) ?? throw new HostError((activeOnly ? "no active object " : "no object ") + name);

    // A control the user can reach: active, with the component, interactable.
    static T Control<T>(string name) where T : Selectable
    {
        // The object must be active, then have the component, then be interactable; they are
        // checked in that order, each failure with its own message.
        var c = Get(name, true).GetComponent<T>() ?? throw new HostError($"{name} has no {typeof(T).Name}");
        if (!c.interactable) throw new HostError(name + " is not interactable");
        return c;
    }

    static string Call(GameObject g, string method, string arg)
    {
        if (arg.Length > 1 && arg[0] == '"' && arg[^1] == '"') arg = arg[1..^1];
        bool hasArg = arg.Length > 0;
        // Components are tried in GetComponents order, and each one's public methods by name. The
        // first method that fits the argument count and whose argument converts is invoked; later
        // matches are ignored.
        foreach (var c in g.GetComponents<Component>())
            foreach (var m in c.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static).Where(m => m.Name == method))
            {
                var ps = m.GetParameters();
                // A method is skipped if it needs more required parameters than given, or takes
                // none when an argument is given. With an argument, Foo(int n, bool b = false)
                // fits; without one, only methods whose parameters are all optional fit.
                if (ps.Count(p => !p.IsOptional) > (hasArg ? 1 : 0) || hasArg && ps.Length == 0) continue;
                // A required parameter has DBNull.Value as its DefaultValue. With an argument,
                // that first slot is overwritten below; without one, no required parameter is
                // left.
                var args = ps.Select(p => p.DefaultValue).ToArray();
                // A failed conversion moves on to the next candidate instead of failing the
                // command.
                if (hasArg && !TryConvert(arg, ps[0].ParameterType, out args[0])) continue;
                object r;
                try { r = m.Invoke(c, args); }
                catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); throw; }
                // A method returning IEnumerator is started as a coroutine on its component, not
                // iterated here, and nothing is printed for it.
                if (r is IEnumerator co)
                {
                    (c as MonoBehaviour ?? throw new HostError(c.GetType().Name + " is no MonoBehaviour")).StartCoroutine(co);
                    return null;
                }
                if (m.ReturnType == typeof(void)) return null;
                // A null result prints as an empty string, as 'Foo = '.
                var s = Convert.ToString(r, Inv);
                Console.Out.WriteLine($"{method} = {s}");
                return s;
            }
        throw new HostError($"{g.name} has no public method {method} taking {(hasArg ? "one argument" : "no argument")}");
    }

    static bool TryConvert(string s, Type t, out object v)
    {
        v = null;
        try
        {
            // A GameObject argument is looked up including inactive objects. Enums parse without
            // regard to case. Bool never fails and is false for an unlisted word. All else goes
            // through ChangeType, so '1.5' gives 1.5 as a float but fails as an int.
            if (t == typeof(GameObject)) v = Scene.Find(s);
            else if (t.IsEnum) v = Enum.Parse(t, s, true);
            else if (t == typeof(bool)) v = s is "on" or "true" or "True" or "1";
            else v = Convert.ChangeType(s, t, Inv);
            // A missing GameObject leaves null, which counts as a failed conversion.
            return v != null;
        }
        catch (Exception e) when (e is FormatException or InvalidCastException or ArgumentException or OverflowException) { return false; }
    }

    // What the user sees of an object: a control's text or value, otherwise its state and pose.
    static string Show(GameObject g)
    {
        // The first matching component, in this order, decides what is shown. An object with an
        // InputField shows the field's text even if it also holds a Text.
        if (g.TryGetComponent(out InputField f)) return f.text;
        // With the options Skybox and Color, value 1 shows '1: Color'; with no options only '0:'
        // is shown.
        if (g.TryGetComponent(out Dropdown d)) return d.options.Count > 0 ? $"{d.value}: {d.options[d.value].text}" : $"{d.value}:";
        if (g.TryGetComponent(out Slider s)) return s.value.ToString(Inv);
        if (g.TryGetComponent(out Toggle t)) return t.isOn ? "on" : "off";
        if (g.TryGetComponent(out Text x)) return x.text;
        // An Image on a Button is passed over, so a button falls through to the state line. The
        // colour is followed by the sprite's texture size when a sprite is set.
        if (g.TryGetComponent(out Image i) && !g.TryGetComponent(out Button _)) return i.color + (i.sprite ? $" sprite {i.sprite.texture?.width}x{i.sprite.texture?.height}" : "");
        var tr = g.transform;
        // Transform and RectTransform are left out, and a disabled Behaviour is marked, as
        // Camera(off).
        var comps = g.GetComponents<Component>().Where(c => c is not Transform).Select(c => c.GetType().Name + (c is Behaviour b && !b.enabled ? "(off)" : ""));
        var kids = Enumerable.Range(0, tr.childCount).Select(i => tr.GetChild(i).name);
        return $"{(g.activeInHierarchy ? "active" : "inactive")} position {tr.position} rotation {tr.rotation.eulerAngles} scale {tr.localScale} parent {(tr.parent ? tr.parent.name : "-")}"
            + $" components [{string.Join(", ", comps)}] children [{string.Join(", ", kids)}]";
    }
}
