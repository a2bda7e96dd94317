/*
 * Monocle entity base that does nothing on its own: it offers five empty virtual hooks, two taking
 * a float, for subclasses to override.
 */
using Monocle;

namespace ContortHelper {
    public class ControllerEntity : Entity {
        protected virtual void OnIn(float f) {
        }

        protected virtual void OnOut(float f) {
        }

        protected virtual void OnInBegin() {
        }

        protected virtual void OnInEnd() {
        }

        protected virtual void OnOutBegin() {
        }
    }
}
