// Stand-in for UnityEngine.Camera (engine): a real perspective/orthographic projection over the
// stand-in Screen size; nothing is rendered.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        private float m_aspect = -1f;

        /// <summary>
        /// fieldOfView, nearClipPlane, orthographic (false) and orthographicSize are fixed at these
        /// values here, while Unity lets scripts set each of them.
        /// </summary>
        public float fieldOfView { get; } = 60f;
        public float nearClipPlane { get; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public bool orthographic { get; }
        public float orthographicSize { get; } = 5f;

        /// <summary>Normalized viewport rectangle (default the whole screen).</summary>
        public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);

        public Rect pixelRect
        {
            get
            {
                Rect r = rect;
                return new Rect(r.x * Screen.width, r.y * Screen.height, r.width * Screen.width, r.height * Screen.height);
            }
        }

        /// <summary>
        /// m_aspect has no setter here, so the aspect always comes from pixelRect; Unity lets
        /// scripts set aspect and restore it with ResetAspect.
        /// </summary>
        public float aspect
        {
            get
            {
                if (m_aspect > 0f)
                {
                    return m_aspect;
                }
                Rect r = pixelRect;
                return r.height > 0f ? r.width / r.height : 1f;
            }
        }

        /// <summary>The first enabled camera tagged MainCamera, else the first enabled camera.</summary>
        public static Camera main
        {
            get
            {
                Camera first = null;
                foreach (Camera c in allCameras)
                {
                    if (c.CompareTag("MainCamera"))
                    {
                        return c;
                    }
                    // Falling back to the first enabled camera differs from Unity, where main is
                    // null when no enabled camera is tagged MainCamera.
                    if (first == null)
                    {
                        first = c;
                    }
                }
                return first;
            }
        }

        public static Camera[] allCameras
        {
            get
            {
                List<Camera> result = new List<Camera>();
                foreach (Object o in FindObjectsOfType(typeof(Camera)))
                {
                    Camera c = (Camera)o;
                    if (c.enabled)
                    {
                        result.Add(c);
                    }
                }
                return result.ToArray();
            }
        }

        // ---- projection ----

        private Vector3 ToCameraSpace(Vector3 world)
        {
            Transform t = transform;
            return Quaternion.Inverse(t.rotation) * (world - t.position);
        }

        private Vector3 FromCameraSpace(Vector3 local)
        {
            Transform t = transform;
            return t.position + t.rotation * local;
        }

        /// <summary>Half extents of the view at distance 1 (perspective) or absolute (orthographic).</summary>
        private Vector2 HalfExtents()
        {
            float halfHeight = orthographic ? orthographicSize : (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            return new Vector2(halfHeight * aspect, halfHeight);
        }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 local = ToCameraSpace(position);
            Vector2 half = HalfExtents();
            float scale = orthographic ? 1f : (Math.Abs(local.z) > 1e-12f ? local.z : 1e-12f);
            float nx = local.x / (scale * half.x);
            float ny = local.y / (scale * half.y);
            return new Vector3((nx + 1f) * 0.5f, (ny + 1f) * 0.5f, local.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            return ViewportToScreenPoint(WorldToViewportPoint(position));
        }

        public Vector3 ViewportToScreenPoint(Vector3 position)
        {
            Rect r = pixelRect;
            return new Vector3(r.x + position.x * r.width, r.y + position.y * r.height, position.z);
        }

        public Vector3 ScreenToViewportPoint(Vector3 position)
        {
            Rect r = pixelRect;
            return new Vector3((position.x - r.x) / r.width, (position.y - r.y) / r.height, position.z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            Vector2 half = HalfExtents();
            float nx = position.x * 2f - 1f;
            float ny = position.y * 2f - 1f;
            float z = position.z;
            float scale = orthographic ? 1f : z;
            return FromCameraSpace(new Vector3(nx * half.x * scale, ny * half.y * scale, z));
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            return ViewportToWorldPoint(ScreenToViewportPoint(position));
        }

        public Ray ViewportPointToRay(Vector3 position)
        {
            Vector3 near = ViewportToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
            Vector3 direction = orthographic ? transform.forward : near - transform.position;
            return new Ray(near, direction);
        }

        public Ray ScreenPointToRay(Vector3 position)
        {
            return ViewportPointToRay(ScreenToViewportPoint(position));
        }
    }
}
