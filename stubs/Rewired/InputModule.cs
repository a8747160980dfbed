// Stand-in for Rewired's input module for the engine's UI (RewiredStandaloneInputModule, on the
// EventSystem's object). Of its work only the move: a press of the vertical menu action up (its
// positive direction) or down (negative), by a player or the system player, moves the
// EventSystem's selection one element along the Selectables' navigation.
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Rewired.Integration.UnityUI
{
    public class RewiredStandaloneInputModule : MonoBehaviour
    {
        /// <summary>The action that moves the selection up and down.</summary>
        public int verticalActionId;

        private void Update()
        {
            GameObject selected = EventSystem.current != null ? EventSystem.current.currentSelectedGameObject : null;
            Selectable selectable = selected != null ? selected.GetComponent<Selectable>() : null;
            if (selectable == null)
            {
                return;
            }
            foreach (Player player in ReInput.players.GetPlayers(true))
            {
                bool up = player.GetButtonDown(verticalActionId);
                if (up || player.GetNegativeButtonDown(verticalActionId))
                {
                    Selectable next = up ? selectable.FindSelectableOnUp() : selectable.FindSelectableOnDown();
                    if (next != null)
                    {
                        next.Select();
                    }
                    return;
                }
            }
        }
    }
}
