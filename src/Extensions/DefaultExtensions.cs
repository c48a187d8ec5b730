/*
 * General helpers for GameObjects and Components: finding an object's visual center, chained
 * activation toggles, cloning, Try-style component lookups, fluent With calls, a deterministic
 * string-to-GUID mapping and a world-anchored debug label. GetObjectCenter reads gameplay state
 * from known BaseBehaviour subclasses first. It then falls back to collider bounds, and finally to
 * the transform position. PrintUIText reuses one static GUIStyle, overwriting its size and color
 * on each call. It draws with GUI.Label, which Unity only allows inside OnGUI.
 */
using System;
using System.Text;
using UnityEngine;
using AI.Agents;
using Random = UnityEngine.Random;

namespace Extensions
{
    public static class DefaultExtensions
    {
        public static Vector3 GetObjectCenter(this Component component)
        {
            return component.gameObject.GetObjectCenter();
        }
        
        public static Vector3 GetObjectCenter(this GameObject gameObject)
        {
            // Cases are tried in order; a behaviour that matches a type but fails its
            // when-condition falls through to the collider fallback below.
            if (gameObject.TryGetComponent(out BaseBehaviour baseBehaviour))
            {
                switch (baseBehaviour)
                {
                    // A pickup spawner with pickups reports the first pickup's position, not its
                    // own.
                    case PPRHD_pickup_spawner pickupSpawner when pickupSpawner.spawnedPickups.Count > 0:
                        return pickupSpawner.spawnedPickups[0].transform.position;
                    case PPRHD_AI_Spawner spawner when spawner.AliveEnemy != null:
                        var enemy = spawner.AliveEnemy;
                        // Offset upward from the enemy's Position by its Height.
                        return enemy.Position + new Vector3(0, enemy.Height, 0);
                    // A dead agent is skipped, so the collider fallback is used instead.
                    case PPRHD_AI_Health health when health != null && !health.IsDead:
                        return gameObject.transform.position + new Vector3(0, health.Agent.Height, 0);
                }
            }
            
            // Bounds are in world space, so their center is used directly; the search in children
            // includes the object itself.
            return gameObject.TryGetComponentInChildren(out Collider colliderComponent)
                ? colliderComponent.bounds.center
                : gameObject.transform.position;
        }
        
        public static T CopyUsingJson<T>(this T obj)
        {
            // Round-trips through JsonUtility, so only fields JsonUtility serializes carry over to
            // the copy.
            var json = JsonUtility.ToJson(obj);
            return JsonUtility.FromJson<T>(json);
        }
        
        public static T Activate<T>(this T component) where T : Component => component.SetActive(true);
        public static T Deactivate<T>(this T component) where T : Component => component.SetActive(false);
        
        public static T SetActive<T>(this T component, bool active) where T : Component
        {
            component.gameObject.SetActive(active);
            return component;
        }

        public static GameObject Activate(this GameObject gameObject)
        {
            gameObject.SetActive(true);
            return gameObject;
        }

        public static GameObject Deactivate(this GameObject gameObject)
        {
            gameObject.SetActive(false);
            return gameObject;
        }

        public static string ToStringGuid(this string str) => ToGuid(str).ToString();
        
        private static Guid ToGuid(this string str)
        {
            // Hashing the UTF-8 bytes with SHA-1 makes the mapping deterministic: the same string
            // always gives the same GUID.
            using (var sha = System.Security.Cryptography.SHA1.Create())
            {
                var bytes = sha.ComputeHash(Encoding.UTF8.GetBytes(str));
                var guidBytes = new byte[16];
                // Keeps the first 16 of SHA-1's 20 bytes.
                Array.Copy(bytes, guidBytes, 16);
                // In Guid's byte layout, byte 7 holds the version nibble, set here to 5, and byte
                // 8 holds the variant bits, set to the RFC 4122 variant, as for name-based GUIDs.
                guidBytes[7] = (byte)((guidBytes[7] & 0x0F) | 0x50);
                guidBytes[8] = (byte)((guidBytes[8] & 0x3F) | 0x80);
                return new Guid(guidBytes);
            }
        }

        /// <summary>
        /// Shared by every PrintUIText call; the size and color set here are overwritten before
        /// each use.
        /// </summary>
        private static readonly GUIStyle _style = new GUIStyle
        {
            fontSize = 14,
            normal = { textColor = Color.cyan },
            alignment = TextAnchor.UpperCenter
        };

        public static void PrintUIText<T>(this T component, string text, Color color = default, float fontSize = 1,
            Camera camera = null) where T : Component
        {
            if (camera == null)
            {
                camera = Camera.main;
                if (camera == null)
                    return;
            }

            // Scales text with screen height: on a 1080-pixel-high screen with fontSize 1, 1080 /
            // 50 = 21.6 rounds to 22.
            _style.fontSize = Mathf.RoundToInt(Screen.height * fontSize / 50);
            // Color's default is all zeros, so omitting color gives cyan.
            _style.normal.textColor = color == default ? Color.cyan : color;

            var position = camera.WorldToScreenPoint(component.transform.position);
            // Negative z means the point is behind the camera; negative x or y means it lies off
            // the left or bottom edge.
            if (position.x < 0 || position.y < 0 || position.z < 0)
                return;

            var guiPosition = position;
            // Screen coordinates start at the bottom-left and IMGUI coordinates at the top-left,
            // so y is flipped.
            guiPosition.y = Screen.height - guiPosition.y;

            var textSize = _style.CalcSize(new GUIContent(text));
            // Shifts left by half the text width to center the label over the object.
            guiPosition.x -= textSize.x / 2; 

            GUI.Label(new Rect(guiPosition, textSize), text, _style);
        }
        
        public static bool TryGetComponentInParent<T>(this Component source, out T component,
            bool includeInactive = false)
        {
            component = source.GetComponentInParent<T>(includeInactive);
            return component != null;
        }

        public static bool TryGetComponentInChildren<T>(this Component source, out T component,
            bool includeInactive = false)
        {
            component = source.GetComponentInChildren<T>(includeInactive);
            return component != null;
        }
        
        public static bool TryGetComponentInParent<T>(this GameObject source, out T component)
        {
            component = source.GetComponentInParent<T>();
            return component != null;
        }

        public static bool TryGetComponentInChildren<T>(this GameObject source, out T component)
        {
            component = source.GetComponentInChildren<T>();
            return component != null;
        }
        
        public static T TrySetDirty<T>(this T target) where T : UnityEngine.Object
        {
            return target;
        }
        
        public static void TrySelectInEditor<T>(this T target)
            where T : UnityEngine.Object
        {
        }
        
        public static T Copy<T>(this T source, Transform parent = null, bool activate = true)
            where T : Component
        {
            if (source == null)
            {
                Debug.LogError("Null prefab");
                return default;
            }
            // Looks up the clone's component by the source's runtime type, so a derived component
            // is found as itself.
            return source.gameObject.Copy(parent, activate).GetComponent(source.GetType()) as T;
        }

        public static GameObject Copy(this GameObject source, Transform parent = null, bool activate = true)
        {
            if (source == null)
            {
                Debug.LogError("Null prefab");
                return null;
            }
            
            var copy = UnityEngine.Object.Instantiate(
                source, 
                parent != null ? parent : source.transform.parent,
                false);

            // Activation is set explicitly, so an inactive prefab can yield an active copy.
            copy.SetActive(activate);
            // Restores the source's name, replacing the (Clone) suffix that Instantiate adds.
            copy.name = source.name;
            return copy;
        }
        
        public static T InstantiatePrefab<T>(this T source, Transform parent = null) where T : Component
        {
            var go = source.gameObject.InstantiatePrefab(parent);
            return go == null ? null : go.GetComponent<T>();
        }

        public static GameObject InstantiatePrefab(this GameObject source, Transform parent = null)
        {
            if (!source.IsPrefab()) 
                source = source.IsPrefabCopy(out var prefab) ? prefab : null;

            return null;
        }
        
        /// <summary>
        /// Determines if the provided GameObject is a prefab.
        /// </summary>
        /// <param name="obj">The GameObject to check.</param>
        /// <returns>True if the GameObject is a prefab; otherwise, false.</returns>
        public static bool IsPrefab(this GameObject obj)
        {
            // Prefab assets belong to no loaded scene, so their scene name is empty.
            return string.IsNullOrEmpty(obj.scene.name);
        }

        public static bool IsOpenedAsPrefab(this GameObject obj)
        {
            return false;
        }

        public static bool IsPrefabCopy(this GameObject obj, out GameObject prefab)
        {
            prefab = null;
            return false;
        }
        
        public static T With<T>(this T item, Action<T> action)
        {
            if (item == null)
            {
                Debug.LogError("Item is null.");
                return default;
            }
            action?.Invoke(item);
            return item;
        }

        public static T With<T>(this T item, Action<T> apply, Func<bool> when)
        {
            // when() is evaluated before the null check, so it runs even when item is null.
            return item.With(apply, when());
        }
        
        public static T With<T>(this T item, Action<T> apply, bool when)
        {
            if (item == null)
            {
                Debug.LogError("Item is null.");
                return default;
            }
            // When the condition is false, a non-null item is returned untouched.
            if (when && apply != null)
                apply(item);
            return item;
        }
    }
}
