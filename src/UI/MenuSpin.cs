using UnityEngine;

namespace DradeNor.UI
{
    /// <summary>
    /// Turns the title menu's rune symbol and settings gear, and gives them a
    /// gentle bob, so the menu doesn't sit static while it waits.
    /// </summary>
    public class MenuSpin : MonoBehaviour
    {
        [SerializeField] private float degreesPerSecond = 18f;
        [SerializeField] private float bobHeight = 0.12f;
        [SerializeField] private float bobSpeed = 0.5f;

        private Vector3 basePosition;

        private void Awake()
        {
            basePosition = transform.position;
        }

        private void Update()
        {
            transform.Rotate(Vector3.up, degreesPerSecond * Time.deltaTime, Space.World);

            float offset = Mathf.Sin(Time.time * bobSpeed * Mathf.PI * 2f) * bobHeight;
            transform.position = basePosition + Vector3.up * offset;
        }
    }
}
