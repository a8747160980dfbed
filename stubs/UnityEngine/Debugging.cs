// Stand-in for UnityEngine.GL and Gizmos (engine): immediate-mode drawing, inert.
namespace UnityEngine
{
    public static class GL
    {
        public const int LINES = 1;

        /// <summary>
        /// These bodies are empty in this stub, whereas Unity's GL draws immediate-mode geometry.
        /// </summary>
        public static void Begin(int mode) { }
        public static void End() { }
        public static void Vertex3(float x, float y, float z) { }
    }

    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;

        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawRay(Ray r) { }
        public static void DrawSphere(Vector3 center, float radius) { }
    }
}
