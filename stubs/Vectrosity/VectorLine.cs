// Stand-in for Vectrosity.VectorLine (line drawing library): nothing is drawn; SetCamera3D only
// keeps the camera.
namespace Vectrosity
{
    public class VectorLine
    {
        private static UnityEngine.Camera s_camera3D;

        public static void SetCamera3D(UnityEngine.Camera camera)
        {
            s_camera3D = camera;
        }
    }
}
