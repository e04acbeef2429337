/*
 * Contract for objects whose parameters can be updated and later reverted.
 */
namespace Components.ParticleScaler
{
    public interface IScaleParameters
    {
        void RevertParameters();
        void UpdateParameters();
    }
}
