// Stand-in for Monocle's input: the keyboard keys held this frame (set by the host), and virtual buttons and axes on them.
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework.Input;

namespace Monocle {
    public static class MInput {
        public static bool Disabled;
        public static KeyboardData Keyboard { get; } = new KeyboardData();
        /// <summary>The keys the host holds down this frame.</summary>
        public static HashSet<Keys> HeldKeys { get; } = new HashSet<Keys>();
        internal static readonly List<VirtualInput> VirtualInputs = new List<VirtualInput>();

        /// <summary>
        /// Monocle's MInput.Update reads keyboard, mouse and gamepad state from XNA, but this stub
        /// copies only HeldKeys, so no mouse or gamepad input ever reaches the virtual inputs.
        /// </summary>
        public static void Update() {
            Keyboard.Previous = new HashSet<Keys>(Keyboard.Current);
            Keyboard.Current = new HashSet<Keys>(HeldKeys);
            foreach (VirtualInput input in VirtualInputs.ToArray()) input.Update();
        }

        public class KeyboardData {
            internal HashSet<Keys> Previous = new HashSet<Keys>();
            internal HashSet<Keys> Current = new HashSet<Keys>();
            public bool Check(Keys key) => !Disabled && Current.Contains(key);
            public bool Pressed(Keys key) => !Disabled && Current.Contains(key) && !Previous.Contains(key);
            public bool Released(Keys key) => !Disabled && !Current.Contains(key) && Previous.Contains(key);
        }
    }

    public abstract class VirtualInput {
        protected VirtualInput() => MInput.VirtualInputs.Add(this);
        public abstract void Update();
        public void Deregister() => MInput.VirtualInputs.Remove(this);
    }

    public class VirtualButton : VirtualInput {
        public List<Keys> Keys = new List<Keys>();
        private float bufferCounter;
        private bool consumed;
        public float BufferTime;

        public VirtualButton(float bufferTime = 0f, params Keys[] keys) {
            BufferTime = bufferTime;
            Keys.AddRange(keys);
        }

        public override void Update() {
            bufferCounter -= Engine.RawDeltaTime;
            if (Keys.Any(MInput.Keyboard.Pressed)) {
                bufferCounter = BufferTime;
                consumed = false;
            }
        }

        public bool Check => !MInput.Disabled && Keys.Any(MInput.Keyboard.Check);
        public bool Pressed => !MInput.Disabled && !consumed && (Keys.Any(MInput.Keyboard.Pressed) || bufferCounter > 0f);
        public bool Released => !MInput.Disabled && Keys.Any(MInput.Keyboard.Released);

        public void ConsumeBuffer() => bufferCounter = 0f;
        public void ConsumePress() { bufferCounter = 0f; consumed = true; }

        public static implicit operator bool(VirtualButton button) => button.Check;
    }

    public class VirtualIntegerAxis : VirtualInput {
        public int Value;
        public int PreviousValue;
        private readonly Keys negative, positive;

        public VirtualIntegerAxis(Keys negative, Keys positive) {
            this.negative = negative;
            this.positive = positive;
        }

        public override void Update() {
            PreviousValue = Value;
            if (MInput.Disabled) return;
            Value = (MInput.Keyboard.Check(positive) ? 1 : 0) - (MInput.Keyboard.Check(negative) ? 1 : 0);
        }

        public static implicit operator int(VirtualIntegerAxis axis) => axis.Value;
    }
}
