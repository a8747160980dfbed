/*
 * Wraps a LibNoise module sampled on the y = 0 plane and maps its roughly -1 to 1 output to
 * roughly 0 to 1.
 */
using LibNoise;


public class NoiseProvider<T> : INoiseProvider where T : ModuleBase, new()
{
    public NoiseProvider()
    {
        m_noiseGenerator = new T();
    }

    public float GetValue(float x, float z)
    {
        return (float)(m_noiseGenerator.GetValue(x, 0, z) * 0.5) + 0.5f;
    }

    private T m_noiseGenerator;
}
