// Stand-in for LibNoise.ModuleBase (coherent noise library): the base of the noise modules.
namespace LibNoise
{
    public abstract class ModuleBase
    {
        /// <summary>Noise value at a point, about -1..1.</summary>
        public abstract double GetValue(double x, double y, double z);
    }
}
