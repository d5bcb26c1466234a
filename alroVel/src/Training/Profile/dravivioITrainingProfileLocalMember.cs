/*
 * Profile member that also reports a slope value.
 */
namespace alroVel.Training.Profile
{
    public interface dravivioITrainingProfileLocalMember: dravivioITrainingProfileMember
    {
        double Slope { get; }
    }
}
