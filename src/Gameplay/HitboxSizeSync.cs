/*
 * Copies the sibling CharacterController's capsule onto Fusion Hitbox components through
 * reflection, so hit shapes follow the controller's current size. Awake caches the controller,
 * falls back to every child Hitbox (inactive ones too), and looks up three Hitbox fields once,
 * shared by all instances. Apply then writes radius, extents and offset to each hitbox. Apply does
 * nothing until Awake has found the controller.
 */
using System;
using System.Reflection;
using Fusion;
using UnityEngine;

namespace DradeNor.Gameplay
{
    [RequireComponent(typeof(CharacterController))]
    public class HitboxSizeSync : MonoBehaviour
    {
        [Tooltip("Hitboxes to resize. Found in children if left empty.")]
        [SerializeField] private Hitbox[] hitboxes;

        // Resolved once per type, not per call — this runs every frame while
        // resizing, and reflecting the same three fields over and over is a
        // pointless cost.
        private static FieldInfo radiusField;
        private static FieldInfo extentsField;
        private static FieldInfo offsetField;
        private static bool fieldsResolved;

        private CharacterController characterController;

        private void Awake()
        {
            characterController = GetComponent<CharacterController>();

            if (hitboxes == null || hitboxes.Length == 0)
            {
                hitboxes = GetComponentsInChildren<Hitbox>(true);
            }

            ResolveFields();
        }

        private static void ResolveFields()
        {
            if (fieldsResolved)
            {
                return;
            }
            // The flag is set before the lookups, so a field Hitbox lacks stays null for good and
            // is silently skipped by the setters.
            fieldsResolved = true;

            Type type = typeof(Hitbox);
            radiusField = type.GetField("CapsuleRadius", BindingFlags.Public | BindingFlags.Instance);
            extentsField = type.GetField("CapsuleExtents", BindingFlags.Public | BindingFlags.Instance);
            offsetField = type.GetField("Offset", BindingFlags.Public | BindingFlags.Instance);
        }

        public void Apply()
        {
            if (characterController == null || hitboxes == null)
            {
                return;
            }

            float radius = characterController.radius;
            // Half the controller height, floored at the radius: height 2 and radius 0.5 give 1,
            // while height 0.6 and radius 0.5 give 0.5.
            float height = Mathf.Max(characterController.height * 0.5f, radius);
            Vector3 center = characterController.center;

            foreach (Hitbox hitbox in hitboxes)
            {
                if (hitbox == null) continue;

                SetFloat(radiusField, hitbox, radius);
                // A Vector3 extents field gets (radius, height, radius), a float one gets just the
                // height, and any other type is left alone.
                SetVectorOrFloat(extentsField, hitbox, new Vector3(radius, height, radius), height);
                // The offset takes the whole center if it is a Vector3, or only center.y if it is
                // a float.
                SetVectorOrFloat(offsetField, hitbox, center, center.y);
            }
        }

        private static void SetFloat(FieldInfo field, Hitbox target, float value)
        {
            if (field != null && field.FieldType == typeof(float))
            {
                field.SetValue(target, value);
            }
        }

        private static void SetVectorOrFloat(FieldInfo field, Hitbox target, Vector3 vectorValue, float floatValue)
        {
            if (field == null)
            {
                return;
            }

            if (field.FieldType == typeof(Vector3))
            {
                field.SetValue(target, vectorValue);
            }
            else if (field.FieldType == typeof(float))
            {
                field.SetValue(target, floatValue);
            }
        }
    }
}
