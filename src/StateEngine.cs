using UnityEngine;

namespace StateMachine
{
    /// <summary>
    /// Drives the StateBehaviours of its GameObject: each frame it runs the current state's
    /// <c>_Update</c> handler and each physics step its <c>_FixedUpdate</c> handler.
    /// </summary>
    public class StateEngine : MonoBehaviour
    {
        private void Update()
        {
            foreach (StateBehaviour behaviour in GetComponents<StateBehaviour>())
            {
                if (behaviour.isActiveAndEnabled)
                {
                    behaviour.RunUpdate();
                }
            }
        }

        private void FixedUpdate()
        {
            foreach (StateBehaviour behaviour in GetComponents<StateBehaviour>())
            {
                if (behaviour.isActiveAndEnabled)
                {
                    behaviour.RunFixedUpdate();
                }
            }
        }
    }
}
