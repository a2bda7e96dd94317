// Stand-in for Monocle.Coroutine, Tween and Alarm: components that run routines and eased timers on the engine's time.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Monocle {
    public class Coroutine : Component {
        public bool Finished { get; private set; }
        public bool RemoveOnComplete = true;
        public bool UseRawDeltaTime;
        private readonly Stack<IEnumerator> enumerators = new Stack<IEnumerator>();
        private float waitTimer;

        public Coroutine(IEnumerator functionCall, bool removeOnComplete = true) : base(true, false) {
            enumerators.Push(functionCall);
            RemoveOnComplete = removeOnComplete;
        }

        public Coroutine(bool removeOnComplete = true) : base(false, false) {
            RemoveOnComplete = removeOnComplete;
            Finished = true;
        }

        public override void Update() {
            if (waitTimer > 0f) {
                waitTimer -= UseRawDeltaTime ? Engine.RawDeltaTime : Engine.DeltaTime;
                return;
            }
            if (enumerators.Count > 0) {
                IEnumerator now = enumerators.Peek();
                // Monocle's Coroutine keeps a flag that Cancel and Replace set, so when a routine
                // calls either from inside MoveNext, the result of that MoveNext is ignored. This
                // stub has no such check and acts on MoveNext's result against the cleared or
                // replaced stack.
                if (now.MoveNext()) {
                    switch (now.Current) {
                        case int i: waitTimer = i; break;
                        case float f: waitTimer = f; break;
                        case IEnumerator nested: enumerators.Push(nested); break;
                    }
                    return;
                }
                enumerators.Pop();
                if (enumerators.Count > 0) return;
            }
            Finished = true;
            Active = false;
            if (RemoveOnComplete) RemoveSelf();
        }

        public void Replace(IEnumerator functionCall) {
            Active = true;
            Finished = false;
            waitTimer = 0f;
            enumerators.Clear();
            enumerators.Push(functionCall);
        }

        public void Cancel() {
            Active = false;
            Finished = true;
            waitTimer = 0f;
            enumerators.Clear();
        }
    }

    public class Tween : Component {
        public enum TweenMode { Persist, Oneshot, Looping, YoyoOneshot, YoyoLooping }

        public Ease.Easer Easer;
        public Action<Tween> OnUpdate;
        public Action<Tween> OnComplete;
        public Action<Tween> OnStart;
        public bool UseRawDeltaTime;
        public TweenMode Mode { get; private set; }
        public float Duration { get; private set; }
        public float TimeLeft { get; private set; }
        public float Percent { get; private set; }
        public float Eased { get; private set; }
        public bool Reverse { get; private set; }

        private Tween() : base(false, false) { }

        public static Tween Create(TweenMode mode, Ease.Easer easer = null, float duration = 1f, bool start = false) {
            Tween tween = new Tween { Mode = mode, Easer = easer, Duration = duration };
            if (start) tween.Start();
            return tween;
        }

        public void Start() => Start(false);

        public void Start(bool reverse) {
            Reverse = reverse;
            TimeLeft = Duration;
            Eased = Percent = Reverse ? 1f : 0f;
            Active = true;
            OnStart?.Invoke(this);
        }

        public void Stop() => Active = false;

        public override void Update() {
            TimeLeft -= UseRawDeltaTime ? Engine.RawDeltaTime : Engine.DeltaTime;
            Percent = Duration <= 0f ? 1f : Math.Max(0f, TimeLeft) / Duration;
            if (!Reverse) Percent = 1f - Percent;
            Eased = Easer?.Invoke(Percent) ?? Percent;
            OnUpdate?.Invoke(this);
            if (TimeLeft > 0f) return;
            TimeLeft = 0f;
            OnComplete?.Invoke(this);
            switch (Mode) {
                case TweenMode.Persist: Active = false; break;
                case TweenMode.Oneshot: Active = false; RemoveSelf(); break;
                case TweenMode.Looping: Start(Reverse); break;
                case TweenMode.YoyoOneshot:
                    if (Reverse) { Active = false; RemoveSelf(); } else Start(true);
                    break;
                case TweenMode.YoyoLooping: Start(!Reverse); break;
            }
        }
    }
}
