// Stand-in for the LukeWaffel BUI dialog asset: boxes wait in a queue and are shown one at a time,
// on standard output, in the frame after the one before closes; a button runs its callback.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace LukeWaffel.BUI
{
    public class Singleton<T> : MonoBehaviour where T : MonoBehaviour, new()
    {
        static T instance;
        public static T Instance => instance != null ? instance : instance = new GameObject(typeof(T).Name).AddComponent<T>();
    }

    public class BoxDataCombo
    {
        public UIBox box;
        public BoxDataCombo(UIBox box) { this.box = box; }
    }

    public class UIButton
    {
        public readonly string text;
        public readonly Action<UIBox, UIButton> callback;
        public UIButton(string text, Action<UIBox, UIButton> callback) { this.text = text; this.callback = callback; }
    }

    public class UIBox
    {
        public readonly string id;
        public readonly BUI.UIType type;
        public string header, body;
        public List<UIButton> buttons = new List<UIButton>();
        public Action<BoxDataCombo> onOpenedCallback, onClosedCallback;
        public UIBox(string id, BUI.UIType type) { this.id = id; this.type = type; }
    }

    public class BUI : Singleton<BUI>
    {
        public enum UIType { Message }

        readonly Queue<UIBox> queue = new Queue<UIBox>();
        public UIBox shown;

        public void AddToQueue(UIBox box) => queue.Enqueue(box);

        public void CloseBox(UIBox box)
        {
            if (shown != box) return;
            shown = null;
            box.onClosedCallback?.Invoke(new BoxDataCombo(box));
        }

        // Presses the shown box's button with this text; false when there is none.
        public bool Press(string text)
        {
            UIButton button = shown?.buttons.FirstOrDefault(b => b.text == text);
            button?.callback(shown, button);
            return button != null;
        }

        void Update()
        {
            if (shown != null || queue.Count == 0) return;
            shown = queue.Dequeue();
            Console.WriteLine($"[{shown.header}] {shown.body} " + string.Join(" ", shown.buttons.Select(b => "<" + b.text + ">")));
            shown.onOpenedCallback?.Invoke(new BoxDataCombo(shown));
        }
    }
}
