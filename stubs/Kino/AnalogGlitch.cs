// Stand-in for Kino's AnalogGlitch camera effect (scan-line jitter and colour drift). There is no
// renderer here: it holds the two values that the game's scripts set.
namespace Kino
{
    public class AnalogGlitch : UnityEngine.MonoBehaviour
    {
        public float scanLineJitter;
        public float colorDrift;
    }
}
