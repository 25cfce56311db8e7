/*
 * Stand-in for the screen, mouse and keyboard: a console that reads one command a line, acts on
 * the objects found by path (names joined by '/', from a root), then runs half a second of game
 * time. See the README for the commands.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine
{
    public static class EngineConsole
    {
        public static void Run(TextReader input)
        {
            while (Engine.Running)
            {
                string line = input.ReadLine();
                if (line == null || line.Trim() == "quit")
                    break;
                Execute(line);
            }
            PlayerPrefs.Save();
        }

        public static void RunFor(float seconds)
        {
            for (int i = 0; i < Math.Round(seconds / Time.deltaTime) && Engine.Running; i++)
                Engine.Frame();
        }

        public static GameObject Find(string path)
        {
            GameObject found = null;
            foreach (var part in path.Split('/'))
            {
                var candidates = found == null ? Engine.Roots() : found.transform.children.Select(t => t.gameObject);
                found = candidates.Where(go => go.name == part).OrderBy(go => go.activeInHierarchy ? 0 : 1).FirstOrDefault();
                if (found == null)
                    return null;
            }
            return found;
        }

        /// <summary>Runs one command line, then half a second of game time (wait: the seconds it names).</summary>
        public static void Execute(string line)
        {
            string[] words = line.Trim().Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
                return;
            float seconds = 0.5f;
            try
            {
                bool hasPath = words.Length > 1 && words[0] != "wait" && words[0] != "key";
                GameObject go = hasPath ? Find(words[1]) : null;
                if (hasPath && go == null)
                {
                    Console.WriteLine("no object at " + words[1]);
                    return;
                }
                string arg = words.Length > 2 ? words[2] : string.Empty;
                switch (words[0])
                {
                    case "show":
                        var sb = new StringBuilder();
                        foreach (var root in go != null ? new[] { go } : Engine.Roots().ToArray())
                            Show(root, 0, sb);
                        Console.Write(sb.ToString());
                        break;
                    case "click":
                        Click(go);
                        break;
                    case "type":
                        go.GetComponent<InputField>().text = line.Trim().Split(new[] { ' ' }, 3).ElementAtOrDefault(2) ?? string.Empty;
                        EventSystem.lastClickOnUI = true;
                        if (EventSystem.current != null)
                            EventSystem.current.SetSelectedGameObject(go);
                        break;
                    case "select":
                        go.GetComponent<Dropdown>().value = int.Parse(arg);
                        break;
                    case "slide":
                        go.GetComponent<Slider>().value = float.Parse(arg, CultureInfo.InvariantCulture);
                        break;
                    case "drag":
                        var d = arg.Split(' ').Select(s => float.Parse(s, CultureInfo.InvariantCulture)).ToArray();
                        // Only OnDrag is sent; Unity's EventSystem also sends OnBeginDrag first
                        // and OnEndDrag afterwards.
                        foreach (var h in go.components.OfType<IDragHandler>())
                            h.OnDrag(new PointerEventData { delta = new Vector2(d[0], d[1]) });
                        break;
                    case "key":
                        Input.keysDown.Add((KeyCode)Enum.Parse(typeof(KeyCode), words[1], true));
                        break;
                    case "wait":
                        seconds = float.Parse(words[1], CultureInfo.InvariantCulture);
                        break;
                    case "call":
                        Call(go, words.Length > 2 ? words[2].Split(' ') : new string[0]);
                        break;
                    default:
                        Console.WriteLine("commands: show [path], click path, type path text, select path index, slide path value, drag path dx dy, key KeyCode, wait seconds, call path Method [args], quit");
                        return;
                }
            }
            catch (Exception e) when (e is FormatException || e is ArgumentException || e is IndexOutOfRangeException || e is NullReferenceException)
            {
                Console.WriteLine("cannot do that: " + e.Message);
                return;
            }
            RunFor(seconds);
        }

        static void Click(GameObject go)
        {
            if (!go.activeInHierarchy)
            {
                Console.WriteLine(go.name + " is not shown");
                return;
            }
            var sel = go.GetComponent<Selectable>();
            EventSystem.lastClickOnUI = sel != null || go.GetComponent<Text>() != null || go.GetComponent<Image>() != null;
            if (sel != null && !sel.interactable)
                return;
            // Objects that are not UI get OnMouseUpAsButton from every behaviour on them with no
            // collider needed, whereas Unity sends it only when the mouse is released over the
            // same collider it was pressed on.
            if (sel is Button)
                ((Button)sel).onClick.Invoke();
            else if (sel is Toggle)
                ((Toggle)sel).isOn = !((Toggle)sel).isOn;
            else if (!EventSystem.lastClickOnUI)
                foreach (var mb in go.components.OfType<MonoBehaviour>().ToList())
                    Engine.Send(mb, "OnMouseUpAsButton");
        }

        static void Call(GameObject go, string[] args)
        {
            string method = args[0];
            foreach (var mb in go.components.OfType<MonoBehaviour>())
            {
                var m = mb.GetType().GetMethods().FirstOrDefault(x => x.Name == method && x.GetParameters().Length == args.Length - 1);
                if (m == null)
                    continue;
                var values = m.GetParameters().Select((p, i) => Convert.ChangeType(args[i + 1], p.ParameterType, CultureInfo.InvariantCulture)).ToArray();
                object result;
                try
                {
                    result = m.Invoke(mb, values);
                }
                catch (TargetInvocationException e)
                {
                    Debug.LogException(e.InnerException);
                    return;
                }
                if (result is System.Collections.IEnumerator)
                    mb.StartCoroutine((System.Collections.IEnumerator)result);
                return;
            }
            Console.WriteLine("no public method " + method + " with " + (args.Length - 1) + " arguments on " + go.name);
        }

        static void Show(GameObject go, int depth, StringBuilder sb)
        {
            if (!go.activeInHierarchy)
                return;
            sb.Append(' ', depth * 2).Append(go.name);
            if (EventSystem.current != null && EventSystem.current.currentSelectedGameObject == go)
                sb.Append(" [selected]");
            var at = ((RectTransform)go.transform).anchoredPosition;
            if (at.x != 0 || at.y != 0)
                sb.Append(" [at ").Append(at).Append(']');
            var pos = go.transform.position;
            if (pos.x != 0 || pos.y != 0 || pos.z != 0)
                sb.Append(" [position ").Append(pos).Append(']');
            foreach (var c in go.components)
            {
                if (c is Text) sb.Append(" \"").Append(((Text)c).text).Append('"');
                if (c is InputField) sb.Append(" [input \"").Append(((InputField)c).text).Append("\"]");
                if (c is Button) sb.Append(" [button]");
                if (c is Toggle) sb.Append(((Toggle)c).isOn ? " [on]" : " [off]");
                if (c is Dropdown)
                {
                    var dd = (Dropdown)c;
                    sb.Append(" [choice ").Append(dd.value).Append(dd.value < dd.options.Count ? ": " + dd.options[dd.value].text : string.Empty).Append(']');
                }
                if (c is Slider) sb.Append(" [value ").Append(((Slider)c).value.ToString(CultureInfo.InvariantCulture)).Append(']');
                if (c is Selectable && !((Selectable)c).interactable) sb.Append(" (disabled)");
                if (c is Image) sb.Append(" [colour ").Append(((Image)c).color).Append(']');
                if (c is CanvasGroup) sb.Append(" [alpha ").Append(((CanvasGroup)c).alpha.ToString("0.##", CultureInfo.InvariantCulture)).Append(']');
            }
            sb.AppendLine();
            foreach (var t in go.transform.children)
                Show(t.gameObject, depth + 1, sb);
        }
    }
}
