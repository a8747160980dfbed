// Stand-in for uSkyPro (sky rendering asset): an inert component; the game only turns its
// GameObject on and off.
public class uSkyPro : UnityEngine.MonoBehaviour
{
}
