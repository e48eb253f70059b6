// Stand-in for the Input System's InputSystemUIInputModule: the arrow keys move the UI selection, Enter clicks it.
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine.InputSystem.UI
{
    public class InputSystemUIInputModule : BaseInputModule
    {
        // Run by the current EventSystem once a frame.
        public override void Process()
        {
            EventSystem system = eventSystem;
            Keyboard keyboard = Keyboard.current;
            if (system == null || keyboard == null) return;

            Vector2 direction = Vector2.zero;
            if (keyboard.upArrowKey.wasPressedThisFrame) direction = Vector2.up;
            else if (keyboard.downArrowKey.wasPressedThisFrame) direction = Vector2.down;
            else if (keyboard.leftArrowKey.wasPressedThisFrame) direction = Vector2.left;
            else if (keyboard.rightArrowKey.wasPressedThisFrame) direction = Vector2.right;

            if (direction != Vector2.zero)
            {
                Selectable next = Navigate(Usable(system.currentSelectedGameObject), direction);
                if (next != null) system.SetSelectedGameObject(next.gameObject);
            }

            if (keyboard.enterKey.wasPressedThisFrame || keyboard[Key.NumpadEnter].wasPressedThisFrame)
            {
                GameObject selected = system.currentSelectedGameObject;
                // Only a Button is submitted to here, whereas the real module sends the submit
                // event to any submit handler on the selection.
                Button button = selected != null && selected.activeInHierarchy ? selected.GetComponent<Button>() : null;
                if (button != null) button.OnSubmit(new BaseEventData(system));
            }
        }

        private static Selectable Usable(GameObject selected)
        {
            if (selected == null || !selected.activeInHierarchy) return null;
            Selectable selectable = selected.GetComponent<Selectable>();
            return selectable != null && selectable.isActiveAndEnabled ? selectable : null;
        }

        // The engine's automatic navigation: of the selectables lying that way, the one with the
        // best alignment over squared distance (centres on the canvas). Nothing selected: the first.
        private static Selectable Navigate(Selectable from, Vector2 direction)
        {
            Selectable best = null;
            float bestScore = 0f;
            Vector2 origin = from != null ? Centre(from) : Vector2.zero;

            foreach (Selectable candidate in Selectable.allSelectablesArray)
            {
                if (candidate == null || candidate == from || !candidate.IsInteractable()) continue;
                if (!candidate.gameObject.activeInHierarchy) continue;
                if (from == null) return candidate;

                Vector2 offset = Centre(candidate) - origin;
                float along = Vector2.Dot(direction, offset);
                if (along <= 0f) continue;
                float score = along / offset.sqrMagnitude;
                if (score > bestScore)
                {
                    best = candidate;
                    bestScore = score;
                }
            }
            return best;
        }

        private static Vector2 Centre(Selectable selectable)
        {
            RectTransform rect = selectable.transform as RectTransform;
            if (rect == null) return Vector2.zero;
            rect.GetCanvasCorners(out Vector2 min, out Vector2 max);
            return (min + max) * 0.5f;
        }
    }
}
