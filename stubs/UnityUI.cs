// Stand-in for the Unity engine's UI parts (UnityEngine.Events, UnityEngine.UI) and TextMesh Pro (TMPro),
// which cannot run here: the components the plug-in looks up, with the members it calls. Nothing draws.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace UnityEngine.Events {
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    public class UnityEvent {
        private readonly List<UnityAction> Listeners = new List<UnityAction>();

        public void AddListener(UnityAction call) => Listeners.Add(call);

        public void Invoke() {
            foreach (UnityAction listener in Listeners.ToArray()) {
                listener();
            }
        }
    }

    public class UnityEvent<T0> {
        private readonly List<UnityAction<T0>> Listeners = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call) => Listeners.Add(call);

        public void Invoke(T0 arg0) {
            foreach (UnityAction<T0> listener in Listeners.ToArray()) {
                listener(arg0);
            }
        }
    }
}

namespace UnityEngine.UI {
    public class Image : Behaviour {
    }

    public class RawImage : Behaviour {
    }
}

namespace TMPro {
    public class TextMeshProUGUI : Behaviour {
        public string text = "";
        public Material fontMaterial;
    }

    public class TMP_InputField : Behaviour {
        private string Value = "";

        public UnityEvent<string> onValueChanged = new UnityEvent<string>();

        // Setting a new text fires onValueChanged, as typing does.
        public string text {
            get => Value;
            set {
                if (value != Value) {
                    Value = value;
                    onValueChanged.Invoke(value);
                }
            }
        }
    }
}
